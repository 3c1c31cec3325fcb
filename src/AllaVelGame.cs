/*
 * Sets up the game window, with full screen at a fixed 30 frames per second, and registers one
 * ScreenManager that opens on the background and main menu. When the window loses focus it pauses
 * a running game and mutes sound. When focus returns it restores the sound setting and restarts
 * menu music if a menu is showing.
 */
#region Using Statements
using System;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

using BEPUphysics;
using BEPUphysics.Entities;
using BEPUphysics.Entities.Prefabs;

using ThesisProject;
#endregion

namespace AllaVel
{
    /// <summary>
    /// This is the main type for your game.
    /// </summary>
    public class AllaVelGame : Microsoft.Xna.Framework.Game
    {
        /// <summary>
        /// Static so the deactivation and activation handlers reach the one manager the constructor
        /// creates.
        /// </summary>
        static ScreenManager screenManager;

        /// <summary>
        /// Sound setting saved at the moment of deactivation, so activation can restore the
        /// player's choice rather than the forced false.
        /// </summary>
        static bool isSoundEnabledOnDeactivation;
        
        /// <summary>
        /// Keeps OnActivated from touching sound on the first activation at startup, before any
        /// setting has been saved.
        /// </summary>
        bool wasDeactivated = false;

        public AllaVelGame()
        {
            Content.RootDirectory = "Content";

            GraphicsDeviceManager graphics = new GraphicsDeviceManager(this);

            // 333333 ticks is 33.3333 ms per fixed step, which is 30 updates per second.
            this.TargetElapsedTime = TimeSpan.FromTicks(333333);

            graphics.IsFullScreen = true;

            //Create the screen manager component.
            screenManager = new ScreenManager(this, graphics);
            Components.Add(screenManager);

            //Activate the first screens.
            screenManager.AddScreen(new BackgroundScreen("Menu\\mainBackground"));
            // Screens are stacked in order, so the main menu is added after the background and
            // sits above it.
            screenManager.AddScreen(new MainMenu());
        }

        protected override void OnDeactivated(object sender, EventArgs args)
        {
            wasDeactivated = true;

            //if the game is paused then you dont want to close on deactivation
            if (screenManager.GetScreens().Length == 1)
            {
                // A lone GameplayScreen means play is running with no menu over it; only then is a
                // PauseMenu pushed.
                GameplayScreen gps = screenManager.GetScreens()[0] as GameplayScreen;
                if(gps != null)
                {
                    screenManager.AddScreen(new PauseMenu());
                }
            }

            isSoundEnabledOnDeactivation = OptionsManager.IsSoundEnabled;
            // Forced off after the saved copy is taken, so nothing plays while the game is in the
            // background.
            OptionsManager.IsSoundEnabled = false;
            base.OnDeactivated(sender, args);
        }

        protected override void OnActivated(object sender, EventArgs args)
        {
            if (wasDeactivated)
            {
                OptionsManager.IsSoundEnabled = isSoundEnabledOnDeactivation;

                // Music restarts only if sound was enabled before focus was lost.
                if (isSoundEnabledOnDeactivation)
                {
                    if (screenManager.GetScreens().Length > 0)
                    {
                        GameplayScreen gps = screenManager.GetScreens()[0] as GameplayScreen;
                        // When the bottom screen is not gameplay, a menu is active and gets its
                        // music back; during gameplay nothing is started here.
                        if (gps == null)
                        {
                            SoundManager.PlayMenuMusic();
                        }
                    }
                }
            }
            base.OnActivated(sender, args);
        }
    }
}

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using ThesisProject;
using System;
using System.Collections.Generic;
using BEPUphysics;
using Microsoft.Xna.Framework.Graphics;
using AllaVel.HudManagers;

namespace AllaVel
{
    /// <summary>
    /// This screen implements the actual game logic.
    /// </summary>
    public abstract class GameplayScreen : GameScreen
    {
        public static readonly string LevelOneFileName = @"Content/Level/levelOne.xml";
        public static readonly string LevelTwoFileName = @"Content/Level/levelTwo.xml";

        public ContentManager Content { get; private set; }
        public string LevelName { get; private set; }
        public LevelManager LevelManager { get; private set; }
        public HUDManager HUDManager { get; private set; }
        public FirstPersonCamera Camera { get; private set; }
        public LevelInfo LevelInfo { get; private set; }
        protected Space Space { get; set; }
        private InputAction pauseAction;
        private SkyBox skyBox;
        private double levelStartTime;

        protected abstract SkyBox InitializeSkyBox(FirstPersonCamera camera);
        protected abstract void SetLighting(FirstPersonCamera camera);

        /// <summary>
        /// Constructor.
        /// </summary>
        protected GameplayScreen(LevelInfo levelInfo, Vector3 cameraPos, ScreenManager screenManager)
        {
            LevelInfo = levelInfo;
            LevelName = levelInfo.Name;
            levelStartTime = levelInfo.Time;

            TransitionOnTime = TimeSpan.FromSeconds(4.0);
            TransitionOffTime = TimeSpan.FromSeconds(0.5);

            pauseAction = new InputAction(
                new[] { Microsoft.Xna.Framework.Input.Buttons.Start, Microsoft.Xna.Framework.Input.Buttons.Back },
                true);

            EnabledGestures = Microsoft.Xna.Framework.Input.Touch.GestureType.Tap | Microsoft.Xna.Framework.Input.Touch.GestureType.FreeDrag | Microsoft.Xna.Framework.Input.Touch.GestureType.DragComplete;

            Space = new Space();
            // change gravity and set iteration limit
            Space.ForceUpdater.Gravity = new Vector3(0, -44.145f, 0);
            Space.Solver.IterationLimit = OptionsManager.IterationLimit;

            Camera = new FirstPersonCamera(screenManager.BasicEffect, cameraPos, Space);

            // Prevents the time spent building the level from counting as one long first frame.
            screenManager.Game.ResetElapsedTime();
        }

        /// <summary>
        /// Load graphics content for the game.
        /// </summary>
        public override void Activate()
        {
            // Activate can run more than once, so the existing content manager is kept and reused.
            if (Content == null)
            {
                Content = new ContentManager(ScreenManager.Game.Services, "Content");
            }

            // set lighting for objects
            SetLighting(Camera);

            skyBox = InitializeSkyBox(Camera);

            // The HUD and the level are built on the first activation only, so a later one keeps
            // the level's bodies in the physics space once and the HUD timer running.
            if (LevelManager == null)
            {
                // for HUD
                HUDManager = new HUDManager(ScreenManager, Content, Camera, levelStartTime);

                // Created after the HUD, once Content exists, because it loads level assets
                // through it.
                LevelManager = new LevelManager(this, Content, Space);
            }

            ScreenManager.Game.ResetElapsedTime();
        }

        public override void Unload()
        {
            // Releases every asset loaded by this screen's content manager. The forced collection
            // then reclaims that memory right away.
            Content.Unload();
            System.GC.Collect();
        }

        /// <summary>
        /// Updates the state of the game. This method checks for new inputs
        /// and moves the hero.
        /// </summary>
        public override void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            // Passes false for coveredByOtherScreen so the base screen does not transition off
            // while a popup such as the pause menu is shown.
            base.Update(gameTime, otherScreenHasFocus, false);

            HUDManager.Update(gameTime, coveredByOtherScreen, IsActive);

            // Physics and level logic advance only while the screen is active, so a pause stops
            // the simulation.
            if (IsActive)
            {
                Space.Update();

                LevelManager.Update(gameTime);
            }

        }

        /// <summary>
        /// Lets the game respond to player input. Unlike the Update method,
        /// this will only be called when the gameplay screen is active.
        /// </summary>
        public override void HandleInput(GameTime gameTime, InputState input)
        {

            if (input == null)
                throw new ArgumentNullException("input");

            // Look up inputs for the active player profile.
            if (pauseAction.Evaluate(input))
            {
                ScreenManager.AddScreen(new PauseMenu());
                return;
            }
            else 
            {
                // Death is checked on each input pass. Since the death menu is added from here, it
                // appears once this screen stops receiving input.
                if (Camera.Health <= 0)
                {
                    ScreenManager.SoundManager.PlayDeathSound();
                    ScreenManager.AddScreen(new DeathMenu("Sorry! You have died..."));
                }
                else
                {
                    HUDManager.HandleHudGestures(input, gameTime);
                }
            }
        }

        /// <summary>
        /// called in Game1's Draw method to draw everything
        /// </summary>
        public override void Draw(GameTime gameTime)
        {
            // make black this way when new story screen is displayed memory is kept in check
            // http://stackoverflow.com/questions/2003042/xna-flickering-between-screens

            ScreenManager.GraphicsDevice.Clear(Color.Black);

            skyBox.Draw(Camera);
            LevelManager.Draw(Camera.BasicEffect, Camera.View, Camera.Projection);

            HUDManager.Draw(gameTime, TransitionPosition, TransitionAlpha);
        }

        /// <summary>
        /// for SAVING
        /// </summary>
        /// <returns></returns>
        public List<DrawableEntity> DrawableEntities()
        {
            return LevelManager.DrawableEntities;
        }
    }
}

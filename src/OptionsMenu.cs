/*
 * Lists a Show FPS toggle, a Sound toggle and a graphics-quality cycler. The toggle states start
 * from OptionsManager. BooleanButton flips its Value before raising Tapped, so each handler copies
 * the new value into the options. Leaving saves the options and returns to the main menu.
 * Serialize writes the FPS flag, and the bool constructor restores it.
 */
using System;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Input.Touch;
using ThesisProject;
using System.Xml.Linq;

namespace AllaVel
{
    /// <summary>
    /// The options screen is brought up over the top of the main menu
    /// screen, and gives the user a chance to configure the game
    /// in various ways.
    /// </summary>
    class OptionsMenu : MenuScreen
    {
        /// <summary>
        /// Kept as a field so that Serialize and the restoring constructor can reach it.
        /// </summary>
        BooleanButton showFPSButton;

        public OptionsMenu()
            : base("")
        {
            Initialize();
        }

        public OptionsMenu(bool isShowFPS)
            : base("")
        {
            Initialize();
            // Overrides the value that Initialize read from OptionsManager, and applies it to the
            // options as well.
            showFPSButton.Value = isShowFPS;
            ThesisProject.ScreenManager.OptionsManager.SetShowFPS(isShowFPS);
        }

        private void Initialize()
        {
            showFPSButton = new BooleanButton("Show FPS", OptionsManager.ShowFPS);
            showFPSButton.Tapped += showFPSButton_Tapped;

            MenuButtons.Add(showFPSButton);

            BooleanButton sfxButton = new BooleanButton("Sound", OptionsManager.IsSoundEnabled);
            sfxButton.Tapped += sfxButton_Tapped;

            MenuButtons.Add(sfxButton);

            Button graphicsQualityButton = new Button("GFX: ");
            // The label is the fixed prefix plus the name of the quality enum value.
            graphicsQualityButton.Text += OptionsManager.CurrentGraphicsQuality.ToString();
            graphicsQualityButton.Tapped += graphicsQualityButton_Tapped;
            MenuButtons.Add(graphicsQualityButton);

            TitleColor = Color.White;
        }
        private void graphicsQualityButton_Tapped(object sender, EventArgs e)
        {
            Button button = sender as Button;
            if (button != null)
            {
                // Advances first, then reads and applies the new quality, so the label names the
                // setting just chosen.
                OptionsManager.NextGraphicsQuality();
                GraphicsQuality quality = OptionsManager.CurrentGraphicsQuality;
                button.Text = "GFX: " + quality.ToString();

                OptionsManager.SetGraphicsQuality(quality, ScreenManager);
            }
        }

        void sfxButton_Tapped(object sender, EventArgs e)
        {
            BooleanButton button = sender as BooleanButton;
            if (button != null)
            {
                OptionsManager.IsSoundEnabled = button.Value;

                // Enabling restarts the menu music; disabling only stores the flag here.
                if (button.Value)
                {
                    SoundManager.PlayMenuMusic();
                }
            }
        }

        void showFPSButton_Tapped(object sender, EventArgs e)
        {
            BooleanButton button = sender as BooleanButton;
            if (button != null)
            {
                ScreenManager.OptionsManager.SetShowFPS(button.Value);
            }
        }

        protected override void OnCancel(object sender, EventArgs eventArgs)
        {
            // The options are saved before the screens are replaced.
            OptionsManager.SaveOptions();
            LoadingScreen.Load(ScreenManager, false, new BackgroundScreen("Menu\\mainBackground"), new MainMenu());
        }

        public override void Serialize(XElement xElement)
        {
            xElement.Add(new XAttribute("isShowFPS", showFPSButton.Value));
        }
    }
}

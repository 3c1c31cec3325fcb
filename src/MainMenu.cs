/*
 * Root menu with Play, Options and Credits buttons. Each tap moves to another menu through
 * LoadingScreen.Load, paired with a matching background screen. Activating the menu starts the
 * menu music. Cancelling pauses the music and exits the game.
 */
using System;

using Microsoft.Xna.Framework;

using Microsoft.Xna.Framework.Input.Touch;

namespace AllaVel
{
    class MainMenu : MenuScreen
    {
        public MainMenu()
            : base("")
        {
            Button playButton = new Button("Play");
            playButton.Tapped += playButton_Tapped;

            MenuButtons.Add(playButton);

            Button optionsButton = new Button("Options");
            optionsButton.Tapped += optionsButton_Tapped;

            MenuButtons.Add(optionsButton);

            Button contentCreditButton = new Button("Credits");
            contentCreditButton.Tapped += contentCreditButton_Tapped;
            MenuButtons.Add(contentCreditButton);

            TitleColor = Color.White;
        }

        public override void Activate()
        {
            base.Activate();
            SoundManager.PlayMenuMusic();
        }

        void playButton_Tapped(object sender, EventArgs e)
        {
            // Passing false means the loading screen draws no Loading text; it adds both screens
            // once the old ones are gone.
            LoadingScreen.Load(ScreenManager, false, new BackgroundScreen("Menu\\levelSelectBackground"), new LevelSelectMenu());
        }

        void optionsButton_Tapped(object sender, EventArgs e)
        {
            LoadingScreen.Load(ScreenManager, false, new BackgroundScreen("Menu\\optionsBackground"), new OptionsMenu());
        }

        void contentCreditButton_Tapped(object sender, EventArgs e)
        {
            LoadingScreen.Load(ScreenManager, false, new BackgroundScreen("Menu\\contentTypesBackground"), new ContentSelectMenu());
        }

        protected override void OnCancel(object sender, EventArgs eventArgs)
        {
            SoundManager.PauseMenuMusic();
            ScreenManager.ExitGame();
        }
    }
}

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
            Button playGame = new Button("Play");
            playGame.Tapped += playButton_Tapped;

            MenuButtons.Add(playGame);

            Button optionsGame = new Button("Options");
            optionsGame.Tapped += optionsButton_Tapped;

            MenuButtons.Add(optionsGame);

            Button contentCreditGame = new Button("Credits");
            contentCreditGame.Tapped += contentCreditButton_Tapped;
            MenuButtons.Add(contentCreditGame);

            TitleColor = Color.White;
        }

        public override void Activate()
        {
            base.Activate();
            // The menu music starts every time this screen becomes active.
            SoundManager.PlayMenuMusic();
        }

        void playButton_Tapped(object sender, EventArgs e)
        {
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
            // Music is paused before exiting so nothing plays while the game shuts down.
            SoundManager.PauseMenuMusic();
            ScreenManager.ExitGame();
        }
    }
}

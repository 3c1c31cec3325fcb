/*
 * Shows a pop-up menu that lets the player start level 1 or 2 fresh, or resume it from a save
 * file. The level number passed to the constructor drives every choice: whether Load Game is
 * shown, which save file is loaded, and which level screen and level file a new game uses.
 * Cancelling reloads the level select menu. Drawing dims the screen beneath before the buttons are
 * drawn.
 */
using System;
using ThesisProject;

namespace AllaVel
{

    class GameplaySelectMenu : MenuScreen
    {
        /// <summary>
        /// Expected to be 1 or 2. Any other value leaves Load Game visible, and both buttons then
        /// only pause the menu music.
        /// </summary>
        int level;
        public GameplaySelectMenu(int level)
            : base("Select Gameplay Option")
        {
            this.level = level;
            TransitionOnTime = TimeSpan.FromSeconds(0.7f);
            TransitionOffTime = TimeSpan.FromSeconds(0f);

            IsPopup = true;
            TitleColor = Microsoft.Xna.Framework.Color.White;

            Button newGameButton = new Button("New Game");
            newGameButton.Tapped += new EventHandler<EventArgs>(playSPButton_Tapped);
            MenuButtons.Add(newGameButton);


            Button loadButton = new Button("Load Game");
            loadButton.Tapped += new EventHandler<EventArgs>(loadButton_Tapped);
            MenuButtons.Add(loadButton);

            // Load Game is added first and then removed when the chosen level's save file does not
            // exist, so it only appears when there is a save to resume.
            if (level == 1 && !ScreenManager.FileExists(ScreenManager.PlayerSaveLvl1Filename))
            {
                MenuButtons.Remove(loadButton);
            }
            else if (level == 2 && !ScreenManager.FileExists(ScreenManager.PlayerSaveLvl2Filename))
            {
                MenuButtons.Remove(loadButton);
            }
        }

        /// <summary>
        /// Event handler for when the Load Game menu entry is selected.
        /// </summary>
        void loadButton_Tapped(object sender, EventArgs e)
        {
            SoundManager.PauseMenuMusic();

            if (level == 1)
            { ScreenManager.LoadGame(ScreenManager.PlayerSaveLvl1Filename, true); }
            else if (level == 2)
            { ScreenManager.LoadGame(ScreenManager.PlayerSaveLvl2Filename, true); }
        }

        /// <summary>
        /// Event handler for when the Play Single Player Menu entry is selected.
        /// </summary>
        void PlaySinglePlayer()
        {
            SoundManager.PauseMenuMusic();

            if (level == 1)
            {
                // A new game builds its LevelInfo from the bundled level XML path instead of a
                // save file.
                LevelInfo levelToLoad = new LevelInfo(GameplayScreen.LevelOneFileName, 0, false, false, this.level);
                LoadingScreen.Load(ScreenManager, true, new LevelOneScreen(levelToLoad, ScreenManager));
            }

            else if (level == 2)
            {
                LevelInfo levelToLoad = new LevelInfo(GameplayScreen.LevelTwoFileName, 0, false, false, this.level);
                LoadingScreen.Load(ScreenManager, true, new LevelTwoScreen(levelToLoad, ScreenManager));
            }
        }

        void playSPButton_Tapped(object sender, EventArgs e)
        {
            PlaySinglePlayer();
        }

        #region Handle Input
        // When the user cancels at the Gameplay Options menu, go back to them 
        // to the levels menu.
        protected override void OnCancel(object sender, EventArgs eventArgs)
        {
            // Goes back by loading the level select background and menu through the loading
            // screen, instead of just closing this pop-up.
            LoadingScreen.Load(ScreenManager, false, new BackgroundScreen(@"Menu\levelSelectBackground"), new LevelSelectMenu());
        }
        #endregion

        #region Draw
        public override void Draw(Microsoft.Xna.Framework.GameTime gameTime)
        {
            // Dividing TransitionAlpha by 1.15 keeps the dimming short of full black: at an alpha
            // of 1 the fade amount is about 0.87, so the screen below stays faintly visible.
            ScreenManager.FadeBackBufferToColor(Microsoft.Xna.Framework.Color.Black, TransitionAlpha / 1.15f);

            base.Draw(gameTime);
       }
        #endregion

    }
}

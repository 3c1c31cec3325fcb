/*
 * Builds the menu shown over gameplay after the player dies, with main menu, load save and restart
 * level buttons. The level number is read once from the active gameplay screen at construction,
 * and every handler relies on that copy. Only levels 1 and 2 have load and restart actions. Each
 * navigation goes through LoadingScreen.Load, which first exits the current screens.
 */
using System;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Input.Touch;
using System.Xml.Linq;

namespace AllaVel
{
    /// <summary>
    /// The death menu comes up over the top of the game,
    /// giving the player options to go to the main menu, load a save or restart the level.
    /// </summary>
    class DeathMenu : MenuScreen
    {
        private bool isMultiPlayer;
        private int currentLevel;

        public DeathMenu(String title)
            : base("")
        {

            // LevelManager.GameplayScreen must be set when this menu is constructed.
            this.currentLevel = ThesisProject.ScreenManager.LevelManager.GameplayScreen.LevelInfo.Level;

            this.menuTitle = title;

            // The zero tap thresholds below offset this long fade-in: each button becomes tappable
            // as soon as its Alpha is above 0.
            TransitionOnTime = TimeSpan.FromSeconds(3.0);

            Button mainMenu = new Button("Main Menu");
            mainMenu.timeToMakeTapable = 0f;
            mainMenu.Tapped += mainMenuButton_Tapped;
            MenuButtons.Add(mainMenu);

            Button continueGame = new Button("Load Save");
            continueGame.timeToMakeTapable = 0f;
            continueGame.Tapped += loadSavelButton_Tapped;

            MenuButtons.Add(continueGame);

            Button restartLevel = new Button("Restart Level");
            restartLevel.timeToMakeTapable = 0f;
            restartLevel.Tapped += restartButton_Tapped;

            MenuButtons.Add(restartLevel);


            TitleColor = Color.White;

            // Load Save is dropped when the current level's save file is absent. At most one
            // branch runs, so the multiplayer check applies only when that file exists or the
            // level is neither 1 nor 2.
            if (currentLevel == 1 && !ThesisProject.ScreenManager.FileExists(ThesisProject.ScreenManager.PlayerSaveLvl1Filename))
            {
                MenuButtons.Remove(continueGame);
            }
            else if (currentLevel == 2 && !ThesisProject.ScreenManager.FileExists(ThesisProject.ScreenManager.PlayerSaveLvl2Filename))
            {
                MenuButtons.Remove(continueGame);
            }
            else if (isMultiPlayer)
            {
                MenuButtons.Remove(continueGame);
            }
        }

        /// <summary>
        /// Maps the stored level to its save file; for any other level the tap has no effect.
        /// </summary>
        void loadSavelButton_Tapped(object sender, EventArgs e)
        {
            if (currentLevel == 1)
            {
                ScreenManager.LoadGame(ThesisProject.ScreenManager.PlayerSaveLvl1Filename, false);
            }
            else if (currentLevel == 2)
            {
                ScreenManager.LoadGame(ThesisProject.ScreenManager.PlayerSaveLvl2Filename, false);
            }
        }

        void restartButton_Tapped(object sender, EventArgs e)
        {

            if (currentLevel == 1)
            {
                // Passing true makes the loading screen draw its Loading message while the new
                // level screen is built.
                LoadingScreen.Load(ScreenManager, true, null,
                    new LevelOneScreen(new LevelInfo(GameplayScreen.LevelOneFileName, 0, false, false, currentLevel), ScreenManager));
            }
            else if (currentLevel == 2)
            {
                LoadingScreen.Load(ScreenManager, true, null,
                    new LevelTwoScreen(new LevelInfo(GameplayScreen.LevelTwoFileName, 0, false, false, currentLevel), ScreenManager));
            }
        }

        void mainMenuButton_Tapped(object sender, EventArgs e)
        {

            // The loading screen skips the null entry when it adds its screens.
            LoadingScreen.Load(ScreenManager, false, null, new BackgroundScreen("Menu\\mainBackground"), new MainMenu());

            
        }

        protected override void OnCancel(object sender, EventArgs eventArgs)
        {
            mainMenuButton_Tapped(sender, eventArgs);
        }

        /// <summary>
        /// Writes the two fields as attributes on the element the caller supplies.
        /// </summary>
        public override void Serialize(XElement xElement)
        {
            xElement.Add(new XAttribute("isMultiPlayer", isMultiPlayer));
            xElement.Add(new XAttribute("level", currentLevel));
        }
    }
}

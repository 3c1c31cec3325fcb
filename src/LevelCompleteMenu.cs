/*
 * Shown after a level ends. The title reports the completion time formatted by
 * HUDManager.SecondsToFormat, and the two buttons lead to the main menu or restart the same level.
 * Either exit, cancel included, first saves the time to the completion-times file for level one or
 * two. Serialize writes the time as an XML attribute.
 */
using Microsoft.Xna.Framework;
using System.Xml.Linq;
using AllaVel.HudManagers;

namespace AllaVel
{
    class LevelCompleteMenu : MenuScreen
    {
        private int time;
        private int currentLevel;
        public LevelCompleteMenu(int time) : base("        Congratulations! \nTime to complete level: " + HUDManager.SecondsToFormat(time))
        {
            // Read at construction, so the level number comes from the gameplay screen current
            // when this menu is created.
            currentLevel = ThesisProject.ScreenManager.LevelManager.GameplayScreen.LevelInfo.Level;
            this.time = time;

            // Three seconds instead of the base class's half second.
            TransitionOnTime = System.TimeSpan.FromSeconds(3.0);

            Button mainMenuButton = new Button("Main Menu");
            mainMenuButton.timeToMakeTapable = 0;
            mainMenuButton.Tapped += new System.EventHandler<System.EventArgs>(mainMenuButton_Tapped);
            MenuButtons.Add(mainMenuButton);

            Button restartButton = new Button("Restart Level");
            restartButton.timeToMakeTapable = 0;
            restartButton.Tapped += new System.EventHandler<System.EventArgs>(restartButton_Tapped);
            MenuButtons.Add(restartButton);

            TitleColor = Color.White;
            TitleScale = 1.25f;
        }

        private void SaveGameCompletionTime()
        {
            // Only levels 1 and 2 have a times file; any other level number saves nothing.
            if (currentLevel == 1)
            {
                ThesisProject.ScreenManager.SaveGameCompletionTime(ThesisProject.ScreenManager.LevelOneCompletionTimesFilename, time);
            }
            else if (currentLevel == 2)
            {
                ThesisProject.ScreenManager.SaveGameCompletionTime(ThesisProject.ScreenManager.LevelTwoCompletionTimesFilename, time);
            }
        }

        void restartButton_Tapped(object sender, System.EventArgs e)
        {
            SaveGameCompletionTime();
            // A fresh screen with new LevelInfo is built for the same level; for levels other than
            // 1 and 2 the tap does nothing beyond saving.
            if (currentLevel == 1)
            {
                LoadingScreen.Load(ScreenManager, true, new ThesisProject.GameScreen[] { null, new LevelOneScreen(new LevelInfo(GameplayScreen.LevelOneFileName, 0, false, false, currentLevel), ScreenManager) });
            }
            else if (currentLevel == 2)
            {
                LoadingScreen.Load(ScreenManager, true, new ThesisProject.GameScreen[] { null, new LevelTwoScreen(new LevelInfo(GameplayScreen.LevelTwoFileName, 0, false, false, currentLevel), ScreenManager) });
            }
        }

        void mainMenuButton_Tapped(object sender, System.EventArgs e)
        {
            SaveGameCompletionTime();
            LoadingScreen.Load(ScreenManager, false, new ThesisProject.GameScreen[] { null, new BackgroundScreen("Menu\\mainBackground"), new MainMenu() });
        }

        protected override void OnCancel(object sender, System.EventArgs eventArgs)
        {
            // Cancel behaves exactly like Main Menu, so the time is saved on that path too.
            mainMenuButton_Tapped(sender, eventArgs);
        }
        #region networking
        public override void Serialize(XElement xElement)
        {
            xElement.Add(new XAttribute("time", time));
        }
        #endregion
    }
}

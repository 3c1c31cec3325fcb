/*
 * Shows a pause menu over the game, reading the current level and multiplayer flag once at
 * construction. Resume closes the menu, Save writes the save file for level 1 or 2 and then closes
 * it, and Exit loads the main menu behind a background screen. The save button is listed only in
 * single-player games, and Serialize stores both captured values as attributes.
 */
#region Using Statements


using System;

using System.Xml.Linq;
#endregion

namespace AllaVel
{
    /// <summary>
    /// The pause menu comes up over the top of the game,
    /// giving the player options to resume, save or exit.
    /// </summary>
    class PauseMenu : MenuScreen
    {
        private bool isMultiPlayer;
        private int currentLevel;
        public PauseMenu()
            : base("Paused")
        {
            // Captured once, so later level changes don't alter which file Save writes.
            currentLevel = ThesisProject.ScreenManager.LevelManager.GameplayScreen.LevelInfo.Level;
            isMultiPlayer = ThesisProject.ScreenManager.LevelManager.GameplayScreen.LevelInfo.IsMultiPlayer;
            // Create our menu entries.
            Button resumeButton = new Button("Resume");
            resumeButton.Tapped += resumeButton_Tapped;
            MenuButtons.Add(resumeButton);
            Button saveButton = new Button("Save");
            saveButton.Tapped += saveButton_Tapped;
            // Multiplayer games get no save option, so the menu has only Resume and Exit.
            if (!isMultiPlayer)
            {
                MenuButtons.Add(saveButton);
            }
            Button exitButton = new Button("Exit");
            exitButton.Tapped += exitButton_Tapped;
            MenuButtons.Add(exitButton);
            TitleColor = Microsoft.Xna.Framework.Color.White;
        }

        void resumeButton_Tapped(object sender, EventArgs e)
        {
            this.OnCancel(sender, e);
        }

        void saveButton_Tapped(object sender, EventArgs e)
        {
            // Any level other than 1 or 2 saves nothing, yet the menu still closes.
            if (currentLevel == 1)
            {
                ScreenManager.SaveGame(ThesisProject.ScreenManager.PlayerSaveLvl1Filename);
            }
            else if (currentLevel == 2)
            {
                ScreenManager.SaveGame(ThesisProject.ScreenManager.PlayerSaveLvl2Filename);
            }
            this.OnCancel(sender, e);
        }

        void exitButton_Tapped(object sender, EventArgs e)
        {
            LoadingScreen.Load(ScreenManager, false, null, new BackgroundScreen("Menu\\mainBackground"), new MainMenu());
        }
        protected override void OnCancel(object sender, EventArgs eventArgs)
        {
            // The screen is removed before the base cancel handling runs.
            this.ExitScreen();
            base.OnCancel(sender, eventArgs);
        }

        public override void Serialize(XElement xElement)
        {
            xElement.Add(new XAttribute("isMultiPlayer", isMultiPlayer));
            xElement.Add(new XAttribute("level", currentLevel));
        }
    }
}

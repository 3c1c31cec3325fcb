/*
 * Offers three buttons, Textures, HUD Elements and Sounds. Each loads a matching background screen
 * together with a ContentCreditMenu for that content type, while cancelling loads the main menu
 * and its background instead. MenuScreen.Activate lays the buttons out from top to bottom in the
 * order they are added here.
 */
using Microsoft.Xna.Framework.Graphics;

namespace AllaVel
{
    /// <summary>
    /// This class allows the user to select the content type they want credit info about.
    /// </summary>
    class ContentSelectMenu : MenuScreen
    {
        public ContentSelectMenu()
            : base("")
        {
            Button texturesButton = new Button("Textures");
            texturesButton.Tapped += new System.EventHandler<System.EventArgs>(texturesButton_Tapped);
            // Added first, so it sits at the top of the vertical layout.
            MenuButtons.Add(texturesButton);

            Button hudElementButton = new Button("HUD Elements");
            hudElementButton.Tapped += new System.EventHandler<System.EventArgs>(hudElementButton_Tapped);
            MenuButtons.Add(hudElementButton);

            Button soundsButton = new Button("Sounds");
            soundsButton.Tapped += new System.EventHandler<System.EventArgs>(soundsButton_Tapped);
            MenuButtons.Add(soundsButton);
        }


        private void soundsButton_Tapped(object sender, System.EventArgs e)
        {
            // Each handler pairs a background with the ContentType it belongs to; these pass true
            // to LoadingScreen.Load, while cancelling passes false.
            LoadingScreen.Load(ScreenManager, true, new ThesisProject.GameScreen[] { new BackgroundScreen("Menu\\soundsBackground"), new ContentCreditMenu(ContentCreditMenu.ContentType.Sound) });
        }

        private void hudElementButton_Tapped(object sender, System.EventArgs e)
        {
            LoadingScreen.Load(ScreenManager, true, new ThesisProject.GameScreen[] { new BackgroundScreen("Menu\\hudElementsBackground"), new ContentCreditMenu(ContentCreditMenu.ContentType.HUDElement) });
        }

        private void texturesButton_Tapped(object sender, System.EventArgs e)
        {
            LoadingScreen.Load(ScreenManager, true, new ThesisProject.GameScreen[] { new BackgroundScreen("Menu\\texturesBackground"), new ContentCreditMenu(ContentCreditMenu.ContentType.Texture) });
        }

        protected override void OnCancel(object sender, System.EventArgs eventArgs)
        {
            // Goes to MainMenu, the same destination the level-complete screen uses.
            LoadingScreen.Load(ScreenManager, false, new ThesisProject.GameScreen[] { new BackgroundScreen("Menu\\mainBackground"), new MainMenu() });
        }
    }
}

using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using ThesisProject;
using System.Xml.Linq;

/// <summary>
/// The loading screen coordinates transitions between the menu system and the
/// game itself. Normally one screen will transition off at the same time as 
/// the next screen is transitioning on, but for larger transitions that can
/// take a longer amount of time we instead transition off the old screen, show
/// a loading screen while the new one is loading and prepping, and then 
/// transition off the loading screen and transition on to the new screen.
/// </summary>

namespace AllaVel
{
    class LoadingScreen : GameScreen
    {
        private bool loadingIsSlow;
        private bool otherScreensAreGone;

        private GameScreen[] screensToLoad;

        private string loadingMessage = "Loading...";

        #region Initialization

        /// <summary>
        /// The constructor is private: loading screens should
        /// be activated via the static Load method instead.
        /// </summary>
        private LoadingScreen(ScreenManager screenManager, bool loadingIsSlow, GameScreen[] screensToLoad)
        {
            this.loadingIsSlow = loadingIsSlow;
            this.screensToLoad = screensToLoad;

            TransitionOnTime = TimeSpan.FromSeconds(0.5);
        }

        /// <summary>
        /// Activates the loading screen.
        /// </summary>
        public static void Load(ScreenManager screenManager, bool loadingIsSlow, params GameScreen[] screensToLoad)
        {
            // Tell all the current screens to transition off.
            foreach (GameScreen screen in screenManager.GetScreens())
                screen.ExitScreen();

            // Create and activate the loading screen.
            LoadingScreen loadingScreen = new LoadingScreen(screenManager, loadingIsSlow, screensToLoad);

            // Added after the exits are issued, so this screen is the one left once the others
            // finish.
            screenManager.AddScreen(loadingScreen);
        }

        #endregion

        #region Update and Draw


        /// <summary>
        /// Updates the loading screen.
        /// </summary>
        public override void Update(GameTime gameTime, bool otherScreenHasFocus,  bool coveredByOtherScreen)
        {
            base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);
            // Set in Draw, so the load happens on the Update after a frame was drawn without the
            // old screens.
            if (otherScreensAreGone)
            {
                // Removed before the new screens are added so they take over as the only screens.
                ScreenManager.RemoveScreen(this);
               
                foreach (GameScreen screen in screensToLoad)
                {
                    // Null entries are allowed and skipped; DeathMenu passes one.
                    if (screen != null)
                    {
                        ScreenManager.AddScreen(screen);
                    }
                }
                // Once the load has finished, we use ResetElapsedTime to tell the game's
                // timing mechanism that we have just finished a very long frame, and that
                // it should not try to catch up.
                ScreenManager.Game.ResetElapsedTime();
            }
        }


        /// <summary>
        /// Draws the loading screen.
        /// </summary>
        public override void Draw(GameTime gameTime)
        {
            // Active and alone means the previous screens have finished their exit transitions.
            if (ScreenState == ScreenState.Active && ScreenManager.GetScreens().Length == 1)
                otherScreensAreGone = true;

            // If we are the only active screen, that means all the previous screens
            // must have finished transitioning off. We check for this in the Draw
            // method, rather than in Update, because it isn't enough just for the
            // screens to be gone: in order for the transition to look good we must
            // have actually drawn a frame without them before we perform the load.
            if (loadingIsSlow)
            {
                // Clear the window to black.
                GraphicsDevice graphics = this.ScreenManager.GraphicsDevice;
                graphics.Clear(Color.Black);

                // Draw the loading screen.
                SpriteBatch spriteBatch = ScreenManager.SpriteBatch;
                SpriteFont font = ScreenManager.Font;
                Viewport viewport = ScreenManager.GraphicsDevice.Viewport;
                Vector2 viewportSize = new Vector2(viewport.Width, viewport.Height);
                // Centres the text; for example an 800 by 480 view with 200 by 40 text puts it at
                // 300, 220.
                Vector2 textSize = font.MeasureString(loadingMessage) * ScreenManager.TextScale;
                Vector2 textPosition = (viewportSize - textSize) / 2;

                float scale = Math.Min(ScreenManager.TextScale.X, ScreenManager.TextScale.Y);
                // Fades the text in with this screen's transition.
                Color color = Color.White * TransitionAlpha;

                spriteBatch.Begin();
                spriteBatch.DrawString(font, loadingMessage, textPosition, color, 0, Vector2.Zero, scale, SpriteEffects.None, 0);
                spriteBatch.End();
            }
        }

        #endregion

        public override void Serialize(XElement xElement)
        {
            xElement.Add(new XAttribute("loadingIsSlow", loadingIsSlow));

            XElement gameScreens = new XElement("Screens");
            foreach (GameScreen screen in screensToLoad)
            {
                // Null entries are skipped, as Update skips them.
                if (screen != null)
                {
                    // Each child screen writes its attributes into an element of its own.
                    XElement screenElement = new XElement("Screen", new XAttribute("Class", screen.GetType().Name));
                    screen.Serialize(screenElement);
                    gameScreens.Add(screenElement);
                }
            }
            xElement.Add(gameScreens);
        }
    }
}

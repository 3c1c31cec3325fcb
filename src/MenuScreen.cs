/*
 * Base for the game's menus: derived screens fill MenuButtons, and this class stacks the buttons
 * vertically on activation. It fades them with the screen transition, routes taps to them and
 * draws them under a title. Start or Back calls the virtual OnCancel, which does nothing unless
 * overridden. Draw skips buttons that lie wholly off screen, so screens that spread buttons
 * sideways can keep all of them in the same list.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Input.Touch;

namespace AllaVel
{
    /// <summary>
    /// Base class for screens that contain a menu of options slightly base upon the ThesisProject.MenuScreen class.
    /// </summary>
    abstract class MenuScreen : ThesisProject.GameScreen
    {
        #region Fields
        protected string menuTitle;

        private System.Collections.Generic.List<Button> menuButtons = new System.Collections.Generic.List<Button>();

        /// <summary>
        /// Gets the list of menu entries, so derived classes can add
        /// or change the menu contents.
        /// </summary>
        protected IList<Button> MenuButtons
        {
            get { return menuButtons; }
        }

        private ThesisProject.InputAction menuCancel;

        public Color TitleColor = Color.Black;
        /// <summary>
        /// The smaller text-scale axis times 1.25; e.g. a scale of (1.5, 1.2) gives 1.5.
        /// </summary>
        public float TitleScale = Math.Min(ThesisProject.ScreenManager.TextScale.X, ThesisProject.ScreenManager.TextScale.Y) * 1.25f;
        #endregion Fields

        #region Initialization
        /// <summary>
        /// Constructor.
        /// </summary>
        public MenuScreen(string title)
        {
            menuTitle = title;
            TransitionOnTime = TimeSpan.FromSeconds(0.5);
            TransitionOffTime = TimeSpan.FromSeconds(0.5);

            menuCancel = new ThesisProject.InputAction(new Buttons[]{ Buttons.Start, Buttons.Back }, true);
            // Derived screens may widen this set after the base constructor runs.
            EnabledGestures = GestureType.Tap;
        }

        public override void Activate()
        {
            // determine menu layout
            float totalWidth = ScreenManager.GraphicsDevice.Viewport.Bounds.Width;

            float totalHeight = ScreenManager.GraphicsDevice.Viewport.Bounds.Height;

            // Button size and the first button's Y are fractions of the viewport. E.g. on 800x480
            // each button is 216x72, the first sits at X 292 and Y 153.6, and each next one is 108
            // lower (1.5 button heights).
            float menuButtonWidth = totalWidth * 0.27f;

            float menuButtonHeight = totalHeight * 0.15f;

            float verticalCenter = totalHeight * 0.32f;

            float xCenter = ScreenManager.GraphicsDevice.Viewport.Bounds.Center.X;

            for (int i = 0; i < MenuButtons.Count; ++i)
            {
                var menuButton = MenuButtons[i];
                menuButton.Size.X = menuButtonWidth;
                menuButton.Size.Y = menuButtonHeight;
                menuButton.Position = new Vector2(xCenter - (menuButton.Size.X / 2), verticalCenter);
                verticalCenter += menuButton.Size.Y * 1.5f;
            }

            // Layout runs before base.Activate; a derived override that does not call this method
            // keeps its own button positions.
            base.Activate();
        }
        #endregion

        #region Update and Draw

        /// <summary>
        /// Updates the MenuScreen. This method adjusts the alpha based upon whether the menu screen is transitioning on/off.
        /// </summary>
        /// <param name="gameTime"></param>
        /// <param name="otherScreenHasFocus"></param>
        /// <param name="coveredByOtherScreen"></param>
        public override void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            foreach (var button in menuButtons)
            {
                // Copied every frame so buttons fade in and out with the screen.
                button.Alpha = TransitionAlpha;
            }

            base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);
        }

        protected virtual void OnCancel(Object sender, System.EventArgs eventArgs) { }

        /// <summary>
        /// Responds to user input, accepting taps on the menu buttons
        /// or cancelling the menu.
        /// </summary>
        public override void HandleInput(GameTime gameTime, ThesisProject.InputState input)
        {
            // Returning back.
            if (menuCancel.Evaluate(input))
            {
                // Checked before taps, so a cancel and a tap in the same frame both take effect.
                OnCancel(this, new EventArgs());
            }

            // Input driven menu.
            foreach (var entry in input.Gestures)
            {
                if (GestureType.Tap == entry.GestureType)
                {
                    NotifyTap(entry.Position);
                }
            }

            base.HandleInput(gameTime, input);
        }
        #endregion

        #region Helper Methods
        private void NotifyTap(Vector2 position)
        {
            foreach (var button in menuButtons)
            {
                // The first button in list order that accepts the tap consumes it, so overlapping
                // buttons do not both fire.
                if (button.HandleTap(position))
                {
                    break;
                }
            }
        }
        #endregion

        /// <summary>
        /// Draws the MenuScreen and all of it's components.
        /// </summary>
        /// <param name="gameTime"></param>
        public override void Draw(GameTime gameTime)
        {
            GraphicsDevice graphics = ScreenManager.GraphicsDevice;
            var batch = ScreenManager.SpriteBatch;
            var font = ScreenManager.Font;


            var screenBounds = new Rectangle(0, 0, (int)ThesisProject.ScreenManager.ScreenSize.X, (int)ThesisProject.ScreenManager.ScreenSize.Y);

            batch.Begin();

            foreach (var button in menuButtons)
            {
                // Buttons outside the screen rectangle are not drawn, e.g. credit entries scrolled
                // one or more screen widths away.
                if (button.Bounds.Intersects(screenBounds))
                {
                    button.Draw(this);
                }
            }

            //title.
            float transitionOffset = (float)System.Math.Pow(TransitionPosition, 2);
            // The title is centred horizontally at 14.4% of screen height; an origin at half its
            // measured size centres the text on that point.
            var position = new Vector2(ThesisProject.ScreenManager.ScreenSize.X / 2f, ThesisProject.ScreenManager.ScreenSize.Y * 0.144f);
            var origin = font.MeasureString(menuTitle) / 2;
            Color color = TitleColor * TransitionAlpha;
            // Squaring TransitionPosition eases the slide: at 0.5 the title sits 25 pixels higher,
            // and at 1 it sits 100 pixels higher.
            position.Y -= transitionOffset * 100;            
            batch.DrawString(font, menuTitle, position, color, 0, origin, TitleScale, SpriteEffects.None, 0);
            batch.End();

            base.Draw(gameTime);
        }
    }
}

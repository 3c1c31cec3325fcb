using System;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework;
using ThesisProject;
using Microsoft.Xna.Framework.Graphics;

namespace AllaVel
{
    /// <summary>
    /// The background screen bridges the gap between the current screen/game world and other menu/game screens
    /// </summary>
    class BackgroundScreen : GameScreen
    {
        private ContentManager content;
        private Texture2D backgroundTexture;
        private Texture2D backgroundSpriteSheet;
        private SpriteSheetAnimator animator;

        /// <summary>
        /// This is the background that the screen will use
        /// </summary>
        private string background;

        private float ellapsedTime = 0.0f;
        private bool doWait = false;

        /// <summary>
        /// The class's initializer
        /// </summary>
        public BackgroundScreen(string background)
        {
            // Fades in and out over half a second each way.
            this.TransitionOnTime = TimeSpan.FromSeconds(0.5);
            this.TransitionOffTime = TimeSpan.FromSeconds(0.5);
            this.background = background;
        }

        /// <summary>
        /// Activates the screen
        /// </summary>
        public override void Activate()
        {
            if (content == null)
            {
                // The content manager is created once and reused on every later activation. Unload
                // releases everything loaded through it.
                content = new ContentManager(ScreenManager.Game.Services, "Content");
            }

            backgroundTexture = content.Load<Texture2D>(background);
            backgroundSpriteSheet = content.Load<Texture2D>("Menu/backgroundSpriteSheet");
            // Rebuilt on each activation, so the animation starts again whenever the screen is
            // activated.
            animator = new SpriteSheetAnimator(21, 90, new Vector2(backgroundSpriteSheet.Width, backgroundSpriteSheet.Height));
        }

        /// <summary>
        /// Unloads the screen
        /// </summary>
        public override void Unload()
        {
            content.Unload();
        }

        /// <summary>
        /// Updates the screen
        /// </summary>
        public override void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            // The coveredByOtherScreen argument is ignored and false is passed on, so the base
            // update never treats this background as covered.
            base.Update(gameTime, otherScreenHasFocus, false);

            // When the animator reaches frame 21, it pauses for 500 ms once. During the pause the
            // sprite sheet is neither advanced nor drawn.
            if (animator.CURRENT_FRAME == 21 && ellapsedTime == 0.0f)
            {
                doWait = true;
            }
            if (doWait)
            {
                ellapsedTime += (float)gameTime.ElapsedGameTime.TotalMilliseconds;
                if (ellapsedTime > 500f)
                {
                    // The wait time is kept until the animator leaves frame 21, so the updates
                    // that frame still needs do not start the wait again.
                    doWait = false;
                }
            }
            else if (animator.CURRENT_FRAME != 21)
            {
                ellapsedTime = 0.0f;
            }

            if (!doWait)
            {
                animator.Update(gameTime);
            }            
        }

        /// <summary>
        /// Draws the screen
        /// </summary>
        public override void Draw(GameTime gameTime)
        {
            SpriteBatch spriteBatch = ScreenManager.SpriteBatch;
            Viewport viewport = ScreenManager.GraphicsDevice.Viewport;
            Rectangle rectangle = new Rectangle(0, 0, viewport.Width, viewport.Height);
            // The animated sprite is drawn in the top-left corner at one seventh of the viewport
            // in each dimension.
            Rectangle rectangleBackground = new Rectangle(0, 0, viewport.Width / 7, viewport.Height / 7);

            spriteBatch.Begin();
            // Each colour channel is scaled by TransitionAlpha, so during a transition the image
            // fades toward black rather than becoming transparent.
            spriteBatch.Draw(backgroundTexture, rectangle, new Color(TransitionAlpha, TransitionAlpha, TransitionAlpha));

            if (!doWait)
            {
                spriteBatch.Draw(backgroundSpriteSheet, rectangleBackground, animator.SourceRectangle, new Color(TransitionAlpha, TransitionAlpha, TransitionAlpha));
            }
                    
            spriteBatch.End();
        }

        /// <summary>
        /// Serializes the background screen in order to save it's information
        /// </summary>
        public override void Serialize(System.Xml.Linq.XElement xElement)
        {
            // Only the background asset name is saved; the animation state is not.
            xElement.Add(new System.Xml.Linq.XAttribute("Background", background));
        }
    }   
}

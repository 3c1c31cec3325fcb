/*
 * Defines a rectangular tappable control and a toggle variant of it. HandleTap tests a point
 * against Position and Size with inclusive edges; on a hit it calls OnTapped. OnTapped plays the
 * tap sound and raises Tapped only when a handler is attached, IsTapable is set and Alpha exceeds
 * timeToMakeTapable. Draw paints a fill, four border strips inside the rectangle and centered
 * outlined text, with every color multiplied by Alpha. BooleanButton flips its Value and rebuilds
 * its label before the base check runs.
 */
using Microsoft.Xna.Framework;

using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Audio;
using System;

namespace AllaVel
{
    public class Button
    {
        public string Text = "Button";
        public Vector2 Position = Vector2.Zero;
        public Vector2 Size = new Vector2(250, 75);
        public event EventHandler<EventArgs> Tapped;
        /// <summary>
        /// Multiplies every draw color, so 0 hides the button and 1 draws it fully. OnTapped also
        /// compares it with timeToMakeTapable: at the default 0.8, a hit while Alpha is 0.5 returns
        /// true from HandleTap but raises nothing.
        /// </summary>
        public float Alpha;
        public float timeToMakeTapable = 0.8f; // time allowed until a transition is allowing button taps.

        public int BorderThickness = 4;
        public Color BorderColor = new Color(200,200,200);
        public Color FillColor = Color.DarkSlateGray;
        public Color TextColor = Color.White;

        /// <summary>
        /// Bounds reuses this on every read; because Rectangle is a struct, the caller receives a
        /// copy.
        /// </summary>
        private Rectangle buttonRectangle = new Rectangle();
        //try static color we can mod to make selection obvious
        protected static readonly Color SELECTED_BORDER_COLOR = Color.LightGray;
        protected static readonly Color UN_SELECTED_BORDER_COLOR = Color.Gray;

        public Rectangle Bounds
        {
            get
            {
                // Casting truncates, so a Position.X of 10.7 gives X 10.
                buttonRectangle.X = (int)Position.X;
                buttonRectangle.Y = (int)Position.Y;
                buttonRectangle.Width = (int)Size.X;
                buttonRectangle.Height = (int)Size.Y;

                return buttonRectangle;
            }
        }

        public bool IsTapable
        {
            get;
            // Only this class and its subclasses can change it; ImageButton recomputes it on each
            // Draw.
            protected set;
        }

        public Button(string text)
        {
            Text = text;
            IsTapable = true;
        }

        protected virtual void OnTapped()
        {
            if (Tapped != null && IsTapable && this.Alpha > timeToMakeTapable)
            {
                ThesisProject.ScreenManager.SoundManager.PlayButtonTappedSound();
                Tapped(this, EventArgs.Empty);
            }
        }

        public bool HandleTap(Vector2 tap)
        {
            // Edges are inclusive: with Position (100, 50) and Size (250, 75), a tap at (350, 125)
            // still hits. A hit reports true even when OnTapped's checks suppress the event.
            if (tap.X >= Position.X && tap.Y >= Position.Y &&
                tap.X <= Position.X + Size.X && tap.Y <= Position.Y + Size.Y)
            {
                OnTapped();
                return true;
            }
            return false;
        }

        public void SetBorderColorSelected()
        {
            BorderColor = SELECTED_BORDER_COLOR;
        }

        public void SetBorderColorUnSelected()
        {
            BorderColor = UN_SELECTED_BORDER_COLOR;
        }

        public virtual void Draw(ThesisProject.GameScreen screen)
        {
            SpriteBatch spriteBatch = screen.ScreenManager.SpriteBatch;
            SpriteFont font = screen.ScreenManager.Font;
            Texture2D blank = screen.ScreenManager.BlankTexture;


            // Draw the button as a rectangle.
            Rectangle rectangle = new Rectangle((int)Position.X, (int)Position.Y,
                                                (int)Size.X, (int)Size.Y);

            // The border strips are drawn inside the fill rectangle and overlap at the corners.
            spriteBatch.Draw(blank, rectangle, FillColor * Alpha);

            // Draw each side of the border.
            spriteBatch.Draw(blank,
                new Rectangle(rectangle.Left, rectangle.Top, rectangle.Width, BorderThickness),
                BorderColor * Alpha);
            spriteBatch.Draw(blank,
                new Rectangle(rectangle.Left, rectangle.Top, BorderThickness, rectangle.Height),
                BorderColor * Alpha);
            spriteBatch.Draw(blank,
                new Rectangle(rectangle.Right - BorderThickness, rectangle.Top,
                              BorderThickness, rectangle.Height),
                BorderColor * Alpha);
            spriteBatch.Draw(blank,
                new Rectangle(rectangle.Left, rectangle.Bottom - BorderThickness,
                              rectangle.Width, BorderThickness),
                BorderColor * Alpha);

            // Measure the text at the current scale and then setup the position
            // so it's in the center of the rectangle both horizontally and 
            // vertically.
            Vector2 measurements = font.MeasureString(Text);
            // Using the smaller axis keeps the text's aspect ratio.
            float scale = Math.Min(ThesisProject.ScreenManager.TextScale.X,
                                   ThesisProject.ScreenManager.TextScale.Y);
            int width = (int)Math.Round(measurements.X * scale);
            int height = (int)Math.Round(measurements.Y * scale);
            // Integer division centers the text: in a 250-wide button, text 101 wide starts at X +
            // 74.
            Vector2 textPosition = new Vector2((rectangle.Width - width) / 2 + rectangle.X,
                                               (rectangle.Height - height) / 2 + rectangle.Y);

            // Draw the text.
            ThesisProject.ScreenManager.DrawOutlinedText(spriteBatch, font, Text, Color.Black * Alpha, 
                TextColor * Alpha, scale, 0, textPosition, 1);
        }
    }

    class BooleanButton : Button
    {
        string option;

        public bool Value { get; set; }


        public BooleanButton(string option, bool value)
            : base(option)
        {
            this.option = option;
            this.Value = value;
            GenerateText();
        }

        protected override void OnTapped()
        {
            // Flipping before the base call lets Tapped handlers read the updated Value. It flips
            // on every hit, even when the base check raises no event.
            Value = !Value;
            GenerateText();
            base.OnTapped();
        }

        private void GenerateText()
        {
            // The label becomes the option name followed by On or Off, for example "Sound: On".
            Text = String.Format(
                        "{0}: {1}", option, (Value ? "On" : "Off")
                    );
        }
    }
}

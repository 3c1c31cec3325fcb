/*
 * A picture button sized from the screen dimensions. Its label is either a given text or a level
 * title built from saved completion times. Level 2 stays locked, disabled and grayed until level
 * one's completion-times file exists. Draw recomputes IsTapable every frame from the border color
 * and isEnabled. It then draws a border frame behind the image and outlined text near the top-left
 * corner.
 */
using Microsoft.Xna.Framework.Graphics;
using AllaVel.HudManagers;
using System.Collections.Generic;
using ThesisProject;
using Microsoft.Xna.Framework;

namespace AllaVel.Screen.Menu
{
    class ImageButton : Button
    {
        Texture2D Image;
        /// <summary>
        /// Set false only for a locked level 2; it overrides the border check in Draw.
        /// </summary>
        public bool isEnabled { get; private set; }

        public ImageButton(Texture2D image, int level)
            : base("")
        {
            Initialize(image);
            Text = GetLevelTitle(level);
        }

        public ImageButton(Texture2D image, string text)
            : base("")
        {
            Initialize(image);
            Text = text;
        }

        private void Initialize(Texture2D image)
        {
            isEnabled = true;
            Image = image;

            BorderColor = SELECTED_BORDER_COLOR;
            BorderThickness = 10;
            // Example on an 800 by 480 screen: both offsets are 96, the size is 608 by 288 and the
            // position is (96, 139.2).
            float xOffSet = (int)(ScreenManager.ScreenSize.X * .12);
            float yOffSet = (int)(ScreenManager.ScreenSize.Y * .2);

            Vector2 size = new Vector2(ScreenManager.ScreenSize.X - 2 * xOffSet, ScreenManager.ScreenSize.Y - 2 * yOffSet);
            Size = size;
            Position = new Vector2(xOffSet, yOffSet + yOffSet * .45f);
        }

        private string GetLevelTitle(int level)
        {
            string saveFileName = ScreenManager.LevelOneCompletionTimesFilename;
            if (level == 2)
            {
                saveFileName = ScreenManager.LevelTwoCompletionTimesFilename;
            }

            List<ScreenManager.GameCompleteEntry> entries = ScreenManager.LoadGameCompletionTimes(saveFileName);
            string title = "Level " + level + "\nTop 5 level times";
            int cnt = 0;

            // Adds at most five entries, numbered from 1, in the order the loader returns them.
            foreach (ScreenManager.GameCompleteEntry entry in entries)
            {
                cnt++;
                title += "\n " + cnt + ". " + entry.Date + " " + HUDManager.SecondsToFormat(entry.Time);

                if (cnt >= 5)
                {
                    break;
                }
            }

            // The lock depends on level one's file existing, not on this level's entries, and it
            // replaces the built title.
            if (level == 2 && !ScreenManager.FileExists(ScreenManager.LevelOneCompletionTimesFilename))
            {
                isEnabled = false;
                IsTapable = false;
                return "Level " + level + "\nFinish Level 1 to unlock.";
            }
            else if (entries.Count == 0)
            {
                return "Level " + level;
            }
            else
                return title;
        }

        public override void Draw(ThesisProject.GameScreen screen)
        {
            // IsTapable changes only here, so a selection change from dragging affects taps after
            // the next draw.
            IsTapable = (BorderColor == SELECTED_BORDER_COLOR && isEnabled);

            SpriteBatch spriteBatch = screen.ScreenManager.SpriteBatch;
            SpriteFont font = screen.ScreenManager.Font;
            Rectangle rectangle = new Rectangle((int)Position.X, (int)Position.Y, (int)Size.X, (int)Size.Y);
            // The border rectangle extends BorderThickness past each side, and the image is drawn
            // over it. This leaves a 10-pixel frame outside the tap area, which uses only Position
            // and Size.
            Rectangle borderRec = new Rectangle((int)Position.X - BorderThickness, (int)Position.Y - BorderThickness
                , (int)Size.X + 2 * BorderThickness, (int)Size.Y + 2 * BorderThickness);

            Color drawColor = isEnabled ? Color.White : Color.Gray;

            spriteBatch.Draw(screen.ScreenManager.BlankTexture, borderRec, BorderColor * Alpha);
            spriteBatch.Draw(Image, rectangle, drawColor * Alpha);
            
            Vector2 textPosition = new Vector2(Position.X + 15, Position.Y + 15);

            float scale = System.Math.Min(ThesisProject.ScreenManager.TextScale.X,
                                   ThesisProject.ScreenManager.TextScale.Y);
            // The text is drawn 10% larger than the shared scale, inset 15 pixels.
            scale = scale * 1.1f;

            // Draw the text.
            ThesisProject.ScreenManager.DrawOutlinedText(spriteBatch, font, Text, Color.Black * Alpha, Color.WhiteSmoke * Alpha,
                scale, 0, textPosition,2);
        }
    }
}

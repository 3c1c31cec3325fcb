/*
 * Shows a horizontal strip of two level image buttons, placed one screen width apart so that one
 * is visible at a time. Activate loads their textures once through a private content manager and
 * lays them out. Horizontal drags move every button together. When a drag completes, the first
 * fully visible button snaps to the centered home position and is marked selected. Serialize
 * stores both X positions, and the three-argument constructor applies them.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Input.Touch;
using Microsoft.Xna.Framework.Audio;
using System.Xml.Linq;
using AllaVel.Screen.Menu;
using ThesisProject;
using AllaVel.HudManagers;

namespace AllaVel
{


    class LevelSelectMenu : MenuScreen
    {
        ContentManager content;
        /// <summary>
        /// Static, so all instances share it; only its X is used, as the snap target.
        /// </summary>
        private static Vector2 homePosition;
        private int screenWidth;
        private float image1XStart;
        private float image2XStart;
        bool isAltConstructor;

        ImageButton levelOneImgButton;
        ImageButton levelTwoImgButton;


        public LevelSelectMenu(float xPos1, float xPos2, float xPos3) : base("")
        {
            Initialize();
            image1XStart = xPos1;
            image2XStart = xPos2;

            // Tells Activate to replace the default X positions with the saved ones.
            isAltConstructor = true;
        }

        public LevelSelectMenu()
            : base("")
        {
            Initialize();
        }

        private void Initialize()
        {
            EnabledGestures = GestureType.HorizontalDrag | GestureType.Tap | GestureType.DragComplete;
            TitleColor = Color.White;
        }

        /// <summary>
        /// Load graphics content for the menu, using a content manager of its own.
        /// </summary>
        public override void Activate()
        {
            // Activate can run more than once; both guards keep textures and buttons from being
            // loaded or added twice.
            if (content == null)
            {
                content = new ContentManager(ScreenManager.Game.Services, "Content");
            }

            if (MenuButtons.Count == 0)
            {

                screenWidth = ScreenManager.Game.GraphicsDevice.Viewport.Width;

                Texture2D level1Pic = content.Load<Texture2D>("Level/level1Pic");
                Texture2D level2Pic = content.Load<Texture2D>("Level/level2Pic");

                levelOneImgButton = new ImageButton(level1Pic, 1);
                levelTwoImgButton = new ImageButton(level2Pic, 2);


                MenuButtons.Add(levelOneImgButton);
                MenuButtons.Add(levelTwoImgButton);
                MenuButtons[0].Tapped += levelOne_Tapped;
                MenuButtons[1].Tapped += levelTwo_Tapped;

                // Example on an 800-wide screen: each button is 608 wide at X 96, so the second
                // starts at 896, and homePosition.X is (800 - 608) / 2 = 96.
                MenuButtons[1].Position.X += screenWidth;

                homePosition = new Vector2((screenWidth - MenuButtons[0].Size.X) / 2f, 0);

                if (isAltConstructor)
                {
                    MenuButtons[0].Position.X = image1XStart;
                    MenuButtons[1].Position.X = image2XStart;
                }
            }
        }

        protected override void OnCancel(object sender, EventArgs eventArgs)
        {
            LoadingScreen.Load(ScreenManager, false, new BackgroundScreen("Menu\\mainBackground"), new MainMenu());
        }

        public override void HandleInput(GameTime gameTime, InputState input)
        {
            base.HandleInput(gameTime, input);
            foreach (GestureSample gesture in input.Gestures)
            {
                if (gesture.GestureType == GestureType.HorizontalDrag)
                {
                    HandleDrag(gesture.Delta);
                }
                else if (gesture.GestureType == GestureType.DragComplete)
                {
                    // The cast holds because Activate adds only ImageButtons; the loop stops after
                    // the first button that snaps.
                    foreach (ImageButton image in MenuButtons)
                    {
                        bool dragComplete = HandleDragComplete(image);

                        if (dragComplete)
                        {
                            break;
                        }
                    }
                }
            }
        }

        private bool HandleDragComplete(ImageButton imageButton)
        {
            // The button must be entirely on screen, strictly inside both edges. If the first
            // button was dragged to X 50, diff is 46 and every button moves right by 46. If no
            // button is fully visible, nothing snaps.
            if (imageButton.Position.X > 0 && 
                imageButton.Position.X + imageButton.Size.X < screenWidth)
            {
                float diff = homePosition.X - imageButton.Position.X;
                imageButton.SetBorderColorSelected();

                foreach (ImageButton image in MenuButtons)
                {
                    image.Position.X += diff;
                }

                return true;
            }
            return false;
        }

        private void HandleDrag(Vector2 delta)
        {
            float change = delta.X;
            bool dragging = false;

            // At either end the drag delta is replaced by a fixed 20-pixel push back: a last
            // button at X 10 dragged by -30 moves right 20 instead. Only an in-range drag clears
            // the selected borders. That makes the buttons untappable until a snap selects one
            // again.
            if (MenuButtons[MenuButtons.Count - 1].Position.X + delta.X < 0)
            {
                change = 20;
            }
            else if (MenuButtons[0].Position.X + delta.X + MenuButtons[0].Size.X > screenWidth)
            {
                change = -20;
            }
            else
            {
                dragging = true;
            }

            foreach (Button image in MenuButtons)
            {
                image.Position.X += change;

                if (dragging)
                {
                    image.SetBorderColorUnSelected();
                }
            }
        }

        void levelOne_Tapped(object sender, EventArgs e)
        {
            ImageButton button = sender as ImageButton;
            // Rechecks IsTapable so that only the selected, unlocked image opens its level's menu.
            // The menu is added on top instead of through a loading screen.
            if (button != null && button.IsTapable)
            {
                ScreenManager.AddScreen(new GameplaySelectMenu(1));
            }
        }

        void levelTwo_Tapped(object sender, EventArgs e)
        {
            ImageButton button = sender as ImageButton;
            if (button != null && button.IsTapable)
            {
                ScreenManager.AddScreen(new GameplaySelectMenu(2));
            }
        }

        public override void Serialize(XElement xElement)
        {
            // Indexes both buttons, so Activate must have run first.
            xElement.Add(new XAttribute("xPos1", MenuButtons[0].Position.X));
            xElement.Add(new XAttribute("xPos2", MenuButtons[1].Position.X));
        }
    }
}

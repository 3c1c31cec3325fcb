/*
 * Shows credit text for one kind of content by building one ImageButton per texture, HUD image or
 * sound that has a ContentTag, placed side by side one screen width apart. Activate builds the
 * buttons once per instance. HandleInput then scrolls the whole row on horizontal drags. When a
 * drag ends, it snaps the first fully visible button to HomePosition and highlights its border.
 * Tapping a sound entry plays that sound, and cancelling returns to ContentSelectMenu, restoring
 * menu music first when sounds were shown.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input.Touch;
using System;
using AllaVel.Screen.Menu;
using AllaVel.HudManagers;

namespace AllaVel
{
    /// <summary>
    /// This class is responsible for displaying the scrollable credit screen for various content.
    /// </summary>
    class ContentCreditMenu : MenuScreen
    {
        public enum ContentType { Texture, HUDElement, Sound }
        private ContentManager content;

        /// <summary>
        /// Static, so it is shared by every instance and overwritten whenever an instance builds
        /// its buttons; its X centres the first button horizontally.
        /// </summary>
        private static Vector2 HomePosition;
        private int screenWidth;

        private ContentType CurrentContentType; //which type of content we are displaying credits for.

        #region Constructor, Initialization
        public ContentCreditMenu(ContentType contentType)
            : base("")
        {
            Initialize(contentType);
        }

        private void Initialize(ContentType contentType)
        {
            // Replaces the Tap-only set from the base constructor: taps still reach buttons,
            // horizontal drags scroll the row and DragComplete triggers the snap.
            EnabledGestures = GestureType.Tap | GestureType.DragComplete | GestureType.HorizontalDrag;

            TitleColor = Color.White;

            CurrentContentType = contentType;
        }

        public override void Activate()
        {
            if (content == null)
            {
                content = new ContentManager(ScreenManager.Game.Services, "Content");
            }

            // Buttons are built only while the list is empty, so activating the same screen again
            // does not add duplicates.
            if (MenuButtons.Count == 0)
            {
                screenWidth = ScreenManager.Game.GraphicsDevice.Viewport.Width;

                var viewPort = ScreenManager.GraphicsDevice.Viewport;
                var viewPortSize = new Vector2(viewPort.Bounds.Width, viewPort.Bounds.Height);

                if (CurrentContentType == ContentType.Texture)
                {
                    var textures = LevelManager.GetTextrues(content);
                    foreach (Texture2D texture in textures.Values)
                    {
                        // Items without a ContentTag have no credit data and are left out.
                        ContentTag contentTag = texture.Tag as ContentTag;
                        if (contentTag != null)
                        {
                            MenuButtons.Add(new ImageButton(texture, ToContentCreditFormat(contentTag)));                            
                        }

                    }
                }
                else if (CurrentContentType == ContentType.HUDElement)
                {
                    var ui = HUDManager.GetHudTextures(content);
                    foreach (Texture2D hudImage in ui.Values)
                    {
                        ContentTag contentTag = hudImage.Tag as ContentTag;
                        if (contentTag != null)
                        {
                            MenuButtons.Add(new ImageButton(hudImage, ToContentCreditFormat(contentTag)));
                        }

                    }
                }
                else if (CurrentContentType == ContentType.Sound)
                {
                    Texture2D soundIcon = content.Load<Texture2D>("Level/Items/soundIcon");
                    var sounds = SoundManager.GetContentTags();
                    foreach (var sound in sounds)
                    {
                        var contentTag = sound.Value;
                        var songName = sound.Key;
                        if (contentTag != null)
                        {
                            var ib = new ImageButton(soundIcon, ToContentCreditFormat(contentTag));
                            // The handler captures this button and its own sound key, so each
                            // entry plays its own sound, and the previously playing one is stopped
                            // first.
                            ib.Tapped += (sender, e) =>
                            {
                                if (ib.IsTapable)
                                {
                                    SoundManager.StopLastPlayingSound();
                                    SoundManager.PlaySound(songName, content);
                                }
                            };
                            MenuButtons.Add(ib);
                        }
                    }
                }


                //spreads the buttons horizontally
                for (int i = 0; i < MenuButtons.Count; i++)
                {
                    // Button i moves i screen widths right; e.g. with an 800-pixel screen the
                    // third button (i = 2) shifts by 1600.
                    MenuButtons[i].Position.X += (i * screenWidth);                    
                }

                // E.g. an 800-wide screen and a 400-wide first button give HomePosition.X = 200.
                HomePosition = new Vector2((screenWidth - MenuButtons[0].Size.X) / 2, 0);
            }
        }
        #endregion

        private string ToContentCreditFormat(ContentTag ct)
        {
            // Yields the download URL, a "License URL:" line, the license URL, then the notes,
            // with "None..." when Notes is an empty string.
            return ct.DownloadURL + "\nLicense URL: \n" + ct.LicenseURL + "\n" + (ct.Notes == "" ? "None..." : ct.Notes);
        }

        #region Handle Input
        protected override void OnCancel(object sender, System.EventArgs eventArgs)
        {
            // Only this content type plays audio here, so the preview is stopped and menu music
            // restarted before leaving.
            if (CurrentContentType == ContentType.Sound)
            {
                SoundManager.StopLastPlayingSound();
                SoundManager.PlayMenuMusic();
            }

            LoadingScreen.Load(ScreenManager, false, new ThesisProject.GameScreen[] { new BackgroundScreen("Menu\\contentTypesBackground"), new ContentSelectMenu() });
        }

        public override void HandleInput(GameTime gameTime, ThesisProject.InputState input)
        {
            base.HandleInput(gameTime, input);

            foreach (GestureSample gesture in input.Gestures)
            {
                if (gesture.GestureType == GestureType.HorizontalDrag)
                {
                    HandleDrag(gesture.Delta);
                }
                else if(gesture.GestureType == GestureType.DragComplete) //imagebuttons have been dragged
                {
                    foreach (ImageButton mb in MenuButtons)
                    {
                        if (HandleDragComplete(mb))
                        {
                            // Only one button snaps per drag end; the rest have already moved with
                            // it.
                            break;
                        }
                    }
                }
            }
        }

        bool HandleDragComplete(ImageButton imageButton)
        {
            // A button qualifies only if it lies wholly inside the screen (left edge above 0,
            // right edge below screenWidth); if none does, nothing moves.
            if (imageButton.Position.X > 0 && imageButton.Position.X + imageButton.Size.X < screenWidth)
            {
                // E.g. HomePosition.X 200 and a button at 250 give an offset of -50, moving every
                // button 50 pixels left so this one lands at home.
                float offset = HomePosition.X - imageButton.Position.X;
                imageButton.SetBorderColorSelected();

                foreach (ImageButton mb in MenuButtons)
                {
                    mb.Position.X += offset;
                }
                return true;
            }

            return false;
        }

        void HandleDrag(Vector2 delta)
        {
            var x = delta.X;
            var drag = false;
            // If the delta would push the last button past the left edge, the row is nudged 20
            // pixels right instead. If the first button would overrun the right edge, it is nudged
            // 20 pixels left. Either way the row bounces back from its ends.
            if (MenuButtons[MenuButtons.Count - 1].Position.X + x < 0) //for the far left edge
            {
                x = 20;
            }
            else if (MenuButtons[0].Position.X + x + MenuButtons[0].Size.X > screenWidth) //for the far right edge
            {
                x = -20;
            }
            else
            {
                drag = true;
            }

            foreach (Button mb in MenuButtons)
            {
                mb.Position.X += x;                
                // Selection borders are cleared only on a free drag, not while bouncing at an
                // edge.
                if (drag)
                {
                    mb.SetBorderColorUnSelected();
                }
            }
        }
        #endregion

    }
}

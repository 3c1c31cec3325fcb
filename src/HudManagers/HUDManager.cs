/*
 * Draws and updates the heads-up display: level time, an optional frame rate, connection status, a
 * health bar and the inventory icons, and then full-screen colour fades for transitions, damage
 * and pickups. Touch gestures become player control: a drag that starts on the left half moves the
 * camera, a drag that starts on the right half turns it, and a tap the inventory does not consume
 * makes the player jump on the right half. All instances share one static texture dictionary,
 * refilled on each construction. The constructor registers itself with ScreenManager, builds the
 * InventoryManager, which reads it back, and then adds push and hold items.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ThesisProject;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Input.Touch;
using BEPUphysics;
using BEPUphysics.Entities;
using BEPUphysics.BroadPhaseEntries;
using BEPUphysics.Collidables.MobileCollidables;
using DPSF;
using AllaVel.Hud;

namespace AllaVel.HudManagers
{
    public class HUDManager
    {
        #region Fields and Properties

        public static readonly float HUD_DEPTH_TOP = 1;
        public static readonly float HUD_DEPTH_MIDDLE = 0.5f;
        public static readonly float HUD_DEPTH_Bottom = 0;

        /// <summary>
        /// One generator shared by all instances, used for the camera shake in HandlePlayerDamange.
        /// </summary>
        static readonly Random random = new Random();
        /// <summary>
        /// Static cache keyed by content path. LoadTextures clears and refills this same object, so
        /// any reference taken earlier sees the new contents.
        /// </summary>
        static Dictionary<String, Texture2D> Textures = new Dictionary<String, Texture2D>();

        /// <summary>
        /// Computed once, when the type is first used, from the smaller of the two ScreenManager
        /// text scale axes, so text scales the same way on both axes. Later changes to
        /// ScreenManager.TextScale are not read again.
        /// </summary>
        static float TextScale = Math.Min(ScreenManager.TextScale.X, ScreenManager.TextScale.Y);

        FirstPersonCamera camera;
        Color fadeColor = Color.Black;
        ScreenManager screenManager;
        /// <summary>
        /// Each frame, lastTouchLocation minus firstDragPosition is passed to the camera as a
        /// movement-knob offset.
        /// </summary>
        Vector2 lastTouchLocation = Vector2.Zero;
        Vector2 firstDragPosition = Vector2.Zero;
        /// <summary>
        /// Set by the first FreeDrag sample of a drag and cleared by DragComplete, so the start
        /// position is captured only once per drag.
        /// </summary>
        bool isFreeDrag;
        /// <summary>
        /// Half the screen width: the x value that splits the left and right touch halves.
        /// </summary>
        float rightSideOfScreen;
        /// <summary>
        /// Rises from 0 to 1 in steps of 1/32 while another screen covers this one, and feeds the
        /// fade in HandleTransition.
        /// </summary>
        float pauseDeathAlpha = 0;
        /// <summary>
        /// frameCounter counts Draw calls. Once per second of active time, Update copies it into
        /// frameRate and resets it.
        /// </summary>
        int frameRate = 0;
        int frameCounter = 0;
        TimeSpan fpsElapsedTime = TimeSpan.Zero;
        /// <summary>
        /// Milliseconds since the current injury effect began; the effect ends and this resets once
        /// it passes 1000.
        /// </summary>
        double ellapsedDamageTime = 0;
        double ellapsedPoweUpTime = 0;

        bool showConnectionStatus = false;
        string connStatusString = "";

        /// <summary>
        /// Seconds played, starting from levelStartTime and growing in Update only while the screen
        /// is active.
        /// </summary>
        public double LevelTime { get; private set; }
        public InventoryManager InventoryManager { get; private set; }

        #endregion

        #region Constructor

        public HUDManager(ScreenManager screenManager, ContentManager content, FirstPersonCamera camera, double levelStartTime)
        {
            ScreenManager.HUDManager = this;
            this.camera = camera;
            this.screenManager = screenManager;
            // Half the screen width, the boundary for the movement and look gestures.
            rightSideOfScreen = ScreenManager.ScreenSize.X / 2;

            // Textures must be loaded before the inventory items below look them up by key.
            LoadTextures(content);

            // Created after ScreenManager.HUDManager is set above, because the InventoryManager
            // constructor reads it.
            InventoryManager = new InventoryManager(camera, screenManager.SpriteBatch);
            // Push is added first, so InventoryManager.Add makes it the selected item.
            InventoryManager.Add(new PushInventory(Textures["HUD/punchIcon"], Textures["HUD/CrossHair"]));
            InventoryManager.Add(new HoldInventory(Textures["HUD/grabIcon"], Textures["HUD/crosshairHold"]));

            LevelTime = levelStartTime;
        }

        /// <summary>
        /// Fills the shared dictionary with every HUD texture. Most textures get a ContentTag
        /// holding their source and license for attribution. Clear runs first, so entries from an
        /// earlier load are replaced, not kept alongside.
        /// </summary>
        static void LoadTextures(ContentManager content)
        {
            Textures.Clear();
            Textures["HUD/CrossHair"] = content.Load<Texture2D>("HUD/CrossHair");
            Textures["HUD/CrossHair"].Tag = new ContentTag("http://opengameart.org/content/64-crosshairs-pack",
                                                           "http://creativecommons.org/publicdomain/zero/1.0/");

            Textures["HUD/crosshairHold"] = content.Load<Texture2D>("HUD/crosshairHold");
            Textures["HUD/crosshairHold"].Tag = new ContentTag("http://opengameart.org/content/64-crosshairs-pack",
                                                               "http://creativecommons.org/publicdomain/zero/1.0/");

            Textures["HUD/HealthBarBase"] = content.Load<Texture2D>("HUD/HealthBarBase");
            Textures["HUD/HealthBarBase"].Tag = new ContentTag("http://www.artist-site.example/2012/02/free-iphone-ipad-game-art-tower-of-defense-robot-world/",
                                                               "http://www.oraystudios.com/");
            Textures["HUD/HealthBarContent"] = content.Load<Texture2D>("HUD/HealthBarContent");
            Textures["HUD/HealthBarContent"].Tag = new ContentTag("http://www.artist-site.example/2012/02/free-iphone-ipad-game-art-tower-of-defense-robot-world/",
                                                                  "http://www.oraystudios.com/");

            Textures["HUD/swordAnimation2"] = content.Load<Texture2D>("HUD/swordAnimation2");
            Textures["HUD/swordIdle"] = content.Load<Texture2D>("HUD/swordIdle");
            Textures["HUD/itemCrosshair"] = content.Load<Texture2D>("HUD/itemCrosshair");
            Textures["HUD/itemCrosshair"].Tag = new ContentTag("http://opengameart.org/content/64-crosshairs-pack",
                                                               "http://creativecommons.org/publicdomain/zero/1.0/");
            Textures["HUD/gun"] = content.Load<Texture2D>("HUD/gun");

            Textures["HUD/punchIcon"] = content.Load<Texture2D>("HUD/punchIcon");
            Textures["HUD/punchIcon"].Tag = new ContentTag("http://game-icons.net/iconmaker/originals/punch.html",
                                                           "http://creativecommons.org/licenses/by/3.0/",
                                                           "by Icon Maker under CC BY 3.0");
            Textures["HUD/grabIcon"] = content.Load<Texture2D>("HUD/grabIcon");
            Textures["HUD/grabIcon"].Tag = new ContentTag("http://game-icons.net/iconmaker/originals/grab.html",
                                                          "http://creativecommons.org/licenses/by/3.0/",
                                                          "by Icon Maker under CC BY 3.0");
            Textures["HUD/swordIcon"] = content.Load<Texture2D>("HUD/swordIcon");
            Textures["HUD/swordIcon"].Tag = new ContentTag("http://game-icons.net/iconmaker/originals/spinning-sword.html",
                                                           "http://creativecommons.org/licenses/by/3.0/",
                                                           "by Icon Maker under CC BY 3.0");
            Textures["HUD/gunIcon"] = content.Load<Texture2D>("HUD/gunIcon");
            Textures["HUD/gunIcon"].Tag = new ContentTag("http://game-icons.net/iconmaker/originals/bolter-gun.html",
                                                         "http://creativecommons.org/licenses/by/3.0/",
                                                         "by Icon Maker under CC BY 3.0");

            Textures["Level/Items/soundIcon"] = content.Load<Texture2D>("Level/Items/soundIcon");
            // This texture also has its Name set to its content path.
            Textures["Level/Items/soundIcon"].Name = "Level/Items/soundIcon";
            Textures["Level/Items/soundIcon"].Tag = new ContentTag("http://game-icons.net/iconmaker/originals/double-quaver.html",
                                                                   "http://creativecommons.org/licenses/by/3.0/",
                                                                   "by Icon Maker under CC BY 3.0");
        }

        /// <summary>
        /// Reloads, then returns the shared static dictionary itself, so a later load changes what
        /// callers already hold.
        /// </summary>
        public static Dictionary<String, Texture2D> GetHudTextures(ContentManager content)
        {
            LoadTextures(content);
            return Textures;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Counts a frame for the FPS readout and draws the HUD sprites in one SpriteBatch pass.
        /// The fades are applied after End: transition first, then damage red, then pickup blue,
        /// each over the previous one.
        /// </summary>
        public void Draw(GameTime gameTime, float transitionPosition, float transitionAlpha)
        {
            frameCounter++;

            screenManager.SpriteBatch.Begin();

            DrawTopLeft();
            DrawHealth();
            InventoryManager.Draw(gameTime);

            screenManager.SpriteBatch.End();

            HandleTransition(transitionPosition, transitionAlpha);
            HandlePlayerDamange(gameTime);
            HandlePowerUp(gameTime);
        }

        /// <summary>
        /// Whole minutes and zero-padded seconds, with fractions dropped. For 125.9, (int) gives
        /// 125, so 125 / 60 = 2 and 125 % 60 = 5, giving "2:05".
        /// </summary>
        public static string SecondsToFormat(double numSeconds)
        {
            return string.Format("{0}:{1:00}", (int)(numSeconds) / 60, (int)(numSeconds) % 60);
        }

        void DrawTopLeft()
        {
            // Lines stack down from (5, 0). Each line moves pos.Y down by its measured height
            // times TextScale.
            Vector2 pos = new Vector2(5, 0);

            string timeText = "Time: " + SecondsToFormat(LevelTime);
            screenManager.SpriteBatch.DrawString(screenManager.Font, timeText, pos, Color.White, 0, Vector2.Zero,
                                                 TextScale, SpriteEffects.None, HUD_DEPTH_TOP);

            float fontY = screenManager.Font.MeasureString(timeText).Y * TextScale;
            pos.Y += fontY;

            if (OptionsManager.ShowFPS)
            {
                string fpsText = string.Format("FPS: {0}", frameRate);
                screenManager.SpriteBatch.DrawString(screenManager.Font, fpsText, pos, Color.White, 0, Vector2.Zero,
                                                     TextScale, SpriteEffects.None, HUD_DEPTH_TOP);
                pos.Y += screenManager.Font.MeasureString(fpsText).Y * TextScale;
            }

            // Shown only after DisplayConnectionStatus has been called, and from then on stays
            // visible on every frame.
            if (showConnectionStatus)
            {
                screenManager.SpriteBatch.DrawString(screenManager.Font, connStatusString, pos, Color.White, 
                                                     0, Vector2.Zero, TextScale, SpriteEffects.None, HUD_DEPTH_TOP);
            }
        }

        void DrawHealth()
        {
            Vector2 textSize = screenManager.Font.MeasureString("Health: ") * TextScale;
            // Places the label at the bottom-left, with its bottom one pixel above the screen
            // edge.
            Vector2 pos = new Vector2(5, ScreenManager.ScreenSize.Y - textSize.Y - 1);

            screenManager.SpriteBatch.DrawString(screenManager.Font, "Health: ", pos, Color.White, 0, Vector2.Zero, 
                                                 TextScale, SpriteEffects.None, HUD_DEPTH_TOP);
            // The bar starts just right of the label, a third of the text height down, and is
            // drawn at twice TextScale.
            screenManager.SpriteBatch.Draw(Textures["HUD/HealthBarBase"], pos + new Vector2(textSize.X, textSize.Y / 3),
                                             null, Color.White, 0, Vector2.Zero, Vector2.One * (2 * TextScale),
                                             SpriteEffects.None, HUD_DEPTH_TOP);
            // The fill width scales by Health / 100 while its height stays at full scale, so 50
            // health draws a bar half as wide as the base.
            screenManager.SpriteBatch.Draw(Textures["HUD/HealthBarContent"], pos + new Vector2(textSize.X, textSize.Y / 3),
                                             null, Color.White, 0, Vector2.Zero, new Vector2(camera.Health / 100.0f, 1) * (2 * TextScale),
                                             SpriteEffects.None, HUD_DEPTH_TOP);
        }

        /// <summary>
        /// Builds "&lt;status&gt;..." for any status except "Joined", which becomes a player count;
        /// "Connecting" becomes "Connecting...".
        /// </summary>
        public void DisplayConnectionStatus(string status, int playerCount)
        {
            connStatusString = status + "...";
            if (status == "Joined")
            {
                connStatusString = "Players in game: " + playerCount;
            }
            showConnectionStatus = true;
        }

        /// <summary>
        /// Inventory, level time and frame-rate sampling advance only while the screen is active.
        /// The cover fade is updated on every call.
        /// </summary>
        public void Update(GameTime gameTime, bool coveredByOtherScreen, bool isActive)
        {
            if (isActive)
            {
                InventoryManager.Update(gameTime);
                LevelTime += gameTime.ElapsedGameTime.TotalMilliseconds / 1000.0;

                fpsElapsedTime += gameTime.ElapsedGameTime;
                // Subtracting one second, not zeroing, keeps the extra time: 1.016 s leaves 0.016
                // s, so the one-second windows do not drift.
                if (fpsElapsedTime > TimeSpan.FromSeconds(1))
                {
                    fpsElapsedTime -= TimeSpan.FromSeconds(1);
                    frameRate = frameCounter;
                    frameCounter = 0;
                }
            }

            HandleCoveredByOtherScreen(coveredByOtherScreen);
        }

        /// <summary>
        /// Handles this frame's gestures in order. After the loop, the knob offset is passed to the
        /// camera and the camera is updated on every call, even when there were no gestures.
        /// </summary>
        public void HandleHudGestures(InputState input, GameTime gameTime)
        {
            //Movement
            int gestureCount = input.Gestures.Count;
            for (int i = 0; i < gestureCount; ++i)
            {
                GestureSample gesture = input.Gestures[i];
                lastTouchLocation = gesture.Position;
                if (gesture.GestureType == GestureType.FreeDrag)
                {
                    // On the first FreeDrag sample of a drag, the start position picks the mode:
                    // left of the middle turns on movement.
                    if (!isFreeDrag)
                    {
                        firstDragPosition = gesture.Position;
                        if (gesture.Position.X < rightSideOfScreen)
                            camera.IsMoving = true;
                    }

                    isFreeDrag = true;

                    // Looking depends on where the drag began, not on where the finger is now. The
                    // gesture delta is negated before it reaches the camera.
                    if (firstDragPosition.X > rightSideOfScreen)
                        camera.UpdateYawPitch((float)gameTime.ElapsedGameTime.TotalMilliseconds, -gesture.Delta);
                }
                else if (gesture.GestureType == GestureType.Tap)
                {
                    // The inventory sees the tap first. Only a tap it does not consume, on the
                    // right half, makes the player jump.
                    if (!InventoryManager.HandleTap(gesture.Position) && gesture.Position.X >= rightSideOfScreen)
                        camera.Jump();
                }
                else if (gesture.GestureType == GestureType.DragComplete)
                {
                    // Ends the drag, so the next FreeDrag records a new start position.
                    isFreeDrag = false;
                    camera.IsMoving = false;
                }
            }
            // The offset from the drag start to the latest touch acts as a virtual knob. It is
            // passed after DragComplete too, when IsMoving is false.
            camera.HandleMovementKnobInput(lastTouchLocation - firstDragPosition, (float)gameTime.ElapsedGameTime.TotalMilliseconds);
            camera.Update(gameTime);
        }

        /// <summary>
        /// The fade colour is red while health is zero or below, but black when alpha goes above
        /// 0.5. Alpha blends from 1 - transitionAlpha toward 1 by pauseDeathAlpha / 2. With
        /// transitionAlpha 1 and pauseDeathAlpha 1, alpha = Lerp(0, 1, 0.5) = 0.5, which is not
        /// above 0.5, so red stays.
        /// </summary>
        void HandleTransition(float transitionPosition, float transitionAlpha)
        {
            fadeColor = camera.Health <= 0 ? Color.Red : Color.Black;
            if (transitionPosition > 0 || pauseDeathAlpha > 0)
            {
                float alpha = MathHelper.Lerp(1.0f - transitionAlpha, 1.0f, pauseDeathAlpha / 2.0f);
                if (alpha > 0.5f)
                    fadeColor = Color.Black;

                screenManager.FadeBackBufferToColor(fadeColor, alpha);
            }
        }

        /// <summary>
        /// For 1000 ms after an injury, a red fade falls linearly from 0.7 to 0; at 500 ms its
        /// alpha is Lerp(0, 0.7, 0.5) = 0.35. During the first 475 ms the camera look target also
        /// shakes.
        /// </summary>
        void HandlePlayerDamange(GameTime gameTime)
        {
            if (camera.SustainedInjury)
            {
                ellapsedDamageTime += gameTime.ElapsedGameTime.TotalMilliseconds;
                screenManager.FadeBackBufferToColor(Color.Red, MathHelper.Lerp(0, 0.7f, 1.0f - ((float)ellapsedDamageTime / 1000)));

                if (ellapsedDamageTime <= 475)
                {
                    // The shake size falls off with the cube of the elapsed fraction. At 237.5 ms,
                    // t is 0.5 and tCube is 0.125, so magnitude = 0.035 * 0.875 ≈ 0.0306.
                    float t = (float)ellapsedDamageTime / 475.0f;
                    float tCube = t * t * t;
                    float magnitude = 0.035f * (1.0f - tCube);

                    // Each component is uniform in [-1, 1) before being scaled by magnitude.
                    float x = ((float)random.NextDouble() * 2.0f) - 1.0f;
                    float y = ((float)random.NextDouble() * 2.0f) - 1.0f;
                    float z = ((float)random.NextDouble() * 2.0f) - 1.0f;

                    camera.LookAtOffset = new Vector3(x, y, z) * magnitude;
                }

                // Past 1000 ms the effect ends and the offset is cleared. Between 475 and 1000 ms,
                // the last shake offset stays in place.
                if (ellapsedDamageTime > 1000)
                {
                    camera.SustainedInjury = false;
                    ellapsedDamageTime = 0;
                    camera.LookAtOffset = Vector3.Zero;
                }
            }
        }

        /// <summary>
        /// The same 1000 ms linear fade from 0.7 as the damage effect, in blue and without camera
        /// shake.
        /// </summary>
        void HandlePowerUp(GameTime gameTime)
        {
            if (camera.SustainedPickUp)
            {
                ellapsedPoweUpTime += gameTime.ElapsedGameTime.TotalMilliseconds;
                screenManager.FadeBackBufferToColor(Color.Blue, MathHelper.Lerp(0, 0.7f, 1.0f - ((float)ellapsedPoweUpTime / 1000)));
            }
            if (ellapsedPoweUpTime > 1000)
            {
                camera.SustainedPickUp = false;
                ellapsedPoweUpTime = 0;
            }
        }

        /// <summary>
        /// Moves by 1/32 per update, clamped to [0, 1], so a full fade in or out takes 32 updates.
        /// </summary>
        void HandleCoveredByOtherScreen(bool coveredByOtherScreen)
        {
            if (coveredByOtherScreen)
                pauseDeathAlpha = Math.Min(pauseDeathAlpha + (1 / 32.0f), 1);
            else
                pauseDeathAlpha = Math.Max(pauseDeathAlpha - (1 / 32.0f), 0);
        }

        /// <summary>
        /// Turns a type name, as written by InventoryManager.Serialize from GetType().Name, into a
        /// new item built from the shared textures. An unknown name adds nothing, and the
        /// dictionary must already be filled by LoadTextures.
        /// </summary>
        public void AddInventory(string inventoryName, bool setActive)
        {
            Inventory add = null;
            if (inventoryName == typeof(SwordInventory).Name)
            {
                add = new SwordInventory(Textures["HUD/swordIcon"], 
                                         Textures["HUD/itemCrosshair"],
                                         Textures["HUD/swordAnimation2"],
                                         Textures["HUD/swordIdle"]);
            }
            else if (inventoryName == typeof(PushInventory).Name)
            {
                add = new PushInventory(Textures["HUD/punchIcon"], Textures["HUD/CrossHair"]);
            }
            else if (inventoryName == typeof(HoldInventory).Name)
            {
                add = new HoldInventory(Textures["HUD/grabIcon"], Textures["HUD/crosshairHold"]);
            }
            else if (inventoryName == typeof(GunInventory).Name)
            {
                add = new GunInventory(Textures["HUD/gunIcon"], Textures["HUD/itemCrosshair"], Textures["HUD/gun"]);
            }
            if (add != null)
            {
                InventoryManager.Add(add);
                // The item is selected when setActive is true. If it is the first item in the
                // list, Add has already selected it.
                if (setActive)
                    InventoryManager.SetActiveInventory(add);
            }
        }
        #endregion
    }
}

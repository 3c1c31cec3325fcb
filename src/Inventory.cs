/*
 * Base class for a HUD inventory slot. Every slot draws its icon each frame, gray unless selected;
 * the selected slot also draws its idle crosshair or, during an action, its action animation.
 * DoAction starts a timed action that Update ends after totalActionTime milliseconds. Subclasses
 * override the action, the drawing and the crosshair colour test. The InventoryManager is taken
 * from ScreenManager when the slot is built, so it must already exist and have its screen size
 * set.
 */
using AllaVel.Hud;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using ThesisProject;
using AllaVel.HudManagers;

namespace AllaVel
{
    //We decided to not have it get a camera reference so that it doesn't get memory leaks and remain a reference.
    public abstract class Inventory
    {
        Texture2D iconTexture, crosshairTexture;

        public InventoryManager InventoryManager { get; private set; }

        public Rectangle IconRectangle { get; set; }
        public Rectangle CrosshairRectangle { get; protected set; }

        bool performingAction;
        double ellapsedActionTime;
        /// <summary>
        /// Length of an action in milliseconds; 0 ends an action on the next Update with any
        /// elapsed time.
        /// </summary>
        double totalActionTime;

        protected Inventory(Texture2D iconTexture, Texture2D crosshairTexture, double totalActionTime)
        {
            this.InventoryManager = ScreenManager.InventoryManager;
            this.totalActionTime = totalActionTime;
            this.iconTexture = iconTexture;

            float width = this.InventoryManager.ScreenSize.X;
            float height = this.InventoryManager.ScreenSize.Y;

            // Centred box 10% of the width and 14% of the height: an 800×480 screen gives (360,
            // 206, 80, 67).
            CrosshairRectangle = new Rectangle((int)(width / 2 - width * .05f), (int)(height / 2 - height * .07f),
                        (int)(width * .1), (int)(height * .14));

            this.crosshairTexture = crosshairTexture;
        }

        public void Draw(GameTime gameTime, bool isSelected)
        {
            Color colorToDraw = Color.Gray;
            if (isSelected)
            {
                if (performingAction)
                {
                    DrawActionAnimation();
                }
                else
                {
                    DrawIdleAnimation();
                }

                colorToDraw = Color.White;
            }

            // The icon is drawn for every slot, selected or not, on the top HUD layer.
            InventoryManager.SpriteBatch.Draw(iconTexture, IconRectangle, null, colorToDraw, 0, Vector2.Zero, SpriteEffects.None, HUDManager.HUD_DEPTH_TOP);
        }

        public virtual void Update(GameTime gameTime)
        {
            if (performingAction)
            {
                ellapsedActionTime += gameTime.ElapsedGameTime.TotalMilliseconds;
                // The counter goes back to 0 when the action ends, so the next DoAction times from
                // zero.
                if (ellapsedActionTime > totalActionTime)
                {
                    ellapsedActionTime = 0;
                    this.performingAction = false;
                }
            }
        }


        #region action operations

        public virtual void DrawIdleAnimation()
        {
            Color colorToDraw = Color.White;
            if (IsCrosshairRed())
            {
                colorToDraw = Color.Red;
            }
            InventoryManager.SpriteBatch.Draw(crosshairTexture, CrosshairRectangle, null, colorToDraw, 0, Vector2.Zero, SpriteEffects.None, HUDManager.HUD_DEPTH_TOP);
        }

        public virtual bool IsCrosshairRed()
        {
            // By default the crosshair turns red when the camera has a selectable entity in front.
            return InventoryManager.Camera.SelectionPosible;
        }

        public virtual void DrawActionAnimation()
        { }

        /// <summary>
        /// The base version only starts the action timer; an override that does not call it never
        /// shows DrawActionAnimation.
        /// </summary>
        public virtual void DoAction() { performingAction = true; }
        #endregion
    }
}

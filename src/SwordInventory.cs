/*
 * Inventory item that shows a sword over the right half of the screen. Its action asks the camera
 * to destroy an entity with the sword and then plays a slash sound. Update advances a sprite-sheet
 * animator, whose current frame DrawActionAnimation draws, and IsCrosshairRed reports whether the
 * camera finds something the sword can destroy right now.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using AllaVel.HudManagers;
using BEPUphysics.Entities;
using ThesisProject;

namespace AllaVel
{
    public class SwordInventory : Inventory
    {
        Texture2D swordAnimationTexture;
        Texture2D swordIdleTexture;
        /// <summary>
        /// Advanced only in Update; its SourceRectangle picks the frame of the animation texture to
        /// draw.
        /// </summary>
        SpriteSheetAnimator _swordActionSheetAnimator;

        Rectangle drawArea;


        public SwordInventory(Texture2D iconTexture, Texture2D crosshairTexture, Texture2D swordAnimationTexture, Texture2D swordIdleTexture)
            : base(iconTexture, crosshairTexture, 500.0)
        {
            this.swordAnimationTexture = swordAnimationTexture;
            this.swordIdleTexture = swordIdleTexture;
            _swordActionSheetAnimator =
                new SpriteSheetAnimator(4f, 125, new Vector2(swordAnimationTexture.Width, swordAnimationTexture.Height));

            // Starts at the horizontal centre, 10% down, spans half the width and 110% of the
            // height, so it runs past the bottom edge: on an 800x480 screen, (400, 48, 400, 528).
            drawArea = new Rectangle((int)(InventoryManager.ScreenSize.X * 0.5f),
                                     (int)(InventoryManager.ScreenSize.Y * 0.1f),
                                     (int)(InventoryManager.ScreenSize.X * 0.5f),
                                     (int)(InventoryManager.ScreenSize.Y * 1.1f));
        }

        public override void DrawIdleAnimation()
        {
            // The base idle drawing is done before the sword sprite.
            base.DrawIdleAnimation();

            InventoryManager.SpriteBatch.Draw(swordIdleTexture, drawArea, null, Color.White, 0.0f, Vector2.Zero,
                                              SpriteEffects.None, HUDManager.HUD_DEPTH_Bottom);
        }

        public override void Update(GameTime gameTime)
        {
            base.Update(gameTime);
            _swordActionSheetAnimator.Update(gameTime);
        }

        public override void DoAction()
        {
            // Runs the base action before destroying with the sword and playing the sound.
            base.DoAction();

            InventoryManager.Camera.DestroyEntityWithSword();
            ScreenManager.SoundManager.PlaySlashSound();
        }

        public override void DrawActionAnimation()
        {
            // Draws only the current frame of the animation texture, cropped by the animator's
            // source rectangle, into the same area as the idle sprite.
            InventoryManager.SpriteBatch.Draw(swordAnimationTexture, drawArea,
                                             _swordActionSheetAnimator.SourceRectangle, Color.White, 0.0f, Vector2.Zero,
                                             SpriteEffects.None, HUDManager.HUD_DEPTH_Bottom);
        }

        public override bool IsCrosshairRed()
        {
            Entity entity = null;
            CollisionTag type;
            // Only the returned bool is used; the entity and collision tag outputs are discarded.
            return InventoryManager.Camera.CanDestroyWithSword(out entity, out type);
        }
    }
}

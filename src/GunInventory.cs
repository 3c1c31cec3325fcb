/*
 * A weapon slot with a 5-second cooldown: DoAction fires a projectile from the camera when the
 * cooldown has run out and restarts the timer, Update advances the timer, and the crosshair stays
 * red while cooling down.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using ThesisProject;

namespace AllaVel
{
    public class GunInventory : Inventory
    {
        /// <summary>
        /// Milliseconds.
        /// </summary>
        const double coolDownTime = 5000;

        Texture2D _idleTexture;
        Rectangle drawArea;
        /// <summary>
        /// Starts just above coolDownTime, so the first shot is allowed at once.
        /// </summary>
        double ellapsedTime = 5001;

        public GunInventory(Texture2D iconTexture, Texture2D crosshairTexture, Texture2D idleTexture)
            : base(iconTexture, crosshairTexture, 0)
        {
            this._idleTexture = idleTexture;
            drawArea = new Rectangle((int)(InventoryManager.ScreenSize.X / 2), (int)(InventoryManager.ScreenSize.Y / 2), (int)(InventoryManager.ScreenSize.X), (int)(InventoryManager.ScreenSize.Y));
        }

        public override void DrawIdleAnimation()
        {
            base.DrawIdleAnimation();

            InventoryManager.SpriteBatch.Draw(_idleTexture, drawArea, null, Color.White, 0,
                                             Vector2.Zero, SpriteEffects.None, .01f);
        }

        public override void DoAction()
        {
            // Shooting is skipped while the crosshair is red, which here means the cooldown is
            // still running.
            if (!IsCrosshairRed())
            {
                float forwardAdjustment = 1;
                if(this.InventoryManager.Camera.GetPitchInDegrees() > 50)
                {
                    // When the pitch is above 50°, the projectile spawns 1.5 units ahead instead
                    // of 1.
                    forwardAdjustment = 1.5f;
                }
                ScreenManager.LevelManager.GenerateProjectile(this.InventoryManager.Camera.World.Forward,
                    this.InventoryManager.Camera.Position + (this.InventoryManager.Camera.World.Forward * forwardAdjustment), 17, true);
                ellapsedTime = 0;
            }
        }

        public override void Update(GameTime gameTime)
        {
            base.Update(gameTime);
            ellapsedTime += gameTime.ElapsedGameTime.TotalMilliseconds;
        }

        public override bool IsCrosshairRed()
        {
            // After a shot at time 0, this stays true until more than 5000 ms have passed.
            return ellapsedTime <= coolDownTime;
        }
    }
}

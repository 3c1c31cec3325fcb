/*
 * Inventory item whose action, run when its crosshair is tapped, passes straight to the camera's
 * HandleHold through the inventory manager.
 */
using Microsoft.Xna.Framework.Graphics;

namespace AllaVel.Hud
{
    public class HoldInventory : Inventory
    {
        public HoldInventory(Texture2D iconTexture, Texture2D crosshairTexture)
            : base (iconTexture, crosshairTexture, 0.0)
        {
        }

        public override void DoAction()
        {
            InventoryManager.Camera.HandleHold();
        }
    }
}

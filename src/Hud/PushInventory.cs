/*
 * Inventory item whose action, run when its crosshair is tapped, passes straight to the camera's
 * HandlePush through the inventory manager.
 */
using Microsoft.Xna.Framework.Graphics;

namespace AllaVel.Hud
{

    public class PushInventory : Inventory
    {
        public PushInventory(Texture2D iconTexture, Texture2D crosshairTexture)
            : base(iconTexture, crosshairTexture, 0.0)
        {
        }

        public override void DoAction()
        {
            InventoryManager.Camera.HandlePush();
        }
    }
}

using BEPUphysics;
using BEPUphysics.Collidables;
using BEPUphysics.Collidables.MobileCollidables;
using BEPUphysics.Entities.Prefabs;
using BEPUphysics.Materials;
using BEPUphysics.NarrowPhaseSystems.Pairs;
using AllaVel.Level.Geometry.Entity;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System.Collections.Generic;
using System.Xml.Linq;
using ThesisProject;

namespace AllaVel.Level.Geometry.Entity
{
    /// <summary>
    /// Touching the flag ends the level and shows the completion screen with the elapsed level
    /// time.
    /// </summary>
    public class FlagPickUpItem : PickUpItem
    {
        private ScreenManager screenManager;

        public FlagPickUpItem(Texture2D texture, Vector3 position, Space space, FirstPersonCamera camera, ScreenManager screenManager) : base(texture, position, space, camera, new Vector2(2f,1.5f))
        {

            this.screenManager = screenManager;
        }


        public FlagPickUpItem(Space space, FirstPersonCamera camera, Dictionary<string, Texture2D> textures, XElement entityState, ScreenManager screenManager) : base(space, camera, textures, entityState)
        {
            this.screenManager = screenManager;
        }

        protected override void Handle_Collision_Start(EntityCollidable sender, Collidable other, CollidablePairHandler pair)
        {
            // check if its the collisoin box for the camera, if it is make sure the flag gets picked up, then, if theres an avatar we need to remove it as well
            EntityCollidable entity = other as EntityCollidable;
            // Only the player camera's capsule counts as a touch; other entities pass through
            // without effect.
            if (entity != null && entity.Entity == Camera.CameraCapsule)
            {
                //Flag gets picked up
                
                ThesisProject.ScreenManager.LevelManager.Camera.HandlePickUp(0);
                // The level time is truncated to a whole number before it goes to the menu, so
                // 12.9 shows as 12.
                screenManager.AddScreen(new LevelCompleteMenu((int) (ThesisProject.ScreenManager.HUDManager.LevelTime)));
                // Disposed after the menu is added, so the flag can't be picked up a second time.
                Dispose();
            }

        }


    }
}

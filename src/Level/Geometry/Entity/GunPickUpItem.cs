/*
 * A 0.5 by 1.9 pick-up that gives the player the gun; bobbing, collision wiring and XML loading
 * come from PickUpItem, and this class only decides what contact does.
 */
using BEPUphysics;
using BEPUphysics.Collidables;
using BEPUphysics.Collidables.MobileCollidables;
using BEPUphysics.NarrowPhaseSystems.Pairs;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System.Collections.Generic;
using System.Xml.Linq;
using ThesisProject;

namespace AllaVel.Level.Geometry.Entity
{
    public class GunPickUpItem : PickUpItem
    {

        public GunPickUpItem(Texture2D texture, Vector3 position, Space space, FirstPersonCamera camera) : base(texture, position, space, camera, new Vector2(0.5f,1.9f))
        {
            
        }

        public GunPickUpItem(Space space, FirstPersonCamera camera, Dictionary<string, Texture2D> textures, XElement entityState) : base(space, camera, textures,entityState) { }

        /// <summary>
        /// Only the camera's capsule counts: the gun is added to the HUD inventory under the
        /// GunInventory type name, the camera's pick-up handler runs with 0, and the item disposes
        /// itself.
        /// </summary>
        protected override void Handle_Collision_Start(BEPUphysics.Collidables.MobileCollidables.EntityCollidable sender, Collidable other, BEPUphysics.NarrowPhaseSystems.Pairs.CollidablePairHandler pair)
        {
            // when the player collision box comes into contact we add to inventory
            EntityCollidable entity = other as EntityCollidable;
            if (entity != null && entity.Entity == Camera.CameraCapsule)
            {
                ScreenManager.LevelManager.GameplayScreen.HUDManager.AddInventory(typeof(GunInventory).Name, true);
                ThesisProject.ScreenManager.LevelManager.Camera.HandlePickUp(0);
                Dispose();
            }

        }
    }
}

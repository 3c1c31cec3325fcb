/*
 * Makes a pick-up item that restores health to the player or to an alien NPC on first contact and
 * then removes itself. Both constructors funnel into Initialize, which tags the collision box as
 * an NPC-attracting pick-up and registers the item in a static list. Dispose takes it back out, so
 * the list holds only items that have not been disposed.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using BEPUphysics;
using BEPUphysics.Entities.Prefabs;
using BEPUphysics.Entities;
using BEPUphysics.NarrowPhaseSystems.Pairs;
using BEPUphysics.Collidables.MobileCollidables;
using BEPUphysics.Collidables;
using System.Xml.Linq;

namespace AllaVel
{
    public class HealthPickUpItem : PickUpItem 
    {
        private static List<HealthPickUpItem> healthPickUpItems = new List<HealthPickUpItem>(); 

        public HealthPickUpItem(Texture2D texture, Vector3 position, Space space, FirstPersonCamera camera) : 
            base(texture, position, space, camera, Vector2.One)
        {
            Initialize(); 
        }

        public HealthPickUpItem(Space space, FirstPersonCamera camera, Dictionary<string, Texture2D> textures, XElement entityState)
            : base(space, camera, textures, entityState)
        {
            Initialize();
        }

        private void Initialize()
        { 
            myCollisionTag = new CollisionTag(false, 0, false, false); 
            myCollisionTag.AttractsNPC = true; 
            myCollisionTag.IsPickUpItem = true;
            CollisionBox.Length = .95f;
            CollisionBox.Width = .95f;
            CollisionBox.CollisionInformation.Tag = myCollisionTag; 

              healthPickUpItems.Add(this); 
        }


        /// <summary>
        /// Returns the shared list itself, not a copy, so it changes as items are created and
        /// disposed.
        /// </summary>
        public static List<HealthPickUpItem> GetHealthPickUpItems()
        {
            return healthPickUpItems; 
        }

        protected override void Handle_Collision_Start(EntityCollidable sender, Collidable other, CollidablePairHandler pair)
        {
            EntityCollidable otherEntity = other as EntityCollidable;
            if (otherEntity != null)
            {// Collided with player and is Not already at max Health 
               
                if (otherEntity.Entity == Camera.CameraCapsule)
                {
                    // The player takes the item only when health is not exactly 100; at 100 the
                    // item stays where it is.
                    if (Camera.Health != 100)
                    {
                        Camera.HandlePickUp(100);
                        Dispose();
                    }
                }
                else
                {
                    // Linear search for the alien whose box was hit; the first match not in
                    // CoopDefend consumes the item, and the return stops any further checks.
                    for (int i = 0; i < AlienNPC.Aliens.Count; i++)
                    {
                        if (AlienNPC.Aliens[i].GetCollisionBox() == otherEntity.Entity)
                        {
                            if (AlienNPC.Aliens[i].State != NPCState.CoopDefend)
                            {
                                AlienNPC.Aliens[i].HandleHealthPickUp();
                                Dispose();
                                return;
                            }
                        }
                    }
                }
               
            }
        }

        public override void Dispose()
        {
            // The guard keeps a second Dispose from touching the list again.
            if (!IsDisposed)
                healthPickUpItems.Remove(this); 

            base.Dispose();
        }
    }
}

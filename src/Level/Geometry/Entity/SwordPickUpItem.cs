/*
 * Defines a sword pickup that grants the sword inventory entry through the HUD, notifies the
 * camera and then disposes itself once the player's camera capsule starts touching it. Both
 * constructors only forward to PickUpItem: one for an item placed at a position, one for an item
 * rebuilt from saved entity state.
 */
#region Using Statements
using BEPUphysics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using ThesisProject;
using System.Xml.Linq;
using BEPUphysics.MathExtensions;
using System.Collections.Generic;
using BEPUphysics.Collidables.MobileCollidables;
using BEPUphysics.Collidables;
using BEPUphysics.NarrowPhaseSystems.Pairs;
#endregion

namespace AllaVel.Level.Geometry.Entity
{
    public class SwordPickUpItem : PickUpItem
    {
        #region Public members

        /// <summary>
        /// Forwards to the base with a fixed Vector2 of 0.5 by 1.9, shared by every sword built
        /// this way.
        /// </summary>
        public SwordPickUpItem(Texture2D texture, Vector3 position, Space space, FirstPersonCamera camera)
            : base(texture, position, space, camera, new Vector2(0.5f, 1.9f))
        {}

        /// <summary>
        /// Passes the texture dictionary and the saved XElement state to the base unchanged.
        /// </summary>
        public SwordPickUpItem(Space space, FirstPersonCamera camera, Dictionary<string, Texture2D> textures, XElement entityState)
            : base(space, camera, textures, entityState)
        {}

        #endregion Public members

        #region Protected members

        /// <summary>
        /// Runs when the physics engine reports a new contact for this item; the sender and pair
        /// arguments are not used.
        /// </summary>
        protected override void Handle_Collision_Start(BEPUphysics.Collidables.MobileCollidables.EntityCollidable sender, Collidable other, CollidablePairHandler pair)
        {          
            EntityCollidable entityCollidable = other as EntityCollidable;
            // Only reacts to the player's camera capsule, so other bodies that hit the sword do
            // not pick it up.
            if (entityCollidable != null && entityCollidable.Entity == Camera.CameraCapsule)
            {
                // The inventory key is the SwordInventory type's name, so anything reading it must
                // use that same string.
                ScreenManager.LevelManager.GameplayScreen.HUDManager.AddInventory(typeof(SwordInventory).Name, true);
                ScreenManager.LevelManager.Camera.HandlePickUp(0);

                // Disposal comes last, after both the inventory and the camera have been told of
                // the pickup.
                Dispose();
            }
        }

        #endregion Protected members
    }
}

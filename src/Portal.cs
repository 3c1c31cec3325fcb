/*
 * Pairs portals by ID through a static dictionary and teleports dynamic bodies that touch one
 * portal to the front of its partner. Initialize registers the portal and hooks the collision
 * handler. The handler moves the body and disables both portals, and each portal's Update clears
 * its own flag after the cooldown. A body tagged HurtsPlayer destroys the portal, which leaves the
 * dictionary, so its partner stops teleporting. Serialize and the XElement constructor round-trip
 * position, original position, size and both IDs.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using BEPUphysics;
using BEPUphysics.Collidables;
using BEPUphysics.Collidables.MobileCollidables;
using BEPUphysics.Collidables.Events;
using DPSF;
using System.Xml.Linq;
using BEPUphysics.Entities.Prefabs;
using BEPUphysics.Entities;
using BEPUphysics.NarrowPhaseSystems.Pairs;
using AllaVel.Level.Geometry.Entity.AllaVel;
using BEPUphysics.BroadPhaseEntries;

namespace AllaVel {
    public class Portal : Billboard {

        public int ID { get; private set; }
        public int MyPairsID { get; private set; }

        bool _IsDisabled;
        float ellapsedDisabledTime;
        /// <summary>
        /// Milliseconds both portals stay inactive after a teleport, which keeps the arriving body
        /// from being sent straight back through.
        /// </summary>
        const float COOL_DOWN_TIME = 500;
        /// <summary>
        /// Written by Serialize and restored by the XElement constructor.
        /// </summary>
        Vector3 originalPosition;

        public Portal(FirstPersonCamera camera, Texture2D animationTexture, Vector3 centeredPos, Vector2 size, Space space, int id, int otherID)
            : base(camera, animationTexture, centeredPos, size, space, 1, float.MaxValue, false, true) {
            Initialize(id, otherID, centeredPos);
        }

        void Initialize(int id, int pairID, Vector3 position) {

            this.ID = id;
            this.MyPairsID = pairID;
            // Registering overwrites any portal already stored under the same id, so ids must be
            // unique among live portals.
            portals[id] = this;
            this.originalPosition = position;

            CollisionTag tag = new CollisionTag(false, 0, false, false);
            tag.CanSelect = true;
            tag.pushVelocityChange = 60;
            tag.ActivatesLinearMovementCube = false;
            tag.IsPortal = true;

            this.CollisionBox.CollisionInformation.Tag = tag;
            CollisionBox.CollisionInformation.Events.InitialCollisionDetected += new InitialCollisionDetectedEventHandler<EntityCollidable>(Handle_Collision_Start);

            this.CollisionBox.Mass = 5000;
        }
        public override void Update(GameTime gameTime) {

            // Each portal counts down only its own cooldown, so a partner disabled by a teleport
            // clears its flag in its own Update.
            if (_IsDisabled) {


                ellapsedDisabledTime += (float)gameTime.ElapsedGameTime.TotalMilliseconds;
                if (ellapsedDisabledTime > COOL_DOWN_TIME) {

                    _IsDisabled = false;
                    this.ellapsedDisabledTime = 0;
                }


            }
            base.Update(gameTime);
        }
        void Handle_Collision_Start(EntityCollidable sender, Collidable other, CollidablePairHandler pair) {

            EntityCollidable entityCol = other as EntityCollidable;


            if (entityCol != null && !_IsDisabled) {
                CollisionTag tag = entityCol.Entity.CollisionInformation.Tag as CollisionTag;
                if (tag != null && tag.HurtsPlayer) {

                    Dispose();
                }

                if (tag != null && entityCol.Entity.IsDynamic && tag.CanTeleport && portals.ContainsKey(MyPairsID)) {

                    _IsDisabled = true;
                    portals[MyPairsID]._IsDisabled = true;

                    // The player lands one unit in front of the partner along its World.Forward,
                    // while other bodies are placed two units out.
                    Vector3 forward = portals[MyPairsID].CollisionBox.Position + portals[MyPairsID].World.Forward;
                    if (entityCol.Entity == ThesisProject.ScreenManager.LevelManager.Camera.CameraCapsule)
                        ThesisProject.ScreenManager.LevelManager.Camera.HandlePickUp(0);
                    else {
                        ThesisProject.ScreenManager.SoundManager.PlayPickUpSound();
                        forward = portals[MyPairsID].CollisionBox.Position + 2f * portals[MyPairsID].World.Forward;
                        
                    }

                    entityCol.Entity.Position = forward;


                    

                }

            }

        }

        /// <summary>
        /// Shared by every Portal and keyed by ID. Partners look each other up here, so a portal
        /// whose partner is not yet created or already disposed does not teleport.
        /// </summary>
        static Dictionary<int, Portal> portals = new Dictionary<int, Portal>();

        public override void Dispose() {
            // The guard makes the removal, the sound and the explosion happen once, even if
            // Dispose is called again.
            if (!IsDisposed) {
                portals.Remove(ID);
                this.CollisionBox.Space.Remove(this.CollisionBox);
                ThesisProject.ScreenManager.SoundManager.PlayRobotDeathSound();
                ThesisProject.ScreenManager.LevelManager.GenerateExplosion(CenteredPosition, Vector2.One * 1.5f, false);
            }
            IsDisposed = true;



        }

        public override void Serialize(XElement entities) {
            entities.Add(new XAttribute("texture", this.Texture.Name));
            ThesisProject.ScreenManager.Vector3ToXElement(entities, CenteredPosition, "position");
            ThesisProject.ScreenManager.Vector3ToXElement(entities, originalPosition, "originalPosition");

            ThesisProject.ScreenManager.Vector3ToXElement(entities, Size, "size");

            entities.Add(new XAttribute("id", ID));
            entities.Add(new XAttribute("pairId", MyPairsID));
        }

        public Portal(Space space, Dictionary<String, Texture2D> Textures, FirstPersonCamera camera, XElement entityState) {

            Vector3 position = ThesisProject.ScreenManager.XElementToVector3(entityState, "position");
            Vector3 originalPosition = ThesisProject.ScreenManager.XElementToVector3(entityState, "originalPosition");


            String textureName = entityState.Attribute("texture").Value;
            Vector3 size = ThesisProject.ScreenManager.XElementToVector3(entityState, "size");

            // int.Parse throws on a non-numeric id, and a missing attribute throws at .Value.
            int id = int.Parse(entityState.Attribute("id").Value);
            int pairId = int.Parse(entityState.Attribute("pairId").Value);


            Texture2D texture = Textures[textureName];

            Initialize(camera, texture, position, new Vector2(size.X, size.Y), space, 1, float.MaxValue, false, true);
            // Initialize sets originalPosition to the current position, so the saved value must be
            // assigned after it.
            Initialize(id, pairId, position);
            this.originalPosition = originalPosition;

        
        }
    }
}

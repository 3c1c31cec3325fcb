/*
 * Shows a short-lived animated billboard that plays one pass of its 45-frame texture and then
 * marks itself disposed. Both constructors run the Billboard setup and then take the collision
 * body out of its physics space, so the puff is only visual. Serialize and the XElement
 * constructor write and read the same texture, position and size values.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using BEPUphysics;
using BEPUphysics.Collidables.MobileCollidables;
using BEPUphysics.Collidables.Events;
using DPSF;
using System.Xml.Linq;
using BEPUphysics.Entities.Prefabs;
using BEPUphysics.Entities;
using BEPUphysics.BroadPhaseEntries;

namespace AllaVel.Level.Geometry.Entity.AllaVel {
    public class DustPuff : Billboard {

        public Sphere ExplosionSpere { get; private set; }

        /* Control Variables */
        private const int FRAMES_PER_TEXTURE = 45;
        private const int TIME_PER_FRAME = 30;
        private const bool isSperical = true;

        double ellapsedTime;

        public DustPuff(FirstPersonCamera camera, Texture2D animationTexture, Vector3 position, Vector2 size, Space space) : base(camera, animationTexture, position, size, space, FRAMES_PER_TEXTURE, TIME_PER_FRAME, isSperical, false) {
            Initialize();

        }

        void Initialize() {
            CollisionBox.Space.Remove(CollisionBox);



        }

        public override void Update(GameTime gameTime) {


            ellapsedTime += gameTime.ElapsedGameTime.TotalMilliseconds;

            // Lifetime is one full pass of the animation: 30 ms × 45 frames = 1350 ms. On the
            // frame that passes it, IsDisposed is set, yet base.Update still runs once more.
            if (ellapsedTime > TIME_PER_FRAME * FRAMES_PER_TEXTURE) {
                this.Dispose();
            }
            base.Update(gameTime);

        }

        public override void Serialize(XElement entities) {
            entities.Add(new XAttribute("texture", this.Texture.Name));
            ThesisProject.ScreenManager.Vector3ToXElement(entities, CenteredPosition, "position");
            ThesisProject.ScreenManager.Vector3ToXElement(entities, Size, "size");

        }

        /// <summary>
        /// Rebuilds a puff from saved state. Only X and Y of the saved size are used, and elapsed
        /// time is not saved, so a loaded puff starts its 1350 ms over.
        /// </summary>
        public DustPuff(Space space, LevelManager levelManager, XElement entityState) {

            Vector3 position = ThesisProject.ScreenManager.XElementToVector3(entityState, "position");

            String textureName = entityState.Attribute("texture").Value;
            Vector3 size = ThesisProject.ScreenManager.XElementToVector3(entityState, "size");

            Texture2D texture = levelManager.GetTexture(textureName);

            Initialize(levelManager.Camera, texture, position, new Vector2(size.X, size.Y), space, FRAMES_PER_TEXTURE, TIME_PER_FRAME, isSperical, false);

            Initialize();
        }

        public override void Dispose() {
            IsDisposed = true;
             
        }
       
    }
}

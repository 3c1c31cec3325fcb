/*
 * Shows a single-frame billboard tinted with an emissive color that lives for one second and then
 * marks itself disposed. Both constructors run the Billboard setup, then remove the collision body
 * from the given space and apply the color, so the dot never collides. Serialize and the XElement
 * constructor round-trip texture, position, size and color.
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
    public class TrackingDot : Billboard {

        public Sphere ExplosionSpere { get; private set; }

        /* Control Variables */
        private const int FRAMES_PER_TEXTURE = 1;
        /// <summary>
        /// The frame time is int.MaxValue ms, far beyond the 1000 ms ALIVE_TIME, which alone
        /// decides how long the dot lasts.
        /// </summary>
        private const int TIME_PER_FRAME = int.MaxValue;
        private const int ALIVE_TIME = 1000;
        private const bool isSperical = true;

        double ellapsedTime;

        public TrackingDot(FirstPersonCamera camera, Texture2D texture, Vector3 position, Vector2 size, Space space, Vector3 color) : base(camera, texture, position, size, space, FRAMES_PER_TEXTURE, TIME_PER_FRAME, isSperical, false) {
            Initialize(space, color);

        }

        void Initialize(Space space, Vector3 color) {
            space.Remove(CollisionBox);
            EmissiveColor = color;


 

        }

        public override void Update(GameTime gameTime) {
 



            ellapsedTime += gameTime.ElapsedGameTime.TotalMilliseconds;

            // After more than 1000 ms IsDisposed is set, yet base.Update still runs on that frame.
            if (ellapsedTime > ALIVE_TIME) {
                this.Dispose();
            }
            base.Update(gameTime);

        }
        public override void Serialize(XElement entities) {
            entities.Add(new XAttribute("texture", this.Texture.Name));
            ThesisProject.ScreenManager.Vector3ToXElement(entities, CenteredPosition, "position");
            ThesisProject.ScreenManager.Vector3ToXElement(entities, Size, "size");

            ThesisProject.ScreenManager.Vector3ToXElement(entities, EmissiveColor, "ecolor");

        }

        /// <summary>
        /// Rebuilds a dot from saved state. Only X and Y of the saved size are used, and because
        /// elapsed time is not saved, the dot gets a fresh 1000 ms.
        /// </summary>
        public TrackingDot(Space space, LevelManager levelManager, XElement entityState) {

            Vector3 position = ThesisProject.ScreenManager.XElementToVector3(entityState, "position");

            String textureName = entityState.Attribute("texture").Value;
            Vector3 size = ThesisProject.ScreenManager.XElementToVector3(entityState, "size");

            Vector3 ecolor = ThesisProject.ScreenManager.XElementToVector3(entityState, "ecolor");


            Texture2D texture = levelManager.GetTexture(textureName);

            Initialize(levelManager.Camera, texture, position, new Vector2(size.X, size.Y), space, FRAMES_PER_TEXTURE, TIME_PER_FRAME, isSperical, false);

            Initialize(space, ecolor);
        }

        public override void Dispose() {
            IsDisposed = true;

        }

     
        
    }
}

/*
 * Spawns physics cubes at a fixed point while the player has a clear line to it. About once a
 * second, Update casts a ray toward the camera capsule to decide whether the spawner is asleep.
 * Only while it is awake does it count toward the next spawn. Each new DynamicCube goes into the
 * LevelManager's DrawableEntities list. The spawner draws nothing and has no body of its own, and
 * its position, texture, mass and sleep flag round-trip through Serialize and the XElement
 * constructor.
 */
using System;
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

namespace AllaVel.Level.Geometry.Entity.AllaVel {
    public class DynamicCubeSpawnPoint : DrawableEntity {


        /// <summary>
        /// Starts true, so no cube can spawn before the first line-of-sight check, which runs only
        /// after more than 1000 ms.
        /// </summary>
        private bool IsSleeping = true;
        
        private const int SPAWN_TIME_INTERVAL = 2500;
        private const int SLEEP_TIME_INTERVAL = 1000;
        float ellapsedSpawnTime;
        float ellapsedSleepTimeCheck;
        private GraphicsDevice graphicsDevice;
        private Vector3 spawnPosition;
        private Space space;
        private int mass;
        
        public DynamicCubeSpawnPoint(GraphicsDevice graphicsDevice, Vector3 position, Texture2D texture, Space space, int mass) {
            Initialize(graphicsDevice, position, texture, space, mass);
        }

        void Initialize(GraphicsDevice graphicsDevice, Vector3 position, Texture2D texture, Space space, int mass) {
            this.graphicsDevice = graphicsDevice;
            this.spawnPosition = position;
            this.Texture = texture;
            this.space = space;
            this.mass = mass;
            

        }
        public override void Update(GameTime gameTime) {

            ellapsedSleepTimeCheck += (float)gameTime.ElapsedGameTime.TotalMilliseconds;
            // The counter is reset to zero rather than reduced. With 16.7 ms frames, the check
            // runs on every 60th frame (60 × 16.7 = 1002 > 1000).
            if (ellapsedSleepTimeCheck > SLEEP_TIME_INTERVAL) {
                Vector3 camPosition = ThesisProject.ScreenManager.LevelManager.Camera.CameraCapsule.Position;

                RayCastResult result;

                // The ray points from the spawner toward the camera capsule and stops at 30 units;
                // if nothing is hit, the player is out of range and the spawner sleeps.
                if (space.RayCast(new Microsoft.Xna.Framework.Ray(spawnPosition, Vector3.Normalize(camPosition - spawnPosition)), 30f, out result)) {
                    // Static geometry is not an EntityCollidable, so the cast yields null and the
                    // spawner sleeps. Any other entity standing in the way also keeps it asleep.
                    EntityCollidable hitEntity = result.HitObject as EntityCollidable;
                    // was our player hit first...
                    // ....then spawn me bro.
                    if (hitEntity != null && hitEntity.Entity == ThesisProject.ScreenManager.LevelManager.Camera.CameraCapsule)
                        IsSleeping = false;
                    else
                        IsSleeping = true;


                }
                else
                    IsSleeping = true;

                ellapsedSleepTimeCheck = 0;

            }

            if (!IsSleeping) {


                // The spawn timer grows only while awake and keeps its value through sleep, so
                // earlier awake time counts toward the 2500 ms.
                ellapsedSpawnTime += (float)gameTime.ElapsedGameTime.TotalMilliseconds;

                if (ellapsedSpawnTime > SPAWN_TIME_INTERVAL) {
                    ellapsedSpawnTime = 0;
                    // The cube starts at the spawner's position, moving down at one unit per
                    // second.
                    DynamicCube cube = new DynamicCube(graphicsDevice, spawnPosition, Texture, space, mass, true);
                    cube.CollisionBox.LinearVelocity = Vector3.Down;

                    ThesisProject.ScreenManager.LevelManager.DrawableEntities.Add(cube);

                }

            }
        }

        public override void Dispose() {

        }

        protected override void Draw(BasicEffect basicEffect, Matrix viewMatrix, Matrix projectionMatrix) {

        }

        public override void Serialize(XElement entities) {
            ThesisProject.ScreenManager.Vector3ToXElement(entities, spawnPosition, "position");

            entities.Add(new XAttribute("texture", this.Texture.Name));

            entities.Add(new XAttribute("mass", this.mass));
            entities.Add(new XAttribute("isSleeping", this.IsSleeping));
            


        }

        public DynamicCubeSpawnPoint(GraphicsDevice graphicsDevice, Space space, LevelManager levelManager, XElement entityState) {


            Vector3 position = ThesisProject.ScreenManager.XElementToVector3(entityState, "position");
            // A missing mass, texture or isSleeping attribute makes .Value throw a
            // NullReferenceException, and Convert throws on text that is not a number or a
            // boolean.
            int mass = Convert.ToInt32(entityState.Attribute("mass").Value);
             
            String textureName = entityState.Attribute("texture").Value;
            Texture2D texture = levelManager.GetTexture(textureName);

             bool isSleeping =Convert.ToBoolean( entityState.Attribute("isSleeping").Value);
            
            Initialize(graphicsDevice, position, texture, space, mass);

            // This is set after Initialize so the saved flag replaces the field's default of true.
            // The timers are not saved and restart at zero.
            this.IsSleeping = isSleeping;
            
            


        }
    }
}

/*
 * Moves a fireball billboard in a straight line and turns it into an explosion on its first
 * contact with any entity. Every projectile registers in the public static Projectiles list during
 * Initialize and leaves it in Dispose. Its CollisionTag hurts both player and NPCs for 25 damage,
 * and IsFromPlayer is handed to the explosion it spawns. Serialize writes the attributes that the
 * XElement constructor reads back.
 */
using System;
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
    public class Projectile : Billboard
    {
        public static readonly List<Projectile> Projectiles = new List<Projectile>(); 

        private double ellapsedTime;
        private CollisionTag CollisionTag;
        private bool IsFromPlayer; 

        public Vector3 direction { get; private set; }
        public Projectile(Vector3 direction, Texture2D texture, Vector3 startPos, Vector2 size, Space space, FirstPersonCamera camera)
            : base(camera, texture, startPos, size, space, 1, int.MaxValue, true, false)
        {
            Initialize(direction);
        }

        private void Initialize(Vector3 direction)
        {
            this.direction = direction;
            // The collision box is 0.5 wide, 0.05 high and 0.5 long.
            CollisionBox.Width = .5f;
            CollisionBox.Height = .05f;
            CollisionBox.Length = 0.5f;
            CollisionBox.CollisionInformation.Events.InitialCollisionDetected += Handle_Collision_Start;
            CollisionTag = new CollisionTag(true, 25, true, false);
            CollisionBox.CollisionInformation.Tag = CollisionTag;
            CollisionTag.IsProjectile = true; 


            Projectiles.Add(this); 
        }

        public void SetVelocityChangeMultipliyer(int delta)
        { 
            CollisionTag.velocityChangeMultipliyer = delta; 
        }

        public void SetIsFromPlayer(bool isFromPlayer)
        {
            IsFromPlayer = isFromPlayer; 
        }

        public override void Update(GameTime gameTime)
        {
              ellapsedTime += gameTime.ElapsedGameTime.TotalMilliseconds;
            // Projectiles that hit nothing are removed after 5000 ms of accumulated game time.
            if (ellapsedTime > 5000)
            {
                Dispose(); 
            }

            // Position advances by 0.0095 units per millisecond along direction; with a unit
            // direction and a 16 ms frame that is about 0.15 units, or 9.5 units per second.
            // Turret passes a normalized direction.
            CenteredPosition = CenteredPosition + direction * (float)(gameTime.ElapsedGameTime.TotalMilliseconds) * 0.0095f;
            
            base.Update(gameTime);
        }


        public override void Serialize(XElement entities)
        {
            entities.Add(new XAttribute("texture", Texture.Name)); 
            entities.Add(new XAttribute("isFromPlayer", IsFromPlayer)); 
            ThesisProject.ScreenManager.Vector3ToXElement(entities, CenteredPosition, "position"); 
            ThesisProject.ScreenManager.Vector3ToXElement(entities, direction, "direction"); 
            ThesisProject.ScreenManager.Vector3ToXElement(entities, Size, "size");
        }


        public Projectile(Space space, FirstPersonCamera camera, LevelManager levelManager, XElement entityState)
        {

            Vector3 position = ThesisProject.ScreenManager.XElementToVector3(entityState, "position");
            string textureName = entityState.Attribute("texture").Value;
            Vector3 size = ThesisProject.ScreenManager.XElementToVector3(entityState, "size");
            Vector3 direction = ThesisProject.ScreenManager.XElementToVector3(entityState, "direction"); 
            bool isFromPlayer = bool.Parse(entityState.Attribute("isFromPlayer").Value);

            Texture2D texture = levelManager.GetTexture(textureName); 

            // Frame count 1 and an int.MaxValue frame time are the same values the other
            // constructor passes to the base.
            Initialize(camera, texture, position, new Vector2(size.X, size.Y), space, 1, int.MaxValue , true, false); 
            Initialize(direction); 
            SetIsFromPlayer(isFromPlayer); 
        }

        private void Handle_Collision_Start(EntityCollidable sender, Collidable other, CollidablePairHandler pair)
        { // Things it collides with Explode On Contact 
            EntityCollidable otherEntity = other as EntityCollidable;

            if (otherEntity != null)

            { //Explode The fireball 
                // Any entity, even one with no CollisionTag, triggers the explosion, which is 1 by
                // 1 and placed at the projectile's current center.
                ThesisProject.ScreenManager.LevelManager.GenerateExplosion(CenteredPosition, new Vector2(1, 1), IsFromPlayer);
                Dispose();

            }
        }

        public override void Dispose()
        {
            // The guard keeps a repeated Dispose, such as a collision in the same frame as the
            // 5000 ms timeout, from removing the box or list entry twice.
            if (!IsDisposed)
            {
                CollisionBox.Space.Remove(CollisionBox);
                Projectiles.Remove(this); 
            }
            IsDisposed = true;
        }
    }
}

/*
 * Shows a short animated explosion billboard and pushes nearby physics objects away from its
 * center. Initialize tags the billboard's own box, makes it kinematic, and adds a separate sphere
 * of radius Size.X to the same physics space; only the sphere's first-contact event drives the
 * push. Update counts elapsed time and disposes the explosion once one pass through the sprite
 * sheet has played, and Dispose removes the sphere from the space. Serialize and the XElement
 * constructor write and read the same attribute names, so they must stay in step.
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
using Microsoft.Xna.Framework.Content;

namespace AllaVel.Level.Geometry.Entity.AllaVel
{
    public class Explosion : Billboard
    {
        private const int FRAMES_PER_TEXTURE = 16;
        private const int TIME_PER_FRAME = 30;
        private const bool isSperical = true;
        private double ellapsedTime; 

        private bool AffectsPlayer = false; 

        public Sphere ExplosionSpere { get;  private set; }

        public Explosion(FirstPersonCamera camera, Texture2D animationTexture, Vector3 position, Vector2 size, Space space) :
            base(camera, animationTexture, position, size, space, FRAMES_PER_TEXTURE, TIME_PER_FRAME, isSperical, false)
        {
            Initialize(); 


        }

        private void Initialize()
        { 
            CollisionTag tag = new CollisionTag(false, 0, false, false);
            tag.IsExplosion = true; 
            CollisionBox.CollisionInformation.Tag = tag;
            CollisionBox.BecomeKinematic(); 
            CollisionBox.Width = .7f;

            // The sphere, not the billboard box, is the blast volume; for a 1 by 1 explosion its
            // radius is 1.
            ExplosionSpere = new Sphere(CenteredPosition, Size.X);    
            ExplosionSpere.CollisionInformation.Events.InitialCollisionDetected += Handle_Collision_Start;
            
            CollisionTag tag2 = new CollisionTag(false, 0, false, false);
            tag2.IsExplosion = true; 
            ExplosionSpere.CollisionInformation.Tag = tag2;

            CollisionBox.Space.Add(ExplosionSpere);
            ThesisProject.ScreenManager.SoundManager.PlayExplosionBoomSound(); 

        }


        public override void Update(GameTime gameTime)
        {
            ellapsedTime += gameTime.ElapsedGameTime.TotalMilliseconds;

            // 30 ms times 16 frames gives a lifetime of 480 ms, so the explosion is gone just
            // after one loop of the sheet.
            if (ellapsedTime > TIME_PER_FRAME * FRAMES_PER_TEXTURE)
            {
               Dispose(); 
            }

            base.Update(gameTime);
        }

        public void SetAffectsPlayer(bool affectsPlayer)
        { 
            AffectsPlayer = affectsPlayer; 
        }

        public override void Serialize(XElement entities)
        {
            entities.Add(new XAttribute("texture", Texture.Name)); 
            entities.Add(new XAttribute("affectsPlayer", AffectsPlayer));
            ThesisProject.ScreenManager.Vector3ToXElement(entities, CenteredPosition, "position"); 
            ThesisProject.ScreenManager.Vector3ToXElement(entities, Size, "size");
        }


        /// <summary>
        /// Rebuilds a saved explosion: only the X and Y of the stored size reach the billboard, the
        /// base setup runs before this class's Initialize as in the other constructor, and the boom
        /// sound plays again on load.
        /// </summary>
        public Explosion(Space space, LevelManager levelManager,  XElement entityState)
        { 
            Vector3 position = ThesisProject.ScreenManager.XElementToVector3(entityState, "position");
            string textureName = entityState.Attribute("texture").Value;
            Vector3 size = ThesisProject.ScreenManager.XElementToVector3(entityState, "size");
            bool affectsPlayer = bool.Parse(entityState.Attribute("affectsPlayer").Value);
           
            Texture2D texture = levelManager.GetTexture(textureName);

            Initialize(levelManager.Camera, texture, position, new Vector2(size.X, size.Y), space,
              FRAMES_PER_TEXTURE, TIME_PER_FRAME, isSperical, false); 
            Initialize();
            SetAffectsPlayer(affectsPlayer); 
        }

        private void Handle_Collision_Start(EntityCollidable sender, Collidable other, CollidablePairHandler pair)
        {
            EntityCollidable otherEntity = other as EntityCollidable;
            if( otherEntity != null)
            { 
                // Skips the explosion's own box and the player capsule; the player is handled by
                // the else branch below.
                if (otherEntity.Entity != CollisionBox && otherEntity.Entity != Camera.CameraCapsule)
                {
                    if (otherEntity.Entity.IsDynamic)
                    {
                        CollisionTag otherTag = otherEntity.Entity.CollisionInformation.Tag as CollisionTag;
                        if (otherTag != null )
                        {
                            // Portals and NPCs are never pushed; dynamic entities with no
                            // CollisionTag still are.
                            if (otherTag.IsPortal || otherTag.IsNPC)
                                return; 
                        }


                        Vector3 pushDir = otherEntity.Entity.Position - this.CenteredPosition;
                        // An entity exactly at the center gives a zero vector, which is left
                        // unnormalized so the push adds nothing.
                        if (pushDir != Vector3.Zero)
                            pushDir.Normalize();

                        otherEntity.Entity.LinearVelocity += (pushDir * 5); 
                    }
                }
                    else if (otherEntity.Entity == Camera.CameraCapsule && AffectsPlayer)
                    {
                        // Knocks the player back along the camera's backward axis at 20 units, but
                        // only when SetAffectsPlayer(true) was called or the saved attribute was
                        // true.
                        otherEntity.Entity.LinearVelocity += (Camera.World.Backward * 20f);
                    }
                
                
            }

        }

        public override void Dispose()
        {
            if (!IsDisposed)
            {
                CollisionBox.Space.Remove(ExplosionSpere);
            }
            base.Dispose();
        }
    }
}

/*
 * Runs a stationary enemy that fires projectiles at the player on a cooldown and blows up when
 * struck. Update accumulates time and, once past the 6000 ms cooldown, checks line of sight to the
 * player's capsule within 34 units before spawning a projectile through the LevelManager. The
 * collision handler disposes the turret when it is touched by any entity whose tag hurts the
 * player or NPCs. Dispose removes its box, plays a death sound and spawns an explosion, all only
 * once.
 */
using System;
using System.Collections.Generic;
using BEPUphysics;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;
using BEPUphysics.Collidables.MobileCollidables;
using BEPUphysics.Collidables;
using BEPUphysics.NarrowPhaseSystems.Pairs;
using System.Xml.Linq;

namespace AllaVel
{
    public class Turret : Billboard
    {
        private static readonly int SHOOT_DISTANCE = 34;
        private const double coolDowntime = 6000;
        private static Random random = new Random();
        private double ellapsedShootTime;
        public Turret(FirstPersonCamera camera, Texture2D animationTexture, Vector3 centeredPos, Vector2 size, Space space)
            : base(camera, animationTexture, centeredPos, size, space, 1, float.MaxValue, false, true)
        {
            Initialize();
        }

        private void Initialize()
        {
            CollisionTag tag = new CollisionTag(false, 10, false, false);
            tag.IsTurret = true;
            CollisionBox.CollisionInformation.Tag = tag;
            // Turrets never trigger linear movement cubes, unlike the default tag.
            tag.ActivatesLinearMovementCube = false; 

            CollisionBox.CollisionInformation.Events.InitialCollisionDetected += Handle_Collision_Start;


        }

        public override void Update(GameTime gameTime)
        {
            if (!IsDisposed)
            {
                ellapsedShootTime += gameTime.ElapsedGameTime.TotalMilliseconds;

                if (ellapsedShootTime > coolDowntime)
                {
                    // The sight check starts one unit above the turret's center, while the shot
                    // itself is aimed from the center.
                    Vector3 shootStartPos = CenteredPosition + Vector3.Up;
                    Vector3 position = Camera.CameraCapsule.Position - shootStartPos;
                    position.Normalize();
                    if (ThesisProject.ScreenManager.CanEntitySeeEntity(CollisionBox, Camera.CameraCapsule, position, SHOOT_DISTANCE, 1f))
                    { // And Hasn't Fired in A While
                        Vector3 direction = Camera.CameraCapsule.Position - CenteredPosition;
                        direction.Normalize();
                        // The projectile starts one unit along the aim direction from the center
                        // rather than at the center itself.
                        ThesisProject.ScreenManager.LevelManager.GenerateProjectile(direction, CenteredPosition + direction, 17, false);
                        // Instead of zero, the timer restarts at a random 0 to 999 ms, so the next
                        // shot comes after roughly 5 to 6 seconds. If the player is out of sight,
                        // the timer keeps growing and the turret fires as soon as it sees them.
                        ellapsedShootTime = random.Next(0, 1000);
                    }
                }
            }
            base.Update(gameTime);
        }

        private void Handle_Collision_Start(EntityCollidable sender, Collidable other, CollidablePairHandler pair)
        {
            EntityCollidable otherEntity = other as EntityCollidable;

            if (otherEntity != null)
            {// Collidable Entity 
                CollisionTag otherTag = otherEntity.Entity.CollisionInformation.Tag as CollisionTag;
                if (otherTag != null)
                {//It has collisionTag 
                    // Projectiles have both flags set, so any projectile hit destroys the turret.
                    if (otherTag.HurtsNPC || otherTag.HurtsPlayer)
                    {
                        Dispose();
                    }
                }
            }
        }

        public override void Dispose()
        {
            if (!IsDisposed)
            {
                CollisionBox.Space.Remove(CollisionBox);
                ThesisProject.ScreenManager.SoundManager.PlayRobotDeathSound();
                ThesisProject.ScreenManager.LevelManager.GenerateExplosion(CenteredPosition, Vector2.One * 1.5f, false);
            }
            IsDisposed = true;
        }

        public override void Serialize(XElement entities)
        {
            entities.Add(new XAttribute("texture", Texture.Name));
            ThesisProject.ScreenManager.Vector3ToXElement(entities, CenteredPosition, "position");
            ThesisProject.ScreenManager.Vector3ToXElement(entities, Size, "size");
        }

        public Turret(Space space, Dictionary<string, Texture2D> Textures, FirstPersonCamera camera, XElement entityState)
        { 
            Vector3 position = ThesisProject.ScreenManager.XElementToVector3(entityState, "position");
            string textureName = entityState.Attribute("texture").Value;
            Vector3 size = ThesisProject.ScreenManager.XElementToVector3(entityState, "size");

            Texture2D texture = Textures[textureName];

            Initialize(camera, texture, position, new Vector2(size.X, size.Y), space,
                1, float.MaxValue , false, true); 
            Initialize();
        }
    }
}

/*
 * Moves a kinematic cube back and forth along the line between two points at a fixed speed,
 * switching between moving and halted when certain entities bump it or when its collision tag asks
 * for it. Both constructors run the base cube setup first and then the shared Initialize, which
 * marks the tag, hooks a collision handler, makes the box kinematic and registers the cube in a
 * static list. Update counts moving time, reverses the velocity at either endpoint and applies
 * requested toggles. Serialize and the XElement constructor save and restore the endpoints,
 * direction, state and timer.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using BEPUphysics;
using BEPUphysics.Collidables;
using BEPUphysics.Entities.Prefabs;
using System.Xml.Linq;
using BEPUphysics.Collidables.MobileCollidables;
using BEPUphysics.BroadPhaseEntries;
using BEPUphysics.Entities;

namespace AllaVel.AllaVel
{
    public class LinearMovementCube : DynamicCube
    {
        /// <summary>
        /// Milliseconds spent moving since creation or the last reversal; it does not grow while
        /// the cube is halted, and it is saved and restored so a loaded cube keeps its place in the
        /// grace period.
        /// </summary>
        private float ellapsedTime;
        public bool IsMoving
        {
            get;
            private set;
        }
        public Vector3 MovementDirection
        {
            get;
            private set;
        }
        public Vector3 StartPosition
        {
            get;
            private set;
        }
        public Vector3 EndPosition
        {
            get;
            private set;
        }
        /// <summary>
        /// Registry of live cubes of this type: Initialize adds each instance once and Dispose
        /// removes it.
        /// </summary>
        public static List<LinearMovementCube> LinearMovementCubes = new List<LinearMovementCube>();
        public LinearMovementCube(GraphicsDevice graphicsDevice, Vector3 startPosition, Vector3 endPosition, bool isActivated, Texture2D texture, Space space)
            : base(graphicsDevice, startPosition, texture, space, 10, false)
        {
            // Speed does not depend on distance: start (0,0,0) and end (4,0,0) give (1,0,0) * 0.15
            // = (0.15,0,0). If start equals end, the zero vector is not normalized, which avoids a
            // division by zero, and the cube never moves.
            MovementDirection = (endPosition - startPosition);
            if (MovementDirection != Vector3.Zero)
                MovementDirection = Vector3.Normalize(MovementDirection);
            MovementDirection *= .15f;

            Initialize(startPosition, endPosition, isActivated, MovementDirection);
        }

        /// <summary>
        /// Runs after the base constructor has created CollisionBox and collisionTag, which it
        /// needs; once kinematic, the box moves only by the velocity set here, not by gravity or
        /// impacts.
        /// </summary>
        private void Initialize(Vector3 startPosition, Vector3 endPosition, bool isActivated, Vector3 movementDirection)
        {
            MovementDirection = movementDirection;
            IsMoving = isActivated;
            StartPosition = startPosition;
            EndPosition = endPosition;

            collisionTag.CanSelect = false;
            collisionTag.SticksToPlayer = true;
            collisionTag.CanTeleport = false;
            collisionTag.IsLinearMovementCube = true;
            // This handler fires alongside the base class handler on the same event.
            CollisionBox.CollisionInformation.Events.InitialCollisionDetected += Handle_Collision_Start;

            CollisionBox.BecomeKinematic();
            if (IsMoving)
            {
                CollisionBox.LinearVelocity = MovementDirection;
            }

            LinearMovementCubes.Add(this);
        }

        public override void Update(GameTime gameTime)
        {
            if (IsMoving)
            {
                ellapsedTime += (float)gameTime.ElapsedGameTime.TotalMilliseconds;
            }
            //let the cube go for a while before checking if it collides with end points    
            if (ellapsedTime > 3000 && IsMoving)
            {
                // Resetting the timer after a reversal blocks another reversal for the next 3000
                // ms of movement, so the cube gets clear of the endpoint instead of flipping
                // direction on every frame.
                if (IsCollidingWithCollisionBox(StartPosition) || IsCollidingWithCollisionBox(EndPosition))
                {
                    MovementDirection = -MovementDirection;

                    CollisionBox.LinearVelocity = MovementDirection;
                    ellapsedTime = 0;
                }
            }

            // The flag is cleared before toggling, so one request toggles exactly once.
            if (collisionTag.LMCShouldChangeState)
            {
                collisionTag.LMCShouldChangeState = false;
                ToggleActivation();
            }
        }

        protected override void Draw(BasicEffect basicEffect, Matrix viewMatrix, Matrix projectionMatrix)
        {
            basicEffect.LightingEnabled = true;
            //make the cube emissive (glow) if it is activated (moving)
            basicEffect.EmissiveColor = IsMoving ? Color.Gold.ToVector3() : Color.DarkSeaGreen.ToVector3();
            base.Draw(basicEffect, viewMatrix, projectionMatrix);
            // The effect is shared with other entities, so the tint is cleared once this cube has
            // drawn.
            basicEffect.EmissiveColor = Vector3.Zero;
        }

        /// <summary>
        /// Entities toggle the cube unless they are the camera capsule or carry a CollisionTag
        /// without ActivatesLinearMovementCube; an entity with no CollisionTag toggles it, and
        /// collidables that are not entities are ignored.
        /// </summary>
        void Handle_Collision_Start(EntityCollidable sender, Collidable other, BEPUphysics.NarrowPhaseSystems.Pairs.CollidablePairHandler pair)
        {
            var collidable = other as EntityCollidable;
            if (collidable != null && collidable.Entity != ThesisProject.ScreenManager.LevelManager.Camera.CameraCapsule)
            {
                var collisionTag = collidable.Entity.CollisionInformation.Tag as CollisionTag;
                if (collisionTag != null && !collisionTag.ActivatesLinearMovementCube)
                    return;
                ToggleActivation();
            }
        }

        /// <summary>
        /// Stopping zeroes the velocity; restarting reuses MovementDirection, so the cube resumes
        /// in the direction it was last heading.
        /// </summary>
        private void ToggleActivation()
        {
            IsMoving = !IsMoving;
            if (!IsMoving)
            {
                CollisionBox.LinearVelocity = Vector3.Zero;
                return;
            }
            CollisionBox.LinearVelocity = MovementDirection;
        }

        /// <summary>
        /// Also drops the cube from LinearMovementCubes; as in the base class, the guard keeps
        /// repeat calls from removing the box again or spawning another explosion.
        /// </summary>
        public override void Dispose()
        {
            if (!IsDisposed)
            {
                LinearMovementCubes.Remove(this);
                space.Remove(CollisionBox);

                //create explosion on box disposal
                ThesisProject.ScreenManager.LevelManager.GenerateExplosion(CollisionBox.Position, Vector2.One * 1.5f, false);
            }
            IsDisposed = true;
        }

        public override void Serialize(XElement entities)
        {
            //store the original properties of our object to be loaded later
            base.Serialize(entities);
            ThesisProject.ScreenManager.Vector3ToXElement(entities, StartPosition, "startPosition");
            ThesisProject.ScreenManager.Vector3ToXElement(entities, EndPosition, "endPosition");   
            // direction holds the already scaled and possibly reversed velocity, so loading
            // restores it without normalizing again.
            ThesisProject.ScreenManager.Vector3ToXElement(entities, MovementDirection, "direction");
            entities.Add(new XAttribute("isMoving", IsMoving));
            // XAttribute formats the float with the invariant culture, which matches the
            // InvariantCulture parse in the loading constructor.
            entities.Add(new XAttribute("ellapsedTime", ellapsedTime));
        }

        /// <summary>
        /// The base constructor restores the box from the saved world matrix, then the saved
        /// position is reapplied before Initialize turns the box kinematic and sets its velocity.
        /// </summary>
        public LinearMovementCube(GraphicsDevice graphicsDevice, Space space, Dictionary<string, Texture2D> textures, XElement entityState)
            :base(graphicsDevice, space, textures, entityState, false)
        {
            Vector3 startPosition = ThesisProject.ScreenManager.XElementToVector3(entityState, "startPosition");
            Vector3 endPosition = ThesisProject.ScreenManager.XElementToVector3(entityState, "endPosition");
            bool isMoving = Convert.ToBoolean(entityState.Attribute("isMoving").Value);
            MovementDirection = ThesisProject.ScreenManager.XElementToVector3(entityState, "direction");

            //set our positions to the ones stored when we serialized our object
            CollisionBox.Position = ThesisProject.ScreenManager.XElementToVector3(entityState, "position");

            Initialize(startPosition, endPosition, isMoving, MovementDirection);

            // ellapsedTime is set after Initialize, which never touches it; a missing isMoving or
            // ellapsedTime attribute makes .Value throw on null.
            ellapsedTime = float.Parse(entityState.Attribute("ellapsedTime").Value, CultureInfo.InvariantCulture);
        }
    }
}

/*
 * Drives a first-person player from a physics capsule: the capsule carries position and velocity,
 * and the view matrix follows it. Input methods change yaw and pitch or add velocity to the
 * capsule. Update then copies the capsule position into the view, ray-casts forward to find a
 * selectable entity, steers any held entity with a servo motor and keeps health in range.
 * Collision events pick sticky or non-sticky contact materials and apply damage. Pushing, holding,
 * dropping and sword actions all act on the entity found by that forward ray cast and share one
 * hold motor. Serialize and Deserialize save and restore orientation, capsule transform, velocity
 * and health as XML.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Xml.Linq;
using BEPUphysics;
using BEPUphysics.Collidables;
using BEPUphysics.Collidables.MobileCollidables;
using BEPUphysics.Constraints.SingleEntity;
using BEPUphysics.Entities;
using BEPUphysics.Entities.Prefabs;
using BEPUphysics.Materials;
using BEPUphysics.MathExtensions;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input.Touch;
using ThesisProject;

namespace AllaVel
{
    public partial class FirstPersonCamera
    {
        /// <summary>
        /// Update drops a held entity once the servo goal, 2.5 units ahead of the camera, is more
        /// than 4 units from the entity's real position.
        /// </summary>
        private const float DROP_DISTANCE = 4;
        /// <summary>
        /// One motor is added to the space in the constructor and reused for every hold; its
        /// IsActive flag tells DropSelectedEntity and IsHoldingEntity whether something is held.
        /// </summary>
        private SingleEntityLinearMotor holdLinearMotor;
        private float pitch;
        private float yaw;

        /// <summary>
        /// Head-bob phase: it grows while walking on ground and is fed through a sine into the
        /// view's up vector; it goes back to 0 when standing or airborne.
        /// </summary>
        private double upVectorOffset = 0;

        

        //Can be used to set the camera facing direction.
        public Vector3 LookAtOffset = Vector3.Zero;

        /// <summary>
        /// Capsule velocity saved at the end of the last Update; the collision handler reads its Y
        /// to decide fall damage from the speed before the contact began.
        /// </summary>
        private Vector3 linearVelocityOld = Vector3.Zero;

        /// <summary>
        /// Entity found by the last forward ray cast whose tag allows selection, or null;
        /// SetEntityToHold can also set it directly.
        /// </summary>
        private Entity PossibleEntityToSelect;

        /// <summary>
        /// Velocity added per unit of timeChange in each Move call; it builds on the existing
        /// velocity and is worn away by the capsule's damping.
        /// </summary>
        public float MovementSpeed = 0.039f;
        /// <summary>
        /// A contact that begins while the previous frame's Y velocity is below -8 counts as a hard
        /// landing and costs 15 health.
        /// </summary>
        public float FallSpeed = -8;

        /// <summary>
        /// Used for entities whose tag is not SticksToPlayer: zero static friction lets the capsule
        /// slide off them.
        /// </summary>
        public static readonly InteractionProperties InteractionPropNonSticky;
        /// <summary>
        /// High static and kinetic friction for SticksToPlayer entities, so the capsule moves along
        /// with them.
        /// </summary>
        public static readonly InteractionProperties InteractionProperties;

        static FirstPersonCamera()
        {
            //Do not stick to entities if not needed:
            InteractionPropNonSticky = new InteractionProperties();
            InteractionPropNonSticky.KineticFriction = .5f;
            InteractionPropNonSticky.Bounciness = 0;
            InteractionPropNonSticky.StaticFriction = 0;


            //We want the camera to stick to that capsule!
            InteractionProperties = new InteractionProperties();
            InteractionProperties.KineticFriction = 10;
            InteractionProperties.Bounciness = 0;
            InteractionProperties.StaticFriction = 10;
        }

        /// <summary>
        /// Adds both the hold motor and the capsule to the given space; GetEntityInFrontOfPlayer
        /// later ray-casts through the capsule's Space. The BasicEffect must already have a
        /// graphics device, because its viewport sets the aspect ratio.
        /// </summary>
        public FirstPersonCamera(BasicEffect basicEffect, Vector3 initialPosition, Space space)
        {
            this.BasicEffect = basicEffect;

            this.Position = initialPosition;

            this.SelectionPosible = false;

            this.Health = 100;

            this.holdLinearMotor = new SingleEntityLinearMotor();
            space.Add(holdLinearMotor);

            this.World = Matrix.Identity;
            // 45-degree field of view, near plane 0.1 and far plane 10000.
            Projection = Matrix.CreatePerspectiveFieldOfView(MathHelper.PiOver4, BasicEffect.GraphicsDevice.Viewport.AspectRatio, .1f, 10000f);
            View = Matrix.CreateLookAt(Position, Position + World.Forward, Vector3.Up);

            // Capsule of length 2, radius .24 and mass 100, placed at the start position.
            this.CameraCapsule = new Capsule(Position, 2, .24f, 100);
            CameraCapsule.LocalInertiaTensorInverse = new BEPUphysics.MathExtensions.Matrix3X3() { }; //SETS THE INERTIA TO ZERO - NO ROTATING.
            CameraCapsule.LinearVelocity = new Vector3(0, 0, 0);
            CameraCapsule.CollisionInformation.Events.InitialCollisionDetected += Handle_Collision_Start;
            // Strong damping makes the velocity added by Move fade soon after input stops.
            CameraCapsule.LinearDamping = .994f;
            // GetEntityInFrontOfPlayer skips the capsule by identity, so this tag never makes the
            // player select itself.
            CameraCapsule.CollisionInformation.Tag = new CollisionTag(false, 0);
            space.Add(CameraCapsule);
        }

        /// <summary>
        /// Worked out again in every Update; it is true only when the closest tagged entity in
        /// front has CanSelect set.
        /// </summary>
        public bool SelectionPosible { get; private set; }
        public Vector3 Position { get; private set; }
        public Matrix View { get; private set; }
        public Matrix Projection { get; private set; }
        public Matrix World { get; private set; }
        public BasicEffect BasicEffect { get; private set; }
        public Capsule CameraCapsule { get; private set; }

        /// <summary>
        /// Starts at 100 and HandlePickUp caps it at 100; Update forces it to 0 on death.
        /// </summary>
        public int Health { get; private set; }

        /// <summary>
        /// Set from outside this class; it gates Move in HandleMovementKnobInput and the head bob.
        /// </summary>
        public bool IsMoving = false;

        /// <summary>
        /// This class only raises these flags, on damage and on pick-up.
        /// </summary>
        public bool SustainedInjury = false;
        public bool SustainedPickUp = false;
        /// <summary>
        /// Milliseconds since the injured sound last played; HandleDamageTaken uses it to play the
        /// sound at most once every 500 ms.
        /// </summary>
        float ellapsedHurtTime;

        public bool IsHoldingBox { get; private set; }

        /// <summary>
        /// Wrapped into [-π, π]: for example 3.2 becomes 3.2 − 2π ≈ -3.083, so yaw never grows
        /// without bound.
        /// </summary>
        float Yaw
        {
            get { return yaw; }
            set
            {
                yaw = MathHelper.WrapAngle(value);
            }

        }

        /// <summary>
        /// Clamped to ±80° (about ±1.396 rad), so the view never reaches straight up or down.
        /// </summary>
        float Pitch
        {
            get { return pitch; }
            set
            {
                pitch = MathHelper.Clamp(value, -MathHelper.ToRadians(80),
                MathHelper.ToRadians(80));
            }

        }

        /// <summary>
        /// GunInventory uses this to move the projectile spawn point further forward when the pitch
        /// is above 50 degrees.
        /// </summary>
        public float GetPitchInDegrees()
        {
            return MathHelper.ToDegrees(this.Pitch);
        }

        // here we create our move function.
        private void Move(float rotation, float timeChange)
        {
            // Rotation is an angle about Y relative to the facing direction, and the result is
            // added to the velocity, not assigned.
            Vector3 forward = this.World.Forward;
            forward.Y = 0; // This means the character will not fly off when walking.
            // Renormalising after zeroing Y keeps walking speed the same at any pitch: at 80° the
            // flat part has length cos 80° ≈ 0.17 before scaling. The pitch clamp guarantees that
            // part is never zero.
            forward.Normalize();

            Vector3 rotatedForward = Vector3.Transform(forward, Matrix.CreateRotationY(rotation));
            CameraCapsule.LinearVelocity += rotatedForward * MovementSpeed * timeChange;
        }

        public void Jump()
        {
            // Adds 16.8 upward only while IsOnGround reports contact, so a jump in mid-air does
            // nothing.
            if (IsOnGround())
            {
                CameraCapsule.LinearVelocity += Vector3.Up * 16.80f;
                ScreenManager.SoundManager.PlayJumpSound();
            }
        }

        public void Update(GameTime gameTime)
        {

            // Syncs the camera to the capsule first, so the ray cast, hold goal and frustum below
            // use this frame's position.
            SetCameraPosition(CameraCapsule.Position);

            //Can an entity be selected?
            SelectionPosible = false;
            Entity entInFront = null;
            CollisionTag tag = null;
            // Returns the closest tagged entity within 3.5 units; only CanSelect makes it the
            // selection candidate.
            GetEntityInFrontOfPlayer(out entInFront, out tag);
            if (entInFront != null)
            {
                if (tag != null)
                {
                    if (tag.CanSelect)
                    {
                        SelectionPosible = true;
                        this.PossibleEntityToSelect = entInFront;
                    }
                }
            }

            ellapsedHurtTime += (float)gameTime.ElapsedGameTime.TotalMilliseconds;

            if (!SelectionPosible)
            {
                this.PossibleEntityToSelect = null;
            }

            // Falling below Y = -5 counts as death; this also sets any negative health to exactly
            // 0.
            if (this.Position.Y < -5 || this.Health <= 0)
            {
                Health = 0;
            }

            if (IsHoldingBox)
            {
                // The goal moves with the view each frame, so the held entity trails 2.5 units in
                // front of the camera.
                holdLinearMotor.Settings.Servo.Goal = this.Position + this.World.Forward * 2.5f;
                if (Vector3.Distance(holdLinearMotor.Settings.Servo.Goal, this.holdLinearMotor.Entity.Position) >
                    DROP_DISTANCE)
                {
                    DropSelectedEntity();
                }

                // The hold is also released when the entity's bounding box leaves the view
                // frustum.
                BoundingFrustum frustum = new BoundingFrustum(View * Projection);
                if(!frustum.Intersects(this.holdLinearMotor.Entity.CollisionInformation.BoundingBox))
                {
                    DropSelectedEntity();
                }
            }

            if (IsMoving && IsOnGround())
            {
                // At 30 updates per second, 33.3 ms × 0.011 ≈ 0.37 rad per frame; one sway cycle
                // is 2π / 0.011 ≈ 571 ms.
                upVectorOffset += gameTime.ElapsedGameTime.TotalMilliseconds * 0.011f;
            }
            else
            {
                upVectorOffset = 0;
            }
            // Saved last, so the next frame's collision handler sees the velocity from before any
            // new contact.
            linearVelocityOld = CameraCapsule.LinearVelocity;
        }

        /// <summary>
        /// Deltas are scaled by timeChange × 0.00016: an X delta of 100 at timeChange 33 turns yaw
        /// by 0.528 rad. World is rebuilt from rotations only, pitch about the local right axis and
        /// then yaw about world up, and SetCameraPosition then adds the translation.
        /// </summary>
        public void UpdateYawPitch(float timeChange, Vector2 positionDelta)
        {
            Yaw += positionDelta.X * timeChange * .00016f;
            Pitch += positionDelta.Y * timeChange * .00016f;

            World = Matrix.CreateFromAxisAngle(Vector3.Right, Pitch)
            * Matrix.CreateFromAxisAngle(Vector3.Up, Yaw);

            SetCameraPosition(Position);
        }

        private void SetCameraPosition(Vector3 position)
        {
            Position = position;

            // The view reads only World's Forward, Up and Right, which translation leaves
            // unchanged; the translation gives World the camera position.
            World *= Matrix.CreateTranslation(Position);

            // The up vector leans toward Right by 0.009 × sin(phase), a small side-to-side roll
            // while walking; LookAtOffset moves the look target.
            View = Matrix.CreateLookAt(Position,
            Position + World.Forward + LookAtOffset, World.Up + World.Right * (float)Math.Sin(upVectorOffset) * 0.009f);
        }


        public void HandleMovementKnobInput(Vector2 positionDelta, float timeChange)
        {
            if (IsMoving)
            {
                // Atan2(-x, -y) turns the knob delta into an angle from forward: (0, -1) gives 0,
                // straight ahead, and (-1, 0) gives π/2, which rotates forward to the left.
                float movingAngle = (float)Math.Atan2(-positionDelta.X, -positionDelta.Y);
                Move(movingAngle, timeChange);
            }
        }

        #region Collisions
        /// <summary>
        /// Runs when a contact begins. Only entities with a CollisionTag change the contact
        /// material or deal tagged damage, but the fall check below runs for any contact, static
        /// geometry included.
        /// </summary>
        private void Handle_Collision_Start(EntityCollidable sender, Collidable other, BEPUphysics.NarrowPhaseSystems.Pairs.CollidablePairHandler pair)
        {
            //If the entity we collide with moves us, then this is what should override the update!
            EntityCollidable ec = other as EntityCollidable;
            if (ec != null)
            {
                if (ec.Entity.CollisionInformation.Tag != null)
                {
                    CollisionTag colTag = ec.Entity.CollisionInformation.Tag as CollisionTag;

                    if (colTag != null)
                    {
                        if (colTag.SticksToPlayer)
                        {
                            pair.UpdateMaterialProperties(InteractionProperties);
                        }
                        else
                        {
                            pair.UpdateMaterialProperties(InteractionPropNonSticky);

                        }

                        if (colTag.HurtsPlayer)
                        {
                            // Knockback points along the other entity's forward axis, scaled by
                            // its tag's multiplier.
                            HandleDamageTaken(colTag.Damage, ec.WorldTransform.Matrix.Forward * colTag.velocityChangeMultipliyer);

                            // A dynamic cube's tag loses HurtsPlayer after the first hit, so it
                            // deals damage only once.
                            if (colTag.IsDynamicCube)
                            {
                                colTag.HurtsPlayer = false;
                            }
                        }
                    }
                }
            }

            // A hard landing costs 15 health and gives a small upward push of 3.
            if (this.linearVelocityOld.Y < FallSpeed)
            {
                HandleDamageTaken(15, Vector3.Up * 3);
            }

        }
        #endregion


        private void HandleDamageTaken(int healthSub, Vector3 velocityChange)
        {
            // Health is lowered first; at 0 or below no sound, knockback or drop happens, and
            // Update clamps health to 0.
            Health -= healthSub;
            if (Health > 0)
            {
                if (ellapsedHurtTime > 500)
                {
                    ellapsedHurtTime = 0;
                    ScreenManager.SoundManager.PlayInjuredSound();
                }

                SustainedInjury = true;
                CameraCapsule.LinearVelocity += velocityChange;

                // Taking damage lets go of any held entity.
                DropSelectedEntity();
            }
        }

        public void HandlePickUp(int healthBonus)
        {
            ScreenManager.SoundManager.PlayPickUpSound();
            SustainedPickUp = true;

            // Caps health at 100: 90 plus a bonus of 25 gives 100, not 115.
            if (Health + healthBonus > 100)
            {
                Health = 100;
            }
            else
            {
                Health += healthBonus;
            }
        }

        public void HandlePush()
        {
            // Acts only on the current selection candidate, pushing it along the view direction by
            // its tag's pushVelocityChange, then releases any hold.
            if (SelectionPosible)
            {
                CollisionTag temp = PossibleEntityToSelect.CollisionInformation.Tag as CollisionTag;
                if (temp != null)
                {
                    PossibleEntityToSelect.LinearVelocity += this.World.Forward * temp.pushVelocityChange;
                    this.DropSelectedEntity();
                }
            }
        }

        public void HandleHold()
        {
            if (SelectionPosible)
            {
                // Toggles: a call while holding releases through DropSelectedEntity below, and a
                // call while not holding takes the candidate.
                IsHoldingBox = !IsHoldingBox;
                if (IsHoldingBox)
                {
                    holdLinearMotor.Entity = PossibleEntityToSelect;
                    holdLinearMotor.Settings.Servo.Goal = Position + World.Forward * 2.5f;
                    holdLinearMotor.Settings.Mode = BEPUphysics.Constraints.TwoEntity.Motors.MotorMode.Servomechanism;
                    holdLinearMotor.IsActive = true;

                    // Stiffness, damping and maximum force all scale with mass, so entities
                    // respond alike: mass 10 gives stiffness 6e7, damping 10 and maximum force
                    // 1e4.
                    holdLinearMotor.Settings.Servo.SpringSettings.StiffnessConstant = 6e6f * this.PossibleEntityToSelect.Mass;
                    holdLinearMotor.Settings.Servo.SpringSettings.DampingConstant = 1f * this.PossibleEntityToSelect.Mass;
                    holdLinearMotor.Settings.MaximumForce = 1000f * this.PossibleEntityToSelect.Mass;


                    //Set the tag that they are being held to true!
                    CollisionTag temp = PossibleEntityToSelect.CollisionInformation.Tag as CollisionTag;
                    if (temp != null && temp.CanSelect)
                    {
                        temp.IsBeingHeldByPlayer = true;
                    }
                }

                if (!IsHoldingBox)
                {
                    this.DropSelectedEntity();
                }
            }
        }

        private void DropSelectedEntity()
        {
            // Does nothing unless the motor is active, so it can be called freely from damage,
            // push and frustum checks.
            if (this.holdLinearMotor != null && holdLinearMotor.IsActive)
            {

                CollisionTag temp = this.holdLinearMotor.Entity.CollisionInformation.Tag as CollisionTag;
                if (temp != null)
                {
                    temp.IsBeingHeldByPlayer = false;
                }
                holdLinearMotor.IsActive = false;
                IsHoldingBox = false;
                // The released entity gets a small downward velocity of 0.1.
                this.holdLinearMotor.Entity.LinearVelocity += Vector3.Down * 0.1f;
            }
        }


        public bool IsHoldingEntity(Entity e)
        {
            // Checks IsHoldingBox, the active motor and identity, so an inactive motor still
            // pointing at e gives false.
            return IsHoldingBox && holdLinearMotor.IsActive && this.holdLinearMotor.Entity == e;
        }

        /// <summary>
        /// Names written here must match those Deserialize reads: the cameraworld and ccworld
        /// matrices, the velocity vector, and the Yaw, Pitch and Health attributes.
        /// </summary>
        public XElement Serialize()
        {
            XElement xEl = new XElement("Camera");
            ScreenManager.MatrixToXElement(xEl, World, "cameraworld");
            ScreenManager.MatrixToXElement(xEl, this.CameraCapsule.WorldTransform, "ccworld");
            xEl.Add(new XAttribute("Yaw", this.Yaw), new XAttribute("Pitch", this.Pitch));
            ScreenManager.Vector3ToXElement(xEl, this.CameraCapsule.LinearVelocity, "velocity");
            xEl.Add(new XAttribute("Health", this.Health));
            return xEl;
        }

        public void Deserialize(XElement cameraElement)
        {
            Matrix cameraworld = ScreenManager.XElementToMatrix(cameraElement, "cameraworld");
            Matrix ccWorld = ScreenManager.XElementToMatrix(cameraElement, "ccworld");
            Vector3 velocity = ScreenManager.XElementToVector3(cameraElement, "velocity");

            World = cameraworld;
            CameraCapsule.WorldTransform = ccWorld;
            this.CameraCapsule.LinearVelocity = velocity;
            // Parsed with the invariant culture to match XAttribute's culture-independent number
            // format, and passed through the property setters so the clamp and wrap still apply. A
            // missing attribute makes Attribute return null and throws here.
            this.Pitch = (float)Convert.ToDouble(cameraElement.Attribute("Pitch").Value, CultureInfo.InvariantCulture);
            this.Yaw = (float)Convert.ToDouble(cameraElement.Attribute("Yaw").Value, CultureInfo.InvariantCulture);
            this.Health = Convert.ToInt32(cameraElement.Attribute("Health").Value, CultureInfo.InvariantCulture);
            // A 20 ms update rebuilds View, the selection and the hold goal from the restored
            // state.
            Update(new GameTime(new TimeSpan(0, 0, 0, 0, 20), new TimeSpan(0, 0, 0, 0, 20)));
        }

        /// <summary>
        /// Clears the held flag of the previous candidate, makes the given entity the candidate and
        /// resets IsHoldingBox to false, so the HandleHold toggle always ends up holding it.
        /// </summary>
        public void SetEntityToHold(Entity selectedEntity)
        {

            if (PossibleEntityToSelect != null)
            {
                CollisionTag temp = PossibleEntityToSelect.CollisionInformation.Tag as CollisionTag;
                if (temp != null)
                {
                    temp.IsBeingHeldByPlayer = false;
                }
            }
            PossibleEntityToSelect = selectedEntity;
            SelectionPosible = true;
            this.IsHoldingBox = false;
            HandleHold();
        }

        private void GetEntityInFrontOfPlayer(out Entity entityOut, out CollisionTag tag)
        {
            entityOut = null;
            tag = null;

            List<BEPUphysics.RayCastResult> results = new List<BEPUphysics.RayCastResult>();
            float closestEntityDistance = Single.MaxValue;
            // The ray starts at the capsule centre along the view direction and reaches 3.5 units.
            if(CameraCapsule.Space.RayCast(new Ray(CameraCapsule.Position, World.Forward), 3.5f, results))
            {
                for (int i = 0; i < results.Count; i++)
                {
                    if ((results[i].HitObject is EntityCollidable))
                    {
                        EntityCollidable entc = results[i].HitObject as EntityCollidable;

                        if (entc != null)
                        {
                            if (entc.Entity != CameraCapsule)
                            {
                                if (entc.Entity.CollisionInformation.Tag != null)
                                {
                                    CollisionTag localTag = entc.Entity.CollisionInformation.Tag as CollisionTag;

                                    if (localTag != null)
                                    {
                                        // Squared distance between entity centres keeps the same
                                        // order as true distance, so the nearest tagged entity
                                        // wins without a square root.
                                        float distance = Vector3.DistanceSquared(entc.Entity.Position, CameraCapsule.Position);
                                        if(distance < closestEntityDistance)
                                        {
                                            entityOut = entc.Entity;
                                            tag = localTag;
                                            closestEntityDistance = distance;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        #region DestroyUsingSword

        /// <summary>
        /// The return value of CanDestroyWithSword is not used; e and ct come from the ray cast
        /// either way, which is how the linear-movement branch below is reached.
        /// </summary>
        public void DestroyEntityWithSword()
        {
            CollisionTag ct;
            Entity e;


            this.CanDestroyWithSword(out e, out ct);
            if(e != null && ct != null)
            {
                // A held target is released first, so the motor no longer drives it.
                if (holdLinearMotor != null && this.holdLinearMotor.IsActive && 
                    this.holdLinearMotor.Entity != null && this.holdLinearMotor.Entity == e)
                {
                    DropSelectedEntity();
                }

                if (ct.IsLinearMovementCube)
                {
                    // Linear-movement cubes are not removed; they are only flagged to change
                    // state.
                    ct.LMCShouldChangeState = true;
                }
                else if(ct.IsTurret || ct.IsDynamicCube)
                {
                    ct.isDisposed = true;
                }
            }
        }

        public bool CanDestroyWithSword(out Entity e, out CollisionTag ct)
        {
            GetEntityInFrontOfPlayer(out e, out ct);
            if(e != null && ct != null)
            {
                // Only turrets and dynamic cubes count as destructible here.
                if (ct.IsTurret || ct.IsDynamicCube)
                {
                    return true;
                }
            }

            return false;
        }

        #endregion
    }
}

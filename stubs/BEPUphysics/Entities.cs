// Stand-in for BEPUphysics (v1), written from the game's callers. An entity keeps its own state
// while it is outside a space and hands it to a Jitter2 rigid body while it is inside one.
using System;
using BEPUphysics.Collidables.MobileCollidables;
using BEPUphysics.MathExtensions;
using Jitter2.Collision;
using Jitter2.Collision.Shapes;
using Jitter2.Dynamics;
using Jitter2.LinearMath;
using Microsoft.Xna.Framework;

namespace BEPUphysics.Entities
{
    /// <summary>
    /// A rigid body. Without a mass it is kinematic: it moves only by its own velocity and is not
    /// pushed or pulled.
    /// </summary>
    public abstract class Entity
    {
        private Vector3 position;
        private Quaternion orientation = Quaternion.Identity;
        private Vector3 linearVelocity;
        private float mass;
        private float linearDamping = 0.03f;
        private JSymmetricMatrix? inverseInertia;

        internal RigidBody Body { get; private set; }

        protected Entity(Vector3 position, float mass)
        {
            this.position = position;
            this.mass = mass;
            IsDynamic = mass > 0;
            CollisionInformation = new EntityCollidable(this);
        }

        public EntityCollidable CollisionInformation { get; private set; }

        public Space Space { get; private set; }

        public bool IsDynamic { get; private set; }

        public Vector3 Position
        {
            get { return Body != null ? Body.Position.ToXna() : position; }
            set
            {
                position = value;
                if (Body != null)
                {
                    Body.Position = value.ToJitter();
                }
            }
        }

        public Vector3 LinearVelocity
        {
            get { return Body != null ? Body.Velocity.ToXna() : linearVelocity; }
            set
            {
                linearVelocity = value;
                if (Body != null)
                {
                    Body.Velocity = value.ToJitter();
                }
            }
        }

        public Matrix WorldTransform
        {
            get { return Matrix.CreateFromQuaternion(Orientation) * Matrix.CreateTranslation(Position); }
            set
            {
                Orientation = Quaternion.CreateFromRotationMatrix(value);
                Position = value.Translation;
            }
        }

        public float Mass
        {
            get { return mass; }
            // In this stub, setting a mass only stores it and hands it to the body. The entity
            // stays kinematic or dynamic as it was. In BEPUphysics, a positive mass makes a
            // kinematic entity dynamic, and a zero or negative mass makes an entity kinematic.
            set
            {
                mass = value;
                ApplyMotion();
            }
        }

        /// <summary>
        /// The fraction of linear velocity lost over one second.
        /// </summary>
        public float LinearDamping
        {
            get { return linearDamping; }
            set
            {
                linearDamping = value;
                ApplyMotion();
            }
        }

        /// <summary>
        /// The inverse inertia in the body's own space; all zero keeps the body from turning.
        /// </summary>
        public Matrix3X3 LocalInertiaTensorInverse
        {
            set
            {
                inverseInertia = new JSymmetricMatrix(value.M11, value.M12, value.M13, value.M22, value.M23, value.M33);
                ApplyMotion();
            }
        }

        internal Quaternion Orientation
        {
            get { return Body != null ? Body.Orientation.ToXna() : orientation; }
            set
            {
                orientation = value;
                if (Body != null)
                {
                    Body.Orientation = value.ToJitter();
                }
            }
        }

        /// <summary>
        /// Gives the entity infinite mass: from now on only its own velocity moves it.
        /// </summary>
        public void BecomeKinematic()
        {
            IsDynamic = false;
            ApplyMotion();
        }

        internal static Entity Of(IDynamicTreeProxy proxy)
        {
            return (Entity)((RigidBodyShape)proxy).RigidBody.Tag;
        }

        internal abstract RigidBodyShape CreateShape();

        internal RigidBody Attach(Space space)
        {
            Space = space;
            Body = space.World.CreateRigidBody();
            Body.Tag = this;
            Body.AddShape(CreateShape());
            Body.Position = position.ToJitter();
            Body.Orientation = orientation.ToJitter();
            ApplyMotion();
            Body.Velocity = linearVelocity.ToJitter();
            return Body;
        }

        internal void Detach()
        {
            position = Position;
            orientation = Orientation;
            linearVelocity = LinearVelocity;
            Space.World.Remove(Body);
            Body = null;
            Space = null;
        }

        /// <summary>
        /// Hands the motion type, mass, inertia and damping to the body, when there is one.
        /// </summary>
        internal void ApplyMotion()
        {
            if (Body == null)
            {
                return;
            }

            Body.MotionType = IsDynamic ? MotionType.Dynamic : MotionType.Kinematic;
            if (IsDynamic)
            {
                if (inverseInertia.HasValue)
                {
                    JSymmetricMatrix inertia = inverseInertia.Value;
                    Body.SetMassInertia(in inertia, 1 / mass, true);
                }
                else
                {
                    Body.SetMassInertia(mass);
                }
            }
            Body.Damping = (1 - MathF.Pow(1 - linearDamping, Space.TimeStep), Body.Damping.Item2);
        }
    }
}

namespace BEPUphysics.Entities.Prefabs
{
    public class Box : Entity
    {
        private float width, height, length;

        /// <summary>
        /// A kinematic box.
        /// </summary>
        public Box(Vector3 position, float width, float height, float length)
            : this(position, width, height, length, 0)
        {
        }

        public Box(Vector3 position, float width, float height, float length, float mass)
            : base(position, mass)
        {
            this.width = width;
            this.height = height;
            this.length = length;
        }

        public float Width
        {
            get { return width; }
            set
            {
                width = value;
                Resize();
            }
        }

        public float Height
        {
            get { return height; }
            set
            {
                height = value;
                Resize();
            }
        }

        public float Length
        {
            get { return length; }
            set
            {
                length = value;
                Resize();
            }
        }

        public float HalfWidth
        {
            get { return width / 2; }
        }

        public float HalfHeight
        {
            get { return height / 2; }
        }

        internal override RigidBodyShape CreateShape()
        {
            return new BoxShape(width, height, length);
        }

        private void Resize()
        {
            if (Body != null)
            {
                ((BoxShape)Body.Shapes[0]).Size = new JVector(width, height, length);
                ApplyMotion();
            }
        }
    }

    /// <summary>
    /// An upright capsule; its length runs between the centres of its end caps.
    /// </summary>
    public class Capsule : Entity
    {
        private readonly float length, radius;

        public Capsule(Vector3 position, float length, float radius, float mass)
            : base(position, mass)
        {
            this.length = length;
            this.radius = radius;
        }

        internal override RigidBodyShape CreateShape()
        {
            return new CapsuleShape(radius, length);
        }
    }

    /// <summary>
    /// A kinematic sphere.
    /// </summary>
    public class Sphere : Entity
    {
        private readonly float radius;

        public Sphere(Vector3 position, float radius)
            : base(position, 0)
        {
            this.radius = radius;
        }

        internal override RigidBodyShape CreateShape()
        {
            return new SphereShape(radius);
        }
    }
}

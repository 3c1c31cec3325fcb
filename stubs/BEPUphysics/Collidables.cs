// Stand-in for BEPUphysics (v1), written from the game's callers: what a body offers to queries,
// ray casts and contact handlers. The data comes from Jitter2.
using BEPUphysics.Collidables;
using BEPUphysics.Collidables.Events;
using BEPUphysics.Entities;
using BEPUphysics.Materials;
using BEPUphysics.MathExtensions;
using BEPUphysics.NarrowPhaseSystems.Pairs;
using Jitter2;
using Jitter2.Dynamics;
using Microsoft.Xna.Framework;

namespace BEPUphysics.BroadPhaseEntries
{
    /// <summary>
    /// Anything that queries and ray casts can return.
    /// </summary>
    public abstract class BroadPhaseEntry
    {
    }
}

namespace BEPUphysics.Collidables
{
    public abstract class Collidable : BroadPhaseEntries.BroadPhaseEntry
    {
    }
}

namespace BEPUphysics.Collidables.MobileCollidables
{
    /// <summary>
    /// The collision side of an entity.
    /// </summary>
    public class EntityCollidable : Collidable
    {
        internal EntityCollidable(Entity entity)
        {
            Entity = entity;
            Events = new CollisionEvents();
        }

        public Entity Entity { get; private set; }

        public object Tag { get; set; }

        public CollisionEvents Events { get; private set; }

        /// <summary>
        /// The world-space bounding box; a point at the entity's position while it is in no space.
        /// </summary>
        public BoundingBox BoundingBox
        {
            get
            {
                if (Entity.Body == null)
                {
                    return new BoundingBox(Entity.Position, Entity.Position);
                }
                Jitter2.LinearMath.JBoundingBox box = Entity.Body.Shapes[0].WorldBoundingBox;
                return new BoundingBox(box.Min.ToXna(), box.Max.ToXna());
            }
        }

        public RigidTransform WorldTransform
        {
            get { return new RigidTransform(Entity.WorldTransform); }
        }
    }
}

namespace BEPUphysics.Collidables.Events
{
    public delegate void InitialCollisionDetectedEventHandler<T>(T sender, Collidable other, CollidablePairHandler pair);

    public class CollisionEvents
    {
        /// <summary>
        /// Raised once when the entity begins to touch another body.
        /// </summary>
        public event InitialCollisionDetectedEventHandler<MobileCollidables.EntityCollidable> InitialCollisionDetected;

        internal void Raise(MobileCollidables.EntityCollidable sender, Collidable other, CollidablePairHandler pair)
        {
            if (InitialCollisionDetected != null)
            {
                InitialCollisionDetected(sender, other, pair);
            }
        }
    }
}

namespace BEPUphysics.NarrowPhaseSystems.Pairs
{
    /// <summary>
    /// A pair of bodies in contact.
    /// </summary>
    public class CollidablePairHandler
    {
        private readonly World world;
        private readonly ArbiterKey key;

        internal CollidablePairHandler(World world, ArbiterKey key)
        {
            this.world = world;
            this.key = key;
        }

        /// <summary>
        /// Friction and bounciness of this pair while its contact lasts. Jitter2 has one friction
        /// coefficient, which takes the sliding (kinetic) one.
        /// </summary>
        public void UpdateMaterialProperties(InteractionProperties properties)
        {
            Arbiter arbiter;
            if (world.GetArbiter(key.Key1, key.Key2, out arbiter))
            {
                arbiter.Handle.Data.Friction = properties.KineticFriction;
                arbiter.Handle.Data.Restitution = properties.Bounciness;
            }
        }
    }
}

namespace BEPUphysics.Materials
{
    public class InteractionProperties
    {
        public float KineticFriction;
        public float StaticFriction;
        public float Bounciness;
    }
}

namespace BEPUphysics.MathExtensions
{
    /// <summary>
    /// A 3 x 3 matrix; a new one is all zero.
    /// </summary>
    public struct Matrix3X3
    {
        public float M11, M12, M13, M21, M22, M23, M31, M32, M33;
    }

    /// <summary>
    /// A position and orientation, read as a matrix.
    /// </summary>
    public struct RigidTransform
    {
        internal RigidTransform(Matrix matrix)
        {
            Matrix = matrix;
        }

        public Matrix Matrix { get; private set; }
    }
}

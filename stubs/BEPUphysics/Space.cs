// Stand-in for BEPUphysics (v1), written from the game's callers. The simulation, contacts, ray
// casts and box queries are handed on to Jitter2.
using System.Collections.Generic;
using BEPUphysics.BroadPhaseEntries;
using BEPUphysics.Constraints.SingleEntity;
using BEPUphysics.Entities;
using Jitter2;
using Jitter2.Collision;
using Jitter2.Collision.Shapes;
using Jitter2.Dynamics;
using Jitter2.LinearMath;
using Microsoft.Xna.Framework;

namespace BEPUphysics
{
    /// <summary>
    /// The physics world. Each Update advances it by one fixed step and then raises the contact
    /// events of the pairs that began to touch during that step.
    /// </summary>
    public class Space
    {
        internal const float TimeStep = 1 / 60f;

        internal readonly World World = new World();

        private readonly List<SingleEntityLinearMotor> motors = new List<SingleEntityLinearMotor>();
        private readonly List<(Entity, Entity, ArbiterKey)> beganPairs = new List<(Entity, Entity, ArbiterKey)>();

        public Space()
        {
            // Bodies never sleep, so a body moved or pushed by the game always reacts.
            World.AllowDeactivation = false;
            ForceUpdater = new ForceUpdater(World);
            Solver = new Solver(World);
            BroadPhase = new BroadPhase(World);
        }

        public ForceUpdater ForceUpdater { get; private set; }
        public Solver Solver { get; private set; }
        public BroadPhase BroadPhase { get; private set; }

        public void Add(Entity entity)
        {
            RigidBody body = entity.Attach(this);
            body.BeginCollide += arbiter =>
            {
                // Both bodies of a new pair report it; it is kept once.
                if (arbiter.Body1 == body)
                {
                    beganPairs.Add(((Entity)arbiter.Body1.Tag, (Entity)arbiter.Body2.Tag, arbiter.Handle.Data.Key));
                }
            };
        }

        public void Remove(Entity entity)
        {
            entity.Detach();
        }

        public void Add(SingleEntityLinearMotor motor)
        {
            motors.Add(motor);
        }

        public void Remove(SingleEntityLinearMotor motor)
        {
            motors.Remove(motor);
        }

        /// <summary>
        /// Advances the world by one step of 1/60 s, then raises InitialCollisionDetected on both
        /// sides of every pair that began touching, so handlers may change the world freely.
        /// </summary>
        public void Update()
        {
            foreach (SingleEntityLinearMotor motor in motors)
            {
                motor.Solve();
            }

            World.Step(TimeStep, false);

            (Entity, Entity, ArbiterKey)[] pairs = beganPairs.ToArray();
            beganPairs.Clear();
            foreach ((Entity first, Entity second, ArbiterKey key) in pairs)
            {
                NarrowPhaseSystems.Pairs.CollidablePairHandler pair = new NarrowPhaseSystems.Pairs.CollidablePairHandler(World, key);
                first.CollisionInformation.Events.Raise(first.CollisionInformation, second.CollisionInformation, pair);
                second.CollisionInformation.Events.Raise(second.CollisionInformation, first.CollisionInformation, pair);
            }
        }

        /// <summary>
        /// The nearest hit along the ray, within maximumLength lengths of its direction.
        /// </summary>
        public bool RayCast(Ray ray, float maximumLength, out RayCastResult result)
        {
            IDynamicTreeProxy proxy;
            JVector normal;
            float lambda;
            bool hit = World.DynamicTree.RayCast(ray.Position.ToJitter(), ray.Direction.ToJitter(), maximumLength,
                null, null, out proxy, out normal, out lambda);
            result = hit ? new RayCastResult(Entity.Of(proxy).CollisionInformation) : new RayCastResult();
            return hit;
        }

        /// <summary>
        /// Every hit along the ray, within maximumLength lengths of its direction.
        /// </summary>
        public bool RayCast(Ray ray, float maximumLength, List<RayCastResult> results)
        {
            IDynamicTreeProxy proxy;
            JVector normal;
            float lambda;
            int count = results.Count;
            // Refusing every hit makes the tree go on to the next one, so each is recorded.
            World.DynamicTree.RayCast(ray.Position.ToJitter(), ray.Direction.ToJitter(), maximumLength, null,
                hit =>
                {
                    results.Add(new RayCastResult(Entity.Of(hit.Entity).CollisionInformation));
                    return false;
                }, out proxy, out normal, out lambda);
            return results.Count > count;
        }
    }

    public class ForceUpdater
    {
        private readonly World world;

        internal ForceUpdater(World world)
        {
            this.world = world;
        }

        public Vector3 Gravity
        {
            get { return world.Gravity.ToXna(); }
            set { world.Gravity = value.ToJitter(); }
        }
    }

    public class Solver
    {
        private readonly World world;

        internal Solver(World world)
        {
            this.world = world;
        }

        /// <summary>
        /// Solver iterations per step; the velocity relaxation keeps its own count.
        /// </summary>
        public int IterationLimit
        {
            get { return world.SolverIterations.Item1; }
            set { world.SolverIterations = (value, world.SolverIterations.Item2); }
        }
    }

    public class BroadPhase
    {
        internal BroadPhase(World world)
        {
            QueryAccelerator = new QueryAccelerator(world);
        }

        public QueryAccelerator QueryAccelerator { get; private set; }
    }

    public class QueryAccelerator
    {
        private readonly World world;
        private readonly List<IDynamicTreeProxy> proxies = new List<IDynamicTreeProxy>();

        internal QueryAccelerator(World world)
        {
            this.world = world;
        }

        /// <summary>
        /// Adds every collidable whose bounding box overlaps the given box.
        /// </summary>
        public void GetEntries(BoundingBox box, List<BroadPhaseEntry> entries)
        {
            JBoundingBox query = new JBoundingBox(box.Min.ToJitter(), box.Max.ToJitter());
            proxies.Clear();
            world.DynamicTree.Query(proxies, query);
            foreach (IDynamicTreeProxy proxy in proxies)
            {
                if (!JBoundingBox.Disjoint(((Shape)proxy).WorldBoundingBox, query))
                {
                    entries.Add(Entity.Of(proxy).CollisionInformation);
                }
            }
        }
    }

    public struct RayCastResult
    {
        internal RayCastResult(BroadPhaseEntry hitObject)
        {
            HitObject = hitObject;
        }

        public BroadPhaseEntry HitObject { get; private set; }
    }

    internal static class JitterConversions
    {
        public static JVector ToJitter(this Vector3 v)
        {
            return new JVector(v.X, v.Y, v.Z);
        }

        public static Vector3 ToXna(this JVector v)
        {
            return new Vector3(v.X, v.Y, v.Z);
        }

        public static JQuaternion ToJitter(this Quaternion q)
        {
            return new JQuaternion(q.X, q.Y, q.Z, q.W);
        }

        public static Quaternion ToXna(this JQuaternion q)
        {
            return new Quaternion(q.X, q.Y, q.Z, q.W);
        }
    }
}

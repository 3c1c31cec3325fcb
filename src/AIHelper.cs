using System;
using System.Collections.Generic;
using BEPUphysics;
using BEPUphysics.BroadPhaseEntries;
using BEPUphysics.Collidables.MobileCollidables;
using BEPUphysics.Entities.Prefabs;
using Microsoft.Xna.Framework;
using ThesisProject;

namespace AllaVel
{
    /// <summary>
    /// Path finding and senses for an NPC. It searches the unit grid around the NPC on the floor
    /// it started on, lets the NPC reject and weigh each position, and keeps the path to the best
    /// position it found. Until ShouldWake first says yes, the NPC stays put.
    /// </summary>
    public class AIHelper
    {
        /// <summary>
        /// How many steps from the NPC the search reaches.
        /// </summary>
        private const int SEARCH_DEPTH = 5;
        /// <summary>
        /// How close, across the floor, the NPC must come to a path point to have reached it.
        /// </summary>
        private const float REACHED_DISTANCE = 0.15f;

        private static readonly Point[] Steps = { new Point(1, 0), new Point(-1, 0), new Point(0, 1), new Point(0, -1) };
        private static readonly Vector3 SearchColor = Color.Blue.ToVector3();
        private static readonly Vector3 PathColor = Color.LimeGreen.ToVector3();

        private readonly INPC npc;
        private readonly Vector3 npcSize;
        private readonly float floorHeight;
        private readonly List<Vector3> path = new List<Vector3>();
        private readonly List<BroadPhaseEntry> entries = new List<BroadPhaseEntry>();
        private bool isAwake;
        private bool realignOnNextSearch;

        public AIHelper(INPC npc, Vector3 npcSize)
        {
            this.npc = npc;
            this.npcSize = npcSize;
            // Every searched position keeps the height the NPC started at.
            floorHeight = npc.GetCollisionBox().Position.Y;
        }

        /// <summary>
        /// The point the NPC should walk toward: the next point of its path, which is searched
        /// anew once it has been walked. While the NPC sleeps, or has nowhere better to go, this is
        /// where it stands.
        /// </summary>
        public Vector3 GetNextPathPosition()
        {
            Vector3 position = npc.GetCollisionBox().Position;
            if (!isAwake)
            {
                isAwake = npc.ShouldWake();
                if (!isAwake)
                {
                    return position;
                }
            }

            if (path.Count > 0 && new Vector2(path[0].X - position.X, path[0].Z - position.Z).Length() < REACHED_DISTANCE)
            {
                path.RemoveAt(0);
            }
            if (path.Count == 0)
            {
                Search(position);
            }
            return path.Count > 0 ? path[0] : position;
        }

        /// <summary>
        /// Drops the current path, so the next call searches again. With realign, that search
        /// starts from the centre of the grid cell the NPC stands in.
        /// </summary>
        public void ResetPath(bool realign)
        {
            path.Clear();
            realignOnNextSearch = realign;
        }

        /// <summary>
        /// A breadth-first search over the cells within SEARCH_DEPTH steps. A position the NPC finds
        /// unsafe, or weighs at int.MinValue, is not entered; one weighed at int.MaxValue ends the
        /// search and is taken. The path leads to the best weighed position, the nearest of equals.
        /// </summary>
        private void Search(Vector3 position)
        {
            Vector3 origin = new Vector3(position.X, floorHeight, position.Z);
            if (realignOnNextSearch)
            {
                origin.X = (float)Math.Floor(origin.X) + 0.5f;
                origin.Z = (float)Math.Floor(origin.Z) + 0.5f;
                realignOnNextSearch = false;
            }

            Dictionary<Point, Point> previous = new Dictionary<Point, Point>();
            Queue<KeyValuePair<Point, int>> open = new Queue<KeyValuePair<Point, int>>();
            previous[Point.Zero] = Point.Zero;
            open.Enqueue(new KeyValuePair<Point, int>(Point.Zero, 0));

            Point best = Point.Zero;
            int bestValue = npc.CalculateMoveValue(origin);

            while (open.Count > 0 && bestValue != int.MaxValue)
            {
                KeyValuePair<Point, int> current = open.Dequeue();
                if (current.Value == SEARCH_DEPTH)
                {
                    continue;
                }

                foreach (Point step in Steps)
                {
                    Point cell = current.Key + step;
                    if (previous.ContainsKey(cell))
                    {
                        continue;
                    }
                    previous[cell] = current.Key;

                    Vector3 cellPosition = origin + new Vector3(cell.X, 0, cell.Y);
                    if (!npc.IsSafe(cellPosition))
                    {
                        continue;
                    }
                    int value = npc.CalculateMoveValue(cellPosition);
                    if (value == int.MinValue)
                    {
                        continue;
                    }

                    if (OptionsManager.ShowAISearchSpace)
                    {
                        ScreenManager.LevelManager.GenerateTrackingDot(cellPosition, DotSize(), SearchColor);
                    }
                    if (value > bestValue)
                    {
                        best = cell;
                        bestValue = value;
                        if (value == int.MaxValue)
                        {
                            break;
                        }
                    }
                    open.Enqueue(new KeyValuePair<Point, int>(cell, current.Value + 1));
                }
            }

            for (Point cell = best; cell != Point.Zero; cell = previous[cell])
            {
                path.Insert(0, origin + new Vector3(cell.X, 0, cell.Y));
                if (OptionsManager.ShowAIPath)
                {
                    ScreenManager.LevelManager.GenerateTrackingDot(path[0], DotSize(), PathColor);
                }
            }
        }

        private Vector2 DotSize()
        {
            return new Vector2(npcSize.X, npcSize.X) * 0.25f;
        }

        /// <summary>
        /// Whether all three rays, from the middle and both sides of a body of the given width at
        /// the position, reach the player first.
        /// </summary>
        public bool CanSeePlayer(FirstPersonCamera camera, float distance, Vector3 position, float width, Vector3 playerPosition)
        {
            Box box = npc.GetCollisionBox();
            // The rays start one unit toward the player, clear of the NPC's own box.
            Vector3 forwardOffset = position + Vector3.Normalize(playerPosition - position) - box.Position;
            return ScreenManager.CanEntitySeeEntity(box, camera.CameraCapsule, forwardOffset, distance, width);
        }

        /// <summary>
        /// Whether any one of the three rays reaches the player first.
        /// </summary>
        public bool CanSeePlayerAtAll(FirstPersonCamera camera, float distance, Vector3 position, float width, Vector3 playerPosition)
        {
            Vector3 side = Vector3.Normalize(Vector3.Cross(playerPosition - position, Vector3.Down)) * (width / 2) * 0.6f;
            // With no width the three rays of CanSeePlayer are one.
            return CanSeePlayer(camera, distance, position, 0, playerPosition) ||
                   CanSeePlayer(camera, distance, position + side, 0, playerPosition) ||
                   CanSeePlayer(camera, distance, position - side, 0, playerPosition);
        }

        /// <summary>
        /// Whether anything but the NPC itself overlaps the box.
        /// </summary>
        public bool IsPositionOccupied(Space space, BoundingBox boundingBox)
        {
            return OthersIn(space, boundingBox).Count > 0;
        }

        /// <summary>
        /// Whether lava (a body that hurts NPCs and is no projectile) lies within 1.5 below the feet
        /// of a box of this size standing at the position.
        /// </summary>
        public bool IsLavaAtPosition(Vector3 position, Box box)
        {
            foreach (EntityCollidable collidable in EntitiesUnderFeet(position, box, 1.5f, box.HalfWidth))
            {
                CollisionTag tag = collidable.Tag as CollisionTag;
                if (tag != null && tag.HurtsNPC && !tag.IsProjectile)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Whether something solid to stand on (a body that is not pushed around, or a dynamic
        /// cube) lies just under the feet of a box of this size standing at the position.
        /// </summary>
        public bool IsGroundAtPosition(Vector3 position, Box box)
        {
            // The box is narrower in depth than in width and turns to face the camera, so the
            // ground must lie under its narrower half extent on every side.
            foreach (EntityCollidable collidable in EntitiesUnderFeet(position, box, 0.25f, Math.Min(box.HalfWidth, box.Length / 2)))
            {
                CollisionTag tag = collidable.Tag as CollisionTag;
                if ((!collidable.Entity.IsDynamic && (tag == null || !tag.IsExplosion)) || (tag != null && tag.IsDynamicCube))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// The bodies, other than the NPC, from the given depth below the feet up to just above
        /// them, within the given half extent of the position across the floor.
        /// </summary>
        private List<EntityCollidable> EntitiesUnderFeet(Vector3 position, Box box, float depth, float halfExtent)
        {
            float feet = position.Y - box.HalfHeight;
            return OthersIn(box.Space, new BoundingBox(new Vector3(position.X - halfExtent, feet - depth, position.Z - halfExtent),
                                                       new Vector3(position.X + halfExtent, feet + 0.05f, position.Z + halfExtent)));
        }

        /// <summary>
        /// The bodies, other than the NPC, that overlap the region.
        /// </summary>
        private List<EntityCollidable> OthersIn(Space space, BoundingBox region)
        {
            entries.Clear();
            space.BroadPhase.QueryAccelerator.GetEntries(region, entries);

            List<EntityCollidable> found = new List<EntityCollidable>();
            foreach (BroadPhaseEntry entry in entries)
            {
                EntityCollidable collidable = entry as EntityCollidable;
                if (collidable != null && collidable.Entity != npc.GetCollisionBox())
                {
                    found.Add(collidable);
                }
            }
            return found;
        }

        /// <summary>
        /// A grid cell: a position with each coordinate floored.
        /// </summary>
        public class Point3D
        {
            public int X { get; private set; }
            public int Y { get; private set; }
            public int Z { get; private set; }

            public static Point3D ToPoint3D(Vector3 position)
            {
                return new Point3D
                {
                    X = (int)Math.Floor(position.X),
                    Y = (int)Math.Floor(position.Y),
                    Z = (int)Math.Floor(position.Z)
                };
            }
        }
    }
}

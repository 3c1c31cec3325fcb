using System;
using System.Xml.Linq;
using BEPUphysics.Entities.Prefabs;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace AllaVel
{
    /// <summary>
    /// Base of every level entity: something drawn, updated, saved and disposed by the
    /// LevelManager, with a physics box. Entities sort farthest from the player first, and those
    /// that never measure that distance (the solid cubes) count as farthest, so the see-through
    /// billboards are drawn after what stands behind them.
    /// </summary>
    public abstract class DrawableEntity : IComparable<DrawableEntity>
    {
        public Texture2D Texture { get; set; }

        public Vector3 Size { get; set; }

        public Box CollisionBox { get; set; }

        public bool IsDisposed { get; protected set; }

        public float DistanceFromPlayer { get; protected set; } = float.MaxValue;

        /// <summary>
        /// Whether the player is carrying the entity, as its collision tag records it.
        /// </summary>
        public bool IsBeingHeld
        {
            get
            {
                CollisionTag tag = CollisionBox == null ? null : CollisionBox.CollisionInformation.Tag as CollisionTag;
                return tag != null && tag.IsBeingHeldByPlayer;
            }
            set { ((CollisionTag)CollisionBox.CollisionInformation.Tag).IsBeingHeldByPlayer = value; }
        }

        public virtual void Update(GameTime gameTime) { }

        protected abstract void Draw(BasicEffect basicEffect, Matrix viewMatrix, Matrix projectionMatrix);

        public void DoDraw(BasicEffect basicEffect, Matrix viewMatrix, Matrix projectionMatrix)
        {
            Draw(basicEffect, viewMatrix, projectionMatrix);
        }

        public abstract void Dispose();

        public abstract void Serialize(XElement entities);

        /// <summary>
        /// Whether the point lies inside the entity's collision box.
        /// </summary>
        public bool IsCollidingWithCollisionBox(Vector3 point)
        {
            Vector3 local = Vector3.Transform(point, Matrix.Invert(CollisionBox.WorldTransform));
            return Math.Abs(local.X) <= CollisionBox.HalfWidth && Math.Abs(local.Y) <= CollisionBox.HalfHeight &&
                   Math.Abs(local.Z) <= CollisionBox.Length / 2;
        }

        public int CompareTo(DrawableEntity other)
        {
            return other.DistanceFromPlayer.CompareTo(DistanceFromPlayer);
        }
    }
}

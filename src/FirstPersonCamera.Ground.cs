using System.Collections.Generic;
using BEPUphysics.Collidables.MobileCollidables;
using Microsoft.Xna.Framework;

namespace AllaVel
{
    public partial class FirstPersonCamera
    {
        /// <summary>
        /// From the capsule's centre to just below its bottom: half its length of 2, its radius
        /// of .24 and a margin.
        /// </summary>
        private const float GROUND_RAY_LENGTH = 1.24f + 0.1f;

        /// <summary>
        /// Whether the player's capsule stands on something: a ray down from its centre meets
        /// another body before it has passed just below the capsule's bottom.
        /// </summary>
        public bool IsOnGround()
        {
            List<BEPUphysics.RayCastResult> results = new List<BEPUphysics.RayCastResult>();
            CameraCapsule.Space.RayCast(new Ray(CameraCapsule.Position, Vector3.Down), GROUND_RAY_LENGTH, results);
            foreach (BEPUphysics.RayCastResult result in results)
            {
                EntityCollidable collidable = result.HitObject as EntityCollidable;
                if (collidable != null && collidable.Entity != CameraCapsule)
                {
                    return true;
                }
            }
            return false;
        }
    }
}

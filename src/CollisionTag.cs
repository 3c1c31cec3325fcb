/*
 * Bundles the per-object flags and numbers that game objects attach as the Tag of a BEPUphysics
 * collision box, so a collision handler can cast another entity's Tag to CollisionTag and decide
 * how to react.
 */
namespace AllaVel
{
    public class CollisionTag
    {
        public bool HurtsPlayer;
        public bool HurtsNPC;
        public bool CanSelect;
        
        public bool IsBeingHeldByPlayer; 

        public bool isDisposed; 

        public int Damage; 

        /// <summary>
        /// Defaults to 17; Projectile.SetVelocityChangeMultipliyer overwrites it on a projectile's
        /// tag.
        /// </summary>
        public int velocityChangeMultipliyer = 17;
        public bool CanTeleport = true; 

        public bool ActivatesLinearMovementCube = true; 

        public bool SticksToPlayer; 
        public bool AttractsNPC;
        public bool LMCShouldChangeState;
        public bool IsTurret;
        public bool IsStaticCube;
        public bool IsDynamicCube;
        public bool IsProjectile;
        public bool IsPickUpItem; 
        public bool IsPortal;
        public bool IsExplosion; 
        public bool IsLinearMovementCube;
        public bool IsNPC; 

        public int pushVelocityChange = 35; 

        public CollisionTag(bool hurtsPlayer, int damage, bool hurtsNPC = false, bool canSelect = false)
        {
            HurtsPlayer = hurtsPlayer;
            Damage = damage;
            HurtsNPC = hurtsNPC; 
            CanSelect = canSelect; 
        }

        /// <summary>
        /// Prints nine of the flags as True/False words separated by spaces, in this fixed order.
        /// </summary>
        public override string ToString()
        {
            return IsStaticCube + " " + IsProjectile + " " + IsPickUpItem + " " + IsPortal + " " + IsExplosion + " " + IsLinearMovementCube + " " + AttractsNPC + " " + CanSelect + " " + HurtsPlayer; 
        }

    }
}

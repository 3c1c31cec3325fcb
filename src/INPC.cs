namespace AllaVel
{
    using BEPUphysics.Entities.Prefabs;
    using Microsoft.Xna.Framework;

    public interface INPC
    {
        /// <summary>
        /// Calculate a value for the weighted disjkstra graph 
        /// and return a value for the NPC value of the move
        /// </summary>
        int CalculateMoveValue(Vector3 newPosition);

        /// <summary>
        /// Lets the pathfinding reject a position before its move value is weighed.
        /// </summary>
        bool IsSafe(Vector3 newPosition);
        bool ShouldWake();
        Box GetCollisionBox();

        /// <summary>
        /// The state decides how the NPC reacts to the player and to the other NPCs in its
        /// coalition.
        /// </summary>
        NPCState GetState();
        void SetState(NPCState state);

        Matrix GetWorldMatrix();
    }


    public enum NPCState
    {
        Attack,             // attacking the player and his advances
        Flee,               // run away from the player
        AttackAndHide,      // attack for an amount of time and then go into the shadows
        Neutral,            // do not attack the player 
        CoopAttack,         // cooperation in attack with other NPCs
        /// <summary>
        /// Set on the other coalition members when one of them is attacked.
        /// </summary>
        CoopDefend          // called by coalition members when attacked
    }
}

/*
 * Describes one level entity as plain data: its type and texture names, size, position, physics
 * flags and mass, plus an ID, a pair ID and a second position. The nested EType and ETexture
 * classes give named string values for the Type and Texture properties. Nothing here checks that
 * those properties hold one of those values.
 */
using Microsoft.Xna.Framework;

namespace AllaVel
{
    public class EntityInfo
    {
        public string Type { get; set; }
        public string Description { get; set; }
        public string Texture { get; set; }
        public Vector3 Size { get; set; }
        public Vector3 Position { get; set; }
        public bool IsDisposable { get; set; }
        public bool HurtsPlayer { get; set; }
        public bool IsDynamic { get; set; }
        public int Mass { get; set; }
        public bool IsActivated = false;
        public int ID = 0;
        public int PairID;
        public Vector3 Position2 = Vector3.Zero;

        /// <summary>
        /// Leaves every property at its default (null strings, zero vectors, false flags, zero
        /// mass), so the object has to be filled through its setters.
        /// </summary>
        public EntityInfo()
        {
        }

        /// <summary>
        /// These are public static fields rather than constants, so they can be reassigned at
        /// runtime. InvisibleWall's value starts with a capital letter, unlike the others, and a
        /// case-sensitive string comparison would treat it accordingly.
        /// </summary>
        public static class EType
        {
            public static string Box = "box";
            public static string DynamicWall = "dynamicWall";
            public static string Turret = "turret";
            public static string NPC = "npc";
            public static string HealthPickUpItem = "healthPickUpItem";
            public static string SwordPickUpItem = "swordPickUpItem";
            public static string GunPickUpItem = "gunPickUpItem";
            public static string LinearMovementCube = "linearMovementCube";
            public static string FlagPickUpItem = "flagPickUpItem";
            public static string Portal = "portal";
            public static string DynamicCubeSpawnPoint = "dynamicCubeSpawnPoint";
            public static string InvisibleWall = "InvisibleWall";
        }

        /// <summary>
        /// Some of these keys equal EType values ("turret", "portal"), so the same string can name
        /// both an entity type and a texture.
        /// </summary>
        public static class ETexture
        {
            public static string Lava = "lava";
            public static string DynamicBox = "db";
            public static string MetalBox = "mb";
            public static string NPC_SS = "npcSS";
            public static string NPC_Static = "npcStatic";
            public static string Turret = "turret";
            public static string BrownBox = "brownBox";
            public static string BoxWfoliage = "boxWfoliage";
            public static string Portal = "portal";
        }
    }
}

/*
 * Resolves NavMesh area names to area indices in Init, maps the small Area enum onto them through
 * a 32-entry lookup table, and prebuilds area masks that limit where heroes, enemies and pets may
 * path. Init has to run before ToAreaIndex or the Area overloads of ToMask; until then the table
 * is all zeros and every enum value maps to area 0. The int overloads of ToMask set bit number
 * index per area, which is the form NavMesh queries take as an areaMask.
 */
using UnityEngine;
using UnityEngine.AI;

namespace rpg
{
    public static class NavMeshAreas
    {
        /// <summary>
        /// These numbers are enum keys, not NavMesh area indices; ToAreaIndex translates them
        /// through m_enum2Area.
        /// </summary>
        public enum Area
        {
            Walkable = 0,
            NotWalkable = 1,
            LightArea = 3,
            LightAreaExtension = 4,
            Wall = 5
        }

        /// <summary>
        /// Indexed by Area enum value; after Init, slots with no enum member hold the Not Walkable
        /// index.
        /// </summary>
        static int[] m_enum2Area = new int[32];

        public static int walkable { get; private set; }
        public static int notWalkable { get; private set; }
        public static int lightArea { get; private set; }
        public static int lightAreaExtension { get; private set; }
        public static int wall { get; private set; }        
        public static int heroWalkableMask { get; private set; }
        public static int enemyWalkableMask { get; private set; }
        public static int enemyFleeMask { get; private set; }
        public static int enemyWalkableMaskNoLight { get; private set; }
        public static int enemyTargetMask { get; private set; }
        public static int petWalkableMask { get; private set; }
        public static int lightAreasMask { get; private set; }
        public static int allLightAreasMask { get; private set; }

        internal static void Init()
        {                        
            walkable = NavMesh.GetAreaFromName("Walkable");
            notWalkable = NavMesh.GetAreaFromName("Not Walkable");
            lightArea = NavMesh.GetAreaFromName("LightArea");
            lightAreaExtension = NavMesh.GetAreaFromName("LightAreaExtension");
            wall = NavMesh.GetAreaFromName("Wall");

            // Filling first means any enum slot left unassigned resolves to Not Walkable rather
            // than 0 (Walkable).
            pellavel.utils.Array.Fill(m_enum2Area, notWalkable);
            m_enum2Area[(int)Area.Walkable] = walkable;
            m_enum2Area[(int)Area.NotWalkable] = notWalkable;
            m_enum2Area[(int)Area.LightArea] = lightArea;
            m_enum2Area[(int)Area.LightAreaExtension] = lightAreaExtension;
            m_enum2Area[(int)Area.Wall] = wall;            

            // Hero, enemy-flee and pet masks include both light areas; the enemy walking mask
            // leaves both out, and the enemy target mask keeps only the light area extension.
            heroWalkableMask = ToMask(walkable, wall, lightArea, lightAreaExtension);
            enemyWalkableMask = ToMask(walkable, wall);
            enemyFleeMask = ToMask(walkable, wall, lightArea, lightAreaExtension);
            enemyTargetMask = ToMask(walkable, wall, lightAreaExtension);
            petWalkableMask = ToMask(walkable, wall, lightArea, lightAreaExtension);            
            lightAreasMask = ToMask(lightArea);
            allLightAreasMask = ToMask(lightArea, lightAreaExtension);

            // Gets the same bits as heroWalkableMask, light areas included.
            enemyWalkableMaskNoLight = heroWalkableMask;
        }

        public static int ToMask(int area)
        {
            return (1 << area);
        }

        /// <summary>
        /// E.g. areas 0 and 3 give 1 | 8 = 9; an empty list gives 0.
        /// </summary>
        public static int ToMask(params int[] areas)
        {
            int mask = 0;
            foreach (int a in areas)
            {
                mask |= 1 << a;
            }
            return mask;
        }

        public static int ToAreaIndex(Area area)
        {
            // The enum value indexes the 32-entry table, so a value outside 0..31 throws
            // IndexOutOfRangeException.
            return m_enum2Area[(int)area];
        }

        public static int ToMask(Area area)
        {
            return (1 << ToAreaIndex(area));
        }

        public static int ToMask(params Area[] areas)
        {
            int mask = 0;
            foreach (Area a in areas)
            {                
                mask |= (1 << ToAreaIndex(a));
            }
            return mask;
        }
    }
}

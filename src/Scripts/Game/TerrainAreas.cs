/*
 * Looks up the terrain type under a world position from a packed grid serialized with the
 * component. GetTerrainType maps the position's x and z to a cell of the grid laid over
 * terrainBounds, and GetArea unpacks that cell's 2-bit value into a TerrainType.
 */
using UnityEngine;

namespace rpg
{                    
    public class TerrainAreas : MonoBehaviour
    {
        public enum TerrainType
        {
            Default,
            Swamp,
        }

        [SerializeField]
        TerrainType _TerrainType1;

        [SerializeField]
        TerrainType _TerrainType2;

        [SerializeField]
        TerrainType _TerrainType3;

        [SerializeField]
        TerrainType _TerrainType4;

        [SerializeField]
        MeshRenderer _TerrainRenderer;

        [SerializeField]
        MeshFilter _TerrainMesh;

        //-----------------------------------------------------------------------------

        [SerializeField, HideInInspector]
        byte[] areasMap;
        
        [SerializeField, HideInInspector]
        int areasMapWidth;
        
        [SerializeField, HideInInspector]
        int areasMapHeight;

        [SerializeField, HideInInspector]
        Bounds terrainBounds;

        //-----------------------------------------------------------------------------

        const float MIN_BOUND_Y_EXTENT      = 0.1F;
        const TextureFormat TEXTURE_FORMAT  = TextureFormat.ARGB32;

        const int A_BYTE = 3;
        const int R_BYTE = 0;

        /// <summary>
        /// Each cell takes 2 bits, so a byte holds 4 cells: SHIFT divides a cell index by 4 and
        /// MASK keeps the two low bits.
        /// </summary>
        const int BITS  = 2;
        const int SHIFT = 2;
        const int MASK  = 3;

        /// <summary>
        /// For width 10, x 3 and y 1, the cell index is 13, which gives byte 3 and slot 1; GetArea
        /// reads that slot from bits 2 and 3.
        /// </summary>
        byte ReadAreaByte(int x, int y, out int index, out int byteShift)
        {
            int cellIndex = (areasMapWidth * y + x);
            index   = cellIndex >> SHIFT;
            byteShift = (cellIndex - (index * 4));
            return areasMap[index];           
        }

        TerrainType GetArea(int x, int y)
        {
            int index, byteShift;
            byte b = ReadAreaByte(x, y, out index, out byteShift);
            return (TerrainType)((b >> (byteShift * BITS)) & MASK);
        }

        public TerrainType GetTerrainType(Vector3 pos)
        {
            // Positions outside the bounds, or a map shorter than width times height over 4 bytes,
            // give Default.
            if (terrainBounds.Contains(pos) == false)
                return TerrainType.Default;

            if (areasMap == null || areasMap.Length < (areasMapWidth * areasMapHeight) >> SHIFT)
                return TerrainType.Default;

            int x   = Mathf.FloorToInt(((pos.x - terrainBounds.min.x) / terrainBounds.size.x) * areasMapWidth);
            int y   = Mathf.FloorToInt(((pos.z - terrainBounds.min.z) / terrainBounds.size.z) * areasMapHeight);

            // Clamping covers a position on the maximum edge: with min 0, size 100 and width 64, x
            // = 100 maps to 64 and becomes 63.
            x   = Mathf.Clamp(x, 0, areasMapWidth - 1);
            y   = Mathf.Clamp(y, 0, areasMapHeight - 1);

            return GetArea(x, y);
        }
    }
}

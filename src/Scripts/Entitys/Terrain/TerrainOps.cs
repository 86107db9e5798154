/*
 * Raises or lowers a square block of heightmap samples around a world position, writes it back
 * into tData, and returns the edited block with its start indices. The world-to-sample mapping
 * uses Terrain.activeTerrain's transform and size, while the heights are read from and written to
 * tData.
 */
using UnityEngine;

namespace alrilix.networking
{
    public static class TerrainOps
    {
        public static float[,] Apply(TerrainData tData,
                                     Vector3 worldPos,
                                     float brushSize,
                                     byte opId,
                                     out int xStart,
                                     out int zStart)
        {
            var terrain = Terrain.activeTerrain;

            Vector3 local = worldPos - terrain.transform.position;
            float normX = local.x / terrain.terrainData.size.x;
            float normZ = local.z / terrain.terrainData.size.z;

            int res = tData.heightmapResolution;
            // Normalised position is scaled across res-1 sample intervals; for example, a
            // normalised x of 0.5 with res 513 gives cx 256.
            int cx = Mathf.RoundToInt(normX * (res - 1));
            int cz = Mathf.RoundToInt(normZ * (res - 1));
            int half = Mathf.CeilToInt(brushSize / 2f);

            xStart = Mathf.Clamp(cx - half, 0, res - 1);
            zStart = Mathf.Clamp(cz - half, 0, res - 1);
            // The side is clamped to at least 1 and so that it does not run past the far edge on
            // either axis; for example, res 513 with xStart 510 allows at most 3.
            int side = (int)Mathf.Clamp(brushSize, 1f, res - Mathf.Max(xStart, zStart));

            float[,] patch = tData.GetHeights(xStart, zStart, side, side);
            // Operation 0 raises the terrain and any other value lowers it; dividing by size.y
            // turns 0.1 world units into normalised height.
            float delta = opId == 0 ? 0.1f : -0.1f;

            for (int y = 0; y < side; ++y)
                for (int x = 0; x < side; ++x)
                {
                    patch[y, x] = Mathf.Clamp01(patch[y, x] + delta / tData.size.y);
                }


            tData.SetHeights(xStart, zStart, patch);
            return patch;
        }
    }
}

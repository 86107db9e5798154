/*
 * Keeps an object resting on the terrain surface. At Init and after every chunk change it sets its
 * Y to the terrain height under it and leaves X and Z unchanged.
 */
using alrilix.core;
using Unity.Mathematics;
using UnityEngine;

namespace alrilix.game
{
    public class StickyTerrainObserver : TerrainObserver
    {
        public override void Init(TerrainWorld terrainWorld)
        {
            base.Init(terrainWorld);
            this.SetSurfacedPos(terrainWorld.transform.position, terrainWorld.TData);
        }

        // Called when the TerrainWorld notifies us of a new chunk
        public override void OnChunkChanged(TerrainWorld terrainWorld, Vector2Int chunkCoord)
        {
            this.SetSurfacedPos(terrainWorld.transform.position, terrainWorld.TData);
        }
        private void SetSurfacedPos(Vector3 terrainPos, TerrainData tData)
        {
            // Convert world position to terrain-local coordinates
            Vector3 local = (float3)(transform.position - terrainPos) / (float3)terrainWorld.TData.size;

            // Sample the terrain height
            float y = tData.GetInterpolatedHeight(local.x, local.z) + terrainPos.y;
            // Example: an object 25 units along X on a 100-unit-wide terrain samples at 0.25. A
            // returned height of 3 on a terrain at Y 10 sets Y to 13.
            transform.position = new Vector3(transform.position.x, y, transform.position.z);
        }
    }
}

/*
 * Watches the ground under an object and reports the object as destroyed once the terrain height
 * there moves away from the object's starting height. The starting Y is read before the base
 * subscribes to chunk changes. The check runs at Init and again after every chunk change, so an
 * object that starts more than 0.1 off the surface is reported destroyed at once.
 */
using alrilix.core;
using Unity.Mathematics;
using UnityEngine;

namespace alrilix.game
{
    public class FragileTerrainObserver : TerrainObserver
    {
        private float initialY;
        public override void Init(TerrainWorld terrainWorld)
        {
            this.initialY = this.transform.position.y;
            base.Init(terrainWorld);
            this.CheckSurfacedPos(terrainWorld.transform.position, terrainWorld.TData);
        }

        public override void OnChunkChanged(TerrainWorld terrainWorld, Vector2Int chunkCoord)
        {
            this.CheckSurfacedPos(terrainWorld.transform.position, terrainWorld.TData);
        }
        private void CheckSurfacedPos(Vector3 terrainPos, TerrainData tData)
        {
            // Convert world position to terrain-local coordinates
            Vector3 local = (float3)(transform.position - terrainPos) / (float3)terrainWorld.TData.size;

            // Sample the terrain height
            float y = tData.GetInterpolatedHeight(local.x, local.z) + terrainPos.y;
            // Example: a starting Y of 5.0 and a sampled surface of 4.85 differ by 0.15, which is
            // above 0.1, so the object is reported destroyed and stops listening to chunk changes.
            if (math.abs(initialY - y) > 0.1f)
            {
                WorldObject worldObject = GetComponent<WorldObject>();
                worldObject.CallStateChanged(new WorldObjectData()
                {
                    important = true,
                    CurrentState = WorldObjectData.State.Destroyed,

                });
                if (terrainWorld != null)
                    terrainWorld.OnChunkChanged -= OnChunkChanged;
            }
        }
    }
}

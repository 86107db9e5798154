/*
 * Cuts terrain details only: around the target point snapped to a cell centre, each detail value
 * loses 5 and stays within 0..16, while heights and voxels are left as they are.
 */
using alrilix.core;
using Unity.Mathematics;
using UnityEngine;

namespace alrilix.economy
{
    [CreateAssetMenu(fileName = "Sickle", menuName = "Dacha/Sickle")]
    public class SickleItem : Item
    {
        [SerializeField] private float amount;
        [SerializeField] private float brushSize;
        [SerializeField] private float height;

        public override void Apply(UseContext context)
        {
            // Base runs first for loot and NPC contexts; a terrain context without a terrain does
            // nothing.
            base.Apply(context);
            if(!(context is TerrainContext terrainContext))
                return;
            if (terrainContext.terrain != null)
            {
                Modify(terrainContext);
            }

            
        }
        protected void Modify(TerrainContext terrainContext)
        {
            int CalcDetails(float dist, float radius, int detail) {
                return math.clamp(detail - 5, 0, 16);
            };
            var terrain = terrainContext.terrain;
            Vector3 pos = math.floor(terrainContext.targetPoint) + (float3)Vector3.one * 0.5f;
            terrain.ModifyTerrainDetails(terrainContext.brushSize * brushSize, pos, CalcDetails);
        }
    }
}

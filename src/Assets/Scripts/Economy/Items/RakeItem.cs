/*
 * Pulls terrain toward the height of the point a stroke started from, or edits a voxel block
 * beside the hit face. Both branches run if a context has both a terrain and a voxel world. Its
 * cost is how much height the stroke would take away, weighted by a Gaussian falloff from the
 * brush centre.
 */
using alrilix.core;
using Unity.Mathematics;
using UnityEngine;

namespace alrilix.economy
{
    [CreateAssetMenu(fileName = "Rake", menuName = "Dacha/Rake")]
    public class RakeItem : Item
    {
        [SerializeField] private float amount;
        [SerializeField] private float brushSize;
        [SerializeField] private float height;

        public override void Apply(UseContext context)
        {
            if (context is not TerrainContext rakeContext)
                return;

            if(rakeContext.terrain != null)
            {
                Modify(rakeContext);
            }
            if(rakeContext.voxel != null)
            {
                // Moving half a block along the normal puts the point in the cell in front of the
                // hit face rather than inside the hit block; ShovelItem moves the opposite way.
                Vector3 target = rakeContext.targetPoint
                    + Vector3.Scale(rakeContext.normal, VoxelData.BlockSize) * 0.5f;
                rakeContext.voxel.EditBlock(target, 2);
            }
        }
        protected void Modify(TerrainContext rakeContext)
        {
            var terrain = rakeContext.terrain;


            if (rakeContext.netTerrain != null)
            {
                // The networked command receives only the position, the scaled radius and 0; the
                // height lerp below runs only in the local branch.
                rakeContext.netTerrain.CmdModifyTerrain(rakeContext.targetPoint, rakeContext.brushSize * brushSize, 0);
            }
            else
            {
                terrain.ModifyTerrain(rakeContext.brushSize * brushSize, rakeContext.targetPoint,
                    (dist, radius, height) =>
                    {
                        float sourceHeight = rakeContext.sourcePoint.y;
                        // Example: sourcePoint.y 10 on a terrain 40 high gives a target of 0.25,
                        // so a sample at 0.5 with factor 0.2 becomes 0.45. The factor is the
                        // context amount times this item's amount.
                        return math.lerp(height, Mathf.Clamp01(sourceHeight / terrain.TData.size.y), rakeContext.amount * amount);
                    });
            }
        }
        public override ItemCost GetCost(UseContext context)
        {
            if (context is not TerrainContext rakeContext)
                return base.GetCost(context);

            TerrainWorld terrain = rakeContext.terrain;

            // Voxel-only use costs a fixed 0.5 time.
            if (terrain == null && rakeContext.voxel != null)
                return new ItemCost() { time = 0.5f };

            float resource = terrain.CalcCost(rakeContext.brushSize * brushSize, rakeContext.targetPoint,
                (dist, radius, height) =>
                {
                    // Gaussian with sigma at half the radius: the centre gets the full amount
                    // product, the brush edge about exp(-2), or 0.135 of it. The return is how far
                    // the sample drops, so raising gives a negative value.
                    float sigma = radius * 0.5f;
                    float weight = Mathf.Exp(-(dist * dist) / (2f * sigma * sigma)) * rakeContext.amount * amount;
                    float sourceHeight = rakeContext.sourcePoint.y;
                    return height - math.lerp(height, Mathf.Clamp01(sourceHeight / terrain.TData.size.y), weight);
                });
            return new ItemCost { time = cost.time, resources = resource };
        }
    }
}

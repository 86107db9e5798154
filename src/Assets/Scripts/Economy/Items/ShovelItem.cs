/*
 * Raises or lowers terrain and thins its details, or clears a voxel block. A local terrain takes
 * priority, and the voxel world is edited only when no terrain is set. Cost is the height change
 * under a Gaussian falloff, and finishing a use spawns particles at the target point.
 */
using Cysharp.Threading.Tasks;
using alrilix.core;
using alrilix.game;
using Unity.Mathematics;
using UnityEngine;

namespace alrilix.economy
{
    [CreateAssetMenu(fileName = "Shovel", menuName = "Dacha/Shovel")]
    public class ShovelItem : Item
    {
        [SerializeField] private float amount;
        [SerializeField] private float brushSize;
        [SerializeField] private float height;

        public override void Apply(UseContext context)
        {
            base.Apply(context);
            if(!(context is TerrainContext shovelContext))
                return;
            if (shovelContext.terrain != null)
            {
                Modify(shovelContext);
                return;
            }
            if(shovelContext.voxel != null)
            {
                VoxelWorld voxelWorld = shovelContext.voxel;

                // Moving half a block against the normal lands inside the hit block, and 0 is then
                // passed to EditBlock.
                Vector3 target = shovelContext.targetPoint
                    - Vector3.Scale(shovelContext.normal, VoxelData.BlockSize) * 0.5f;
                voxelWorld.EditBlock(target, 0);
            }

            
        }
        protected void Modify(TerrainContext shovelContext)
        {
            var terrain = shovelContext.terrain;

            float deltaHeight = shovelContext.amount * amount;

            // Snaps to the centre of the unit cell: (3.7, 1.2, -0.4) becomes (3.5, 1.5, -0.5).
            Vector3 pos = math.floor(shovelContext.targetPoint) + (float3)Vector3.one * 0.5f;

            terrain.ModifyTerrain(shovelContext.brushSize * brushSize, pos,
                (dist, radius, height) => {
                    // Every sample in the brush moves by the same step, whatever its distance from
                    // the centre. Dividing by the terrain height converts world units into
                    // normalized height: 2 over 40 gives 0.05, and a negative amount lowers the
                    // ground.
                    return height + deltaHeight / terrain.TData.size.y;
                });
            int CalcDetails(float dist, float radius, int detail) {
                // Each detail value drops by 5 and is kept within 0..16: 12 becomes 7, 3 becomes
                // 0, 25 becomes 16.
                return math.clamp(detail - 5, 0, 16);
            };
            terrain.ModifyTerrainDetails(shovelContext.brushSize * brushSize, pos, CalcDetails);
        }

        public override ItemCost GetCost(UseContext context)
        {
            if (!(context is TerrainContext shovelContext))
                return base.GetCost(context);

            TerrainWorld terrain = shovelContext.terrain;
            // Without a local terrain the cost is a fixed 0.5 time.
            if (terrain == null)
                return new ItemCost { time = 0.5f };

            float deltaHeight = shovelContext.amount * amount;

            float resource = terrain.CalcCost(shovelContext.brushSize * brushSize, shovelContext.targetPoint,
                (dist, radius, height) => {
                    float sigma = radius * 0.5f;
                    float weight = Mathf.Exp(-(dist * dist) / (2 * sigma * sigma));
                    // Cost is the clamped drop in height: raising 0.5 by 0.05 costs -0.05, while
                    // digging 0.05 from 0.02 clamps at 0 and costs only 0.02.
                    return height - Mathf.Clamp01(height + deltaHeight / terrain.TData.size.y * weight);
                });

            return new ItemCost { time = cost.time, resources = resource };
        }
        public override void OnComplite(UseContext context)
        {
            var terrainContext = context as TerrainContext;
            if (terrainContext == null)
                return;

            // Particles come from a fixed CMS key and are placed at the target point; non-terrain
            // contexts return before this.
            var particles = WorldCMS.Instance.InstantiateView<ParticlesView>(null, "8fa42a0486819764082da421c3f9c5c5");
            particles.Init(null, new WorldObjectData { position = terrainContext.targetPoint });
        }
    }
}

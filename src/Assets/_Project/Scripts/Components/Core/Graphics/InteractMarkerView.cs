/*
 * Places a marker over a terrain and feeds its material the terrain's size and current heightmap
 * texture. Init must run first: it stores the terrain, binds the material and subscribes to the
 * global heightmap-changed callback, which OnDestroy removes. Visibility toggles the child
 * MeshRenderer and resyncs heights before showing. With smoothing on, LateUpdate eases the marker
 * toward the last SetPos target.
 */
using UnityEngine;
using Unity.Mathematics;

namespace alrilix.graphics
{
    public class InteractMarkerView : core.View
    {
        [SerializeField] private Material material;
        [SerializeField] private RenderTexture heightmap;

        private Terrain terrain;
        private bool isShowed = true;
        private bool smooth;
        private Vector3 offset;
        private Vector3 pos;


        public void Init(Terrain terrain, Vector3 offset, bool smooth = false)
        {
            TerrainCallbacks.heightmapChanged += TerrainCallbacks_heightmapChanged;
            heightmap = terrain.terrainData.heightmapTexture;
            this.terrain = terrain;
            this.smooth = smooth;
            material.SetVector("_TerrainSize", terrain.terrainData.size);
            material.SetTexture("_Heightmap", heightmap);
            this.offset = offset;
            // Snaps to the whole-unit grid before adding the offset: a position of (2.7, 0.3,
            // -1.2) floors to (2, 0, -2).
            transform.position = math.floor(transform.position) + (float3)offset;
        }

        private void TerrainCallbacks_heightmapChanged(Terrain terrain, RectInt heightRegion, bool synched)
        {
            if(!isShowed && terrain != this.terrain) return;

            SyncHM();
        }

        public void ChangeVisibility(bool visibility)
        {
            switch (visibility)
            {
                case true:
                {
                    if (!isShowed)
                    {
                        Show();
                    }
                    break;
                }
                case false:
                {
                    if (isShowed)
                    {
                        Hide();
                    }
                    break;
                }
            }
        }

        private void Hide()
        {
            isShowed = false;
            GetComponentInChildren<MeshRenderer>().enabled = false;
        }

        /// <summary>
        /// Syncs before enabling the renderer so the first visible frame samples current heights.
        /// </summary>
        private void Show()
        {
            isShowed = true;
            SyncHM();
            GetComponentInChildren<MeshRenderer>().enabled = true;
        }

        /// <summary>
        /// Re-fetches the heightmap texture after syncing and rebinds it so the material reads the
        /// terrain's latest heights.
        /// </summary>
        private void SyncHM()
        {
            terrain.terrainData.SyncHeightmap();
            heightmap = terrain.terrainData.heightmapTexture;
            material.SetTexture("_Heightmap", heightmap);
        }

        private void OnDestroy()
        {
            TerrainCallbacks.heightmapChanged -= TerrainCallbacks_heightmapChanged;
        }

        public void SetPos(Vector3 pos)
        {
            this.pos = pos;
        }

        private void LateUpdate()
        {
            if (smooth)
            {
                // Moves a fraction of the way each frame: at 60 fps the factor is about 10 ×
                // 0.0167 ≈ 0.17, and at 10 fps or lower it reaches 1 and jumps straight to the
                // target.
                transform.localPosition = math.lerp(transform.position, math.floor(pos) + (float3)this.offset, Mathf.Clamp01(10 * Time.deltaTime));
            }
        }
    }
}

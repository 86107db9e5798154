/*
 * Networked terrain object whose server side edits heights and grass detail and whose clients
 * rebuild the same heights from a synced dictionary of PNG-encoded chunks. Init must run before
 * any edit: it clones the TerrainData, records the heightmap resolution in SyncVars, derives
 * chunkSize and builds a grass density texture from detail layer 0. Edits convert a world position
 * to a square heightmap patch and let a caller-supplied function reshape the cells inside the
 * brush circle. ApplyPatch then spawns TerrainChunk objects on demand and raises OnChunkChanged.
 * In OnStartClient, clients copy and apply every synced chunk, then apply each later dictionary
 * change as it arrives.
 */
using JetBrains.Annotations;
using Mirror;
using alrilix.economy;
using System;
using System.Collections.Generic;
using UnityEngine;
using Unity;
using Unity.Mathematics;
using alrilix.core;
using System.IO;

namespace alrilix.core
{
    public partial class TerrainWorld : WorldObject
    {
        /// <summary>
        /// Set to the heightmap resolution in Init on the server; both hold the same value because
        /// a terrain heightmap has a single resolution. Clients use them to size the growing
        /// texture.
        /// </summary>
        [SyncVar] int hmWidth;
        [SyncVar] int hmHeight;

        /// <summary>
        /// Prefab spawned per chunk on its first edit; it must carry a TerrainChunk component.
        /// </summary>
        [SerializeField] private GameObject chunkPrefab;
        [SerializeField] private Material detailGrass;
        [SerializeField] private Material ground;
        [SerializeField] private Texture2D grassDetailGrowing;
        [SerializeField] private Texture2D examTexture;

        [Header("Количество чанков (X × Z)")]
        public int chunksX = 16;
        public int chunksZ = 16;

        /// <summary>
        /// Synced map from "x,y" chunk key to base64 PNG heights, read by clients on start and on
        /// every change.
        /// </summary>
        public SyncDictionary<string, string> SyncedChunks = new();

        private Terrain terrain;
        private TerrainData tData;

        /// <summary>
        /// Assigned only on non-host clients in OnStartClient, so it stays null on the server.
        /// </summary>
        private TerrainHeightmapPNG heightmapPNG;
        /// <summary>
        /// Server-side registry of spawned chunk objects, filled lazily by ApplyPatch and
        /// ApplyDetailsPatch.
        /// </summary>
        private Dictionary<Vector2Int, TerrainChunk> chunksMap = new();

        /// <summary>
        /// Heightmap cells per chunk, set in Init, e.g. resolution 513 with 16 chunks gives 32;
        /// used for chunk placement and by GetChunksCoord.
        /// </summary>
        private Vector2Int chunkSize;

        public TerrainData TData=>tData;

        /// <summary>
        /// Raised with the chunk coordinate after each height patch on the server and after each
        /// synced change on clients.
        /// </summary>
        public event Action<TerrainWorld, Vector2Int> OnChunkChanged;
        
        public override void OnStartClient()
        {
            // Builds a blank growing texture when neither the inspector nor Init supplied one.
            if (grassDetailGrowing == null)
            {
                grassDetailGrowing = new Texture2D(hmWidth, hmHeight, TextureFormat.RGB24, false);
                grassDetailGrowing.wrapMode = TextureWrapMode.Clamp;
                grassDetailGrowing.filterMode = FilterMode.Bilinear;

                ground.SetTexture("_Texture2D", grassDetailGrowing);
            }
            // On a host, Init has already cloned the terrain, so only the grass material is bound.
            if (isServer)
            {
                detailGrass.SetTexture("_GrowingState", grassDetailGrowing);
            }
            else
            {
                terrain = GetComponent<Terrain>();
                // Instantiating the TerrainData makes a private copy, so height edits do not alter
                // the shared asset; the collider gets the same copy so physics matches the
                // rendered heights.
                tData = Instantiate(terrain.terrainData);
                terrain.terrainData = tData;
                GetComponent<TerrainCollider>().terrainData = tData;

                detailGrass.SetTexture("_GrowingState", grassDetailGrowing);

                heightmapPNG = new TerrainHeightmapPNG(terrain, 16, 16);
                // The synced entries are copied and applied in one pass before subscribing, so
                // later changes are applied individually on top of this initial state.
                heightmapPNG.chunkData.Chunks = new Dictionary<string, string>(SyncedChunks);
                heightmapPNG.ApplyChunksToTerrain();
                base.OnStartClient();
                SyncedChunks.OnChange += SyncedListChunkChangedHandler;
            }
        }

        protected void CallChunkChanged(Vector2Int chunkCoord)
            => OnChunkChanged?.Invoke(this, chunkCoord);

        /// <summary>
        /// Runs for every operation kind: the given key and value are decoded and written, then
        /// listeners are told which chunk changed.
        /// </summary>
        private void SyncedListChunkChangedHandler(SyncDictionary<string, string>.Operation op, string key, string base64)
        {
            heightmapPNG.ApplyChunkToTerrain(key, base64);
            CallChunkChanged(TerrainChunk.KeyToCoord(key));
        }

        public override void Init(WorldObjectData objectData)
        {
            base.Init(objectData);
            terrain = GetComponent<Terrain>();
            // The server clones the data as clients do, which keeps edits off the shared asset.
            tData = Instantiate(terrain.terrainData);
            terrain.terrainData = tData;
            GetComponent<TerrainCollider>().terrainData = tData;
            hmWidth = tData.heightmapResolution;
            hmHeight = tData.heightmapResolution;
            // Integer division, so leftover cells past chunksX × chunkSize belong to no grid
            // chunk.
            chunkSize = new Vector2Int(hmWidth / chunksX, hmHeight / chunksZ);

            grassDetailGrowing = new Texture2D(hmWidth, hmHeight, TextureFormat.RGB24, false);
            grassDetailGrowing.wrapMode = TextureWrapMode.Clamp;
            grassDetailGrowing.filterMode = FilterMode.Bilinear;

            // Detail layer 0 densities become the red channel of the growing texture, one pixel
            // per cell in row-major order with row i as z; alpha is 1 of 255.
            int[,] density = tData.GetDetailLayer(0, 0, hmWidth, hmHeight, 0);
            Color32[] pixels = new Color32[hmWidth * hmHeight];

            for (int i = 0; i < density.GetLength(0); i++)
            {
                for (int j = 0; j < density.GetLength(1); j++)
                {
                    if (i == 0)
                        pixels[j] = new Color32((byte)density[i, j], 0, 0, 1);
                    else
                        pixels[j + i * hmWidth] = new Color32((byte)density[i, j], 0, 0, 1);
                }
                pixels[i] = new Color32((byte)density[0, i], 0, 0, 1);
                pixels[i + hmWidth] = new Color32((byte)density[1, i], 0, 0, 1);
                pixels[i + hmWidth * 2] = new Color32((byte)density[2, i], 0, 0, 1);
                pixels[i + hmWidth * 3] = new Color32((byte)density[3, i], 0, 0, 1);
                pixels[i + hmWidth * 4] = new Color32((byte)density[4, i], 0, 0, 1);
            }
            // Apply uploads the pixels before the texture is bound to the ground material.
            grassDetailGrowing.SetPixels32(pixels);
            grassDetailGrowing.Apply();
            ground.SetTexture("_Texture2D", grassDetailGrowing);
        }

        private void ApplyDeltas()
        {
            heightmapPNG.LoadFromJson(Path.Combine(Application.persistentDataPath, "map.json"));

            foreach (var kv in heightmapPNG.chunkData.Chunks)
            {
            }
            
            heightmapPNG.ApplyChunksToTerrain();
        }

        /// <summary>
        /// Any client may call this because authority is not required. The server looks up the item
        /// by key and passes it a TerrainContext aimed from sourcePoint to worldPos, with brush
        /// size and amount fixed at 1.
        /// </summary>
        [Command(requiresAuthority = false)]
        public void ModifyCmd(NetworkIdentity player ,Vector3 sourcePoint, Vector3 worldPos, string itemKey)
        {
            Item itemData = WorldCMS.Instance.GetItem(itemKey);
            TerrainContext context = new TerrainContext()
            {
                terrain = this,
                sourcePoint = sourcePoint,
                targetPoint = worldPos,
                brushSize = 1,
                amount = 1,
            };
            itemData.Apply(context);
        }

        public void ModifyTerrain(float brushSize, Vector3 worldPos, Func<float, float, float, float> heightGetter)
        {
            // Converts the world point to fractional heightmap cells, e.g. a terrain at the
            // origin, 1000 wide, resolution 513: x 500 gives 0.5, which gives cell 256.
            var objectWorldPos = worldPos - terrain.transform.position;
            float normalX = objectWorldPos.x / tData.size.x;
            float normalZ = objectWorldPos.z / tData.size.z;

            float hmWorldX = normalX * (hmWidth - 1);
            float hmWorldZ = normalZ * (hmHeight - 1);


            float radius = brushSize / 2;
            // The patch starts radius cells before the centre, clamped to the map; a brush of 8 at
            // cell 256 gives radius 4, start 252 and width 8. Near an edge the start clamps to 0
            // while centerX keeps the true offset, so the circle stays on the brush point and only
            // loses the cells off the map.
            float xStart = Mathf.Clamp(hmWorldX - radius, 0, hmWidth - 1);
            float zStart = Mathf.Clamp(hmWorldZ - radius, 0, hmHeight - 1);

            float patchWidth = Mathf.Clamp(brushSize, 0, hmWidth - xStart);
            float patchHeight = Mathf.Clamp(brushSize, 0, hmHeight - zStart);

            float centerX = (hmWorldX - xStart);
            float centerZ = (hmWorldZ - zStart);

            int intPatchWidth = (int)math.ceil(patchWidth);
            int intPatchHeight = (int)math.ceil(patchHeight);

            // GetHeights returns a [z, x] array, hence the patchHeights[z, x] indexing below.
            float[,] patchHeights = tData.GetHeights((int)xStart, (int)zStart, intPatchWidth, intPatchHeight);

            for (int x = 0; x < intPatchWidth; x++)
            {
                for (int z = 0; z < intPatchHeight; z++)
                {
                    // Distance is measured to the centre shifted by half a cell. Only cells within
                    // radius go through heightGetter, which receives the distance, the radius and
                    // the current normalized height and returns the new height.
                    float distance = Vector2.Distance(new Vector2(x, z), new Vector2(centerX + 0.5f, centerZ + 0.5f));
                    if (distance <= radius)
                    {
                        patchHeights[z, x] = heightGetter.Invoke(distance, radius, patchHeights[z, x]);
                    }
                }
            }

            // The truncated integer start is what positions the patch within the chunks.
            ApplyPatch((int)xStart, (int)zStart, radius, patchHeights);
        }
        public void ModifyTerrainDetails(float brushSize, Vector3 worldPos, Func<float, float, int, int> heightGetter)
        {
            var objectWorldPos = worldPos - terrain.transform.position;
            float normalX = objectWorldPos.x / tData.size.x;
            float normalZ = objectWorldPos.z / tData.size.z;

            float hmWorldX = normalX * (hmWidth - 1);
            float hmWorldZ = normalZ * (hmHeight - 1);


            float radius = brushSize / 2;
            float xStart = Mathf.Clamp(hmWorldX - radius, 0, hmWidth - 1);
            float zStart = Mathf.Clamp(hmWorldZ - radius, 0, hmHeight - 1);

            float patchWidth = Mathf.Clamp(brushSize, 0, hmWidth - xStart);
            float patchHeight = Mathf.Clamp(brushSize, 0, hmHeight - zStart);

            float centerX = (hmWorldX - xStart);
            float centerZ = (hmWorldZ - zStart);

            int intPatchWidth = (int)math.ceil(patchWidth);
            int intPatchHeight = (int)math.ceil(patchHeight);


            // Uses the same brush geometry as ModifyTerrain, applied to the integer densities of
            // detail layer 0 at heightmap-cell coordinates.
            int[,] patchHeights = tData.GetDetailLayer((int)xStart, (int)zStart, intPatchWidth, intPatchHeight, 0);

            for (int x = 0; x < intPatchWidth; x++)
            {
                for (int z = 0; z < intPatchHeight; z++)
                {
                    float distance = Vector2.Distance(new Vector2(x, z), new Vector2(centerX + 0.5f, centerZ + 0.5f));
                    if (distance <= radius)
                    {
                        patchHeights[z, x] = heightGetter.Invoke(distance, radius, patchHeights[z, x]);
                    }
                }
            }

            ApplyDetailsPatch((int)xStart, (int)zStart, radius, patchHeights);
        }

        public float CalcCost(float brushSize, Vector3 worldPos, Func<float, float, float, float> heightGetter)
        {
            var objectWorldPos = worldPos - terrain.transform.position;
            float normalX = objectWorldPos.x / tData.size.x;
            float normalZ = objectWorldPos.z / tData.size.z;

            float hmWorldX = normalX * (hmWidth - 1);
            float hmWorldZ = normalZ * (hmHeight - 1);

            float radius = brushSize / 2;
            float xStart = Mathf.Clamp(hmWorldX - radius, 0, hmWidth - 1);
            float zStart = Mathf.Clamp(hmWorldZ - radius, 0, hmHeight - 1);

            float patchWidth = Mathf.Clamp(brushSize, 0, hmWidth - xStart);
            float patchHeight = Mathf.Clamp(brushSize, 0, hmHeight - zStart);

            float centerX = (hmWorldX - xStart);
            float centerZ = (hmWorldZ - zStart);

            // Reads the patch the same way as ModifyTerrain but never writes it; cost is the sum
            // of heightGetter results over cells inside the brush circle.
            float[,] patchHeights = tData.GetHeights((int)xStart, (int)zStart, (int)math.ceil(patchWidth), (int)math.ceil(patchHeight));
            float cost = 0;

            // World units per heightmap cell, e.g. 1000 / 512 ≈ 1.95, used only to place the debug
            // lines.
            float heightmapScale = terrain.terrainData.size.x / (terrain.terrainData.heightmapResolution - 1);
            for (int x = 0; x < patchWidth; x++)
            {
                for (int z = 0; z < patchHeight; z++)
                {
                    float distance = Vector2.Distance(new Vector2(x, z), new Vector2(centerX + 0.5f, centerZ + 0.5f));
                    if (distance <= radius)
                    {
                        cost += heightGetter.Invoke(distance, radius, patchHeights[z, x]);
                        // Each counted cell draws a black scene-view line whose length is the
                        // returned value scaled by terrain height.
                        Vector3 start = worldPos + new Vector3(x * heightmapScale, patchHeights[z, x], z * heightmapScale);
                        Vector3 end = worldPos + new Vector3(x * heightmapScale, patchHeights[z, x] + heightGetter.Invoke(distance, radius, patchHeights[z, x]) * terrain.terrainData.size.y, z * heightmapScale);
                        Debug.DrawLine(start, end, Color.black);
                    }
                }
            }

            return cost;

        }


        public void ApplyPatch(int xStart, int zStart, float radius, float[,] patchHeights)
        {
            // Получаем список чанков, которые пересекает патч
            var affectedChunks = GetChunksCoord(xStart, zStart, radius);

            // Every affected chunk receives the whole patch together with its start cell; the
            // chunk object is spawned first if this is that chunk's first edit.
            foreach (var chunkCoord in affectedChunks)
            {
                if (!chunksMap.ContainsKey(chunkCoord))
                {
                    // Position is chunk coordinate × chunkSize, in heightmap-cell units.
                    Vector3 chunkWorldPos = new Vector3(chunkCoord.x * chunkSize.x, 0, chunkCoord.y * chunkSize.y);
                    GameObject newChunk = Instantiate(chunkPrefab, chunkWorldPos, Quaternion.identity);

                    // NetworkServer.Spawn makes the new chunk object exist on clients as well.
                    NetworkServer.Spawn(newChunk);

                    TerrainChunk tChunk = newChunk.GetComponent<TerrainChunk>();
                    tChunk.Init(terrain, new Vector2Int(chunkCoord.x, chunkCoord.y), chunkSize);
                    newChunk.name = $"{chunkCoord.x},{chunkCoord.y}";

                    tChunk.ApplyPatch(new Vector2Int(xStart, zStart), patchHeights);
                    chunksMap[chunkCoord] = tChunk;
                }
                else
                {
                    chunksMap[chunkCoord].ApplyPatch(new Vector2Int(xStart, zStart), patchHeights);
                }
                // Raised for every affected chunk, whether new or existing.
                CallChunkChanged(chunkCoord);
            }
        }

        public void ApplyDetailsPatch(int xStart, int zStart, float radius, int[,] patch)
        {
            // Получаем список чанков, которые пересекает патч
            var affectedChunks = GetChunksCoord(xStart, zStart, radius);

            // Same spawn-on-demand routing as ApplyPatch, but for detail densities and without
            // raising OnChunkChanged.
            foreach (var chunkCoord in affectedChunks)
            {
                if (!chunksMap.ContainsKey(chunkCoord))
                {
                    Vector3 chunkWorldPos = new Vector3(chunkCoord.x * chunkSize.x, 0, chunkCoord.y * chunkSize.y);
                    GameObject newChunk = Instantiate(chunkPrefab, chunkWorldPos, Quaternion.identity);

                    NetworkServer.Spawn(newChunk);

                    TerrainChunk tChunk = newChunk.GetComponent<TerrainChunk>();
                    tChunk.Init(terrain, new Vector2Int(chunkCoord.x, chunkCoord.y), chunkSize);
                    newChunk.name = $"{chunkCoord.x},{chunkCoord.y}";

                    tChunk.ApplyDetailsPatch(new Vector2Int(xStart, zStart), patch);
                    chunksMap[chunkCoord] = tChunk;
                }
                else
                {
                    chunksMap[chunkCoord].ApplyDetailsPatch(new Vector2Int(xStart, zStart), patch);
                }
            }
        }

        /// <summary>
        /// Same range logic as TerrainHeightmapPNG.GetChunksCoord but using the cached chunkSize;
        /// e.g. chunkSize 32, xStart 30, radius 4 covers cells 30..38, which are chunks 0..1 in x.
        /// </summary>
        public List<Vector2Int> GetChunksCoord(int xStart, int zStart, float radius)
        {
            List<Vector2Int> coords = new();

            int res = terrain.terrainData.heightmapResolution;

            // расчёт диапазона чанков в разрешении heightmap
            int x0 = Mathf.Max(0, Mathf.FloorToInt(xStart));
            int x1 = Mathf.Min(res - 1, Mathf.CeilToInt(xStart + radius * 2));
            int z0 = Mathf.Max(0, Mathf.FloorToInt(zStart));
            int z1 = Mathf.Min(res - 1, Mathf.CeilToInt(zStart + radius * 2));

            // конвертируем в координаты чанков (по размерным функциям chunk)
            int cx0 = x0 / chunkSize.x;
            int cx1 = x1 / chunkSize.x;
            int cz0 = z0 / chunkSize.y;
            int cz1 = z1 / chunkSize.y;

            // теперь перебираем все чанки в найденном прямоугольнике
            for (int cz = cz0; cz <= cz1; cz++)
            {
                for (int cx = cx0; cx <= cx1; cx++)
                {
                    // сам чанк может частично выходить за границы heightmap (до res)
                    if (cx >= 0 && cx < chunksX && cz >= 0 && cz < chunksZ)
                        coords.Add(new Vector2Int(cx, cz));
                }
            }

            return coords;
        }

        /// <summary>
        /// Copies the whole patch texture into the growing texture with its corner at (x, y) in mip
        /// 0, then uploads it without rebuilding mipmaps so materials using it see the change.
        /// </summary>
        public void SetGrowingPatch(int x, int y, Texture2D patch)
        {
            grassDetailGrowing.CopyPixels(patch, 0, 0, 0, 0, patch.width, patch.height, 0, x, y);
            grassDetailGrowing.Apply(updateMipmaps: false);
        }

        private void OnDrawGizmos()
        {
            // Draws stored chunk boxes only where heightmapPNG exists, which is on non-host
            // clients.
            if (heightmapPNG == null) return;
            heightmapPNG.DrawGizmos();
        }
    }
}

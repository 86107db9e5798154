/*
 * Networked terrain whose heightmap edits are replicated as PNG-encoded chunks in a Mirror
 * SyncDictionary. Any client can call CmdModifyTerrain, because it requires no authority. The
 * server applies the brush, then re-encodes each whole chunk of the 16×16 grid that the stroke
 * touched. Each change the dictionary reports is decoded and written into the local TerrainData.
 * The server fills the dictionary from map.json on start and writes it back to that file on stop.
 */
using System.IO;
using UnityEngine;
using Mirror;

namespace alrilix.networking
{
    public partial class TerrainWorld : alrilix.core.WorldObject
    {
        [Header("Высота кисти по умолчанию")] 
        [SerializeField] private float defaultBrush = 4f;
        public readonly SyncChunkDict syncedChunks = new SyncChunkDict();
        private Terrain terrain;
        private TerrainData tData;
        private TerrainHeightmapPNG heightmapPNG;
        private Vector2Int chunkSize;

        private void Awake()
        {
            terrain = GetComponent<Terrain>();
            // Edits go to a copy rather than the shared asset, and the collider is given the same
            // copy so physics matches the visible heights.
            tData = Instantiate(terrain.terrainData);
            terrain.terrainData = tData;
            GetComponent<TerrainCollider>().terrainData = tData;
            heightmapPNG = new TerrainHeightmapPNG(terrain, 16, 16);

            chunkSize = heightmapPNG.GetChunkSize();
            // The handler is subscribed in Awake, before any networking callbacks run.
            syncedChunks.OnChange += OnChunkChanged;
        }

        public override void OnStartServer()
        {
            base.OnStartServer();
            string path = Path.Combine(Application.persistentDataPath, "map.json");
            if (!File.Exists(path)) return;

            heightmapPNG.LoadFromJson(path);
            // Writing each loaded chunk into the synced dictionary is what replicates the saved
            // map to clients.
            foreach (var kv in heightmapPNG.chunkData.Chunks)
                syncedChunks[kv.Key] = kv.Value;
        }

        public override void OnStopServer()
        {
            base.OnStopServer();
            // The dictionary becomes the only source for the saved file, so keys loaded earlier
            // but no longer synced are dropped.
            heightmapPNG.chunkData.Chunks.Clear();
            foreach (var kv in syncedChunks)
                heightmapPNG.chunkData.Chunks[kv.Key] = kv.Value;
            string path = Path.Combine(Application.persistentDataPath, "map.json");
            heightmapPNG.SaveToJson(path);
        }


        private void ApplyChunkLocal(string key, string base64)
        {
            Vector2Int c = ParseKey(key);              // статический хелпер ниже
            float[,] patch = TerrainHeightmapPNG.Decode(base64);
            // The chunk's first sample is its index times the chunk size; the patch dimensions
            // come from the decoded PNG.
            tData.SetHeights(c.x * chunkSize.x, c.y * chunkSize.y, patch);
        }

        private void OnChunkChanged(SyncChunkDict.Operation op, string key, string base64) => ApplyChunkLocal(key, base64);

        private static Vector2Int ParseKey(string key)
        {
            string[] p = key.Split(',');
            return new Vector2Int(int.Parse(p[0]), int.Parse(p[1]));
        }
        
        #region RPC
        [Command(requiresAuthority = false)]
        public void CmdModifyTerrain(Vector3 worldPos,
                                     float   brushSize,
                                     byte    operationId)
        {
            // 1. Применяем на сервере
            float[,] patch = TerrainOps.Apply(tData, worldPos, brushSize, operationId, out int xStart, out int zStart);
            
            // 2. Кладём в syncDictionary каждый задетый чанк целиком
            int res = tData.heightmapResolution, side = patch.GetLength(0);
            // Walks every chunk index the patch overlaps; for example, xStart 30, side 4 and
            // 32-sample chunks give cx 0 and 1.
            for (int cz = zStart / chunkSize.y; cz <= (zStart + side - 1) / chunkSize.y; cz++)
                for (int cx = xStart / chunkSize.x; cx <= (xStart + side - 1) / chunkSize.x; cx++)
                {
                    int x0 = cx * chunkSize.x, z0 = cz * chunkSize.y;
                    string key = $"{cx},{cz}";
                    Debug.Log(key);
                    // Whole chunks are re-read from tData so unchanged neighbour samples are
                    // included; with res 513 the chunk at index 16 is clipped to one sample wide.
                    syncedChunks[key] = TerrainHeightmapPNG.Encode(tData.GetHeights(x0, z0, Mathf.Min(chunkSize.x, res - x0), Mathf.Min(chunkSize.y, res - z0)));
                }
        }
        #endregion
    }
}

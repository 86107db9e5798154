/*
 * Stores terrain heightmap patches per chunk as base64 PNG strings and writes them back into a
 * Unity Terrain. SaveHeightmapPatch maps a patch to the chunk that holds its start cell.
 * HeightmapChunkData.AddChunk packs each clamped height's 32 bits into one RGBA pixel before PNG
 * encoding, and Decode reverses this. The chunk dictionary can be saved to or loaded from JSON,
 * then applied all at once with ApplyChunksToTerrain or one key at a time with
 * ApplyChunkToTerrain. Chunk size is the terrain's heightmap resolution divided by chunksX and
 * chunksZ, so terrain must be set before any coordinate or apply call.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace alrilix.core
{
    [Serializable]
    public class TerrainHeightmapPNG
    {
        /// <summary>
        /// Marked NonSerialized so serialization skips the scene reference; the constructor sets
        /// it.
        /// </summary>
        [NonSerialized, Header("Ссылка на Terrain")]
        public Terrain terrain;

        [Header("Количество чанков (X × Z)")]
        public int chunksX = 4;
        public int chunksZ = 4;
        /// <summary>
        /// Holds the encoded chunks keyed "x,y"; LoadFromJson replaces this instance with the
        /// parsed one.
        /// </summary>
        public HeightmapChunkData chunkData = new();

        public TerrainHeightmapPNG(Terrain terrain, int chunksX, int chunksZ)
        {
            this.terrain = terrain;
            this.chunksX = chunksX;
            this.chunksZ = chunksZ;
        }

        /// <summary>
        /// Cells per chunk by integer division, e.g. resolution 513 with 4×4 chunks gives 128×128,
        /// so the last row and column (index 512) fall in chunk 4, outside the grid.
        /// </summary>
        public Vector2Int GetChunkSize()
        {
            int res = terrain.terrainData.heightmapResolution;
            return new Vector2Int(res / chunksX, res / chunksZ);
        }
        /// <summary>
        /// Chunk that holds a heightmap cell, e.g. cell (300, 100) with size 128 gives (2, 0);
        /// there is no bounds check.
        /// </summary>
        public Vector2Int GetChunkCoord(int xStart, int zStart)
        {
            var chunk = GetChunkSize();
            return new Vector2Int(
                xStart / chunk.x,
                zStart / chunk.y
            );
        }

        /// <summary>
        /// Lists grid chunks overlapped by the square from (xStart, zStart) spanning 2·radius
        /// cells, clipped first to the heightmap and then to chunksX × chunksZ. E.g. size 128,
        /// xStart 120, radius 5: cells 120..130 give chunks 0..1 in x.
        /// </summary>
        public List<Vector2Int> GetChunksCoord(int xStart, int zStart, float radius)
        {
            List<Vector2Int> coords = new();

            var chunk = GetChunkSize();
            int res = terrain.terrainData.heightmapResolution;

            // расчёт диапазона чанков в разрешении heightmap
            int x0 = Mathf.Max(0, Mathf.FloorToInt(xStart));
            int x1 = Mathf.Min(res - 1, Mathf.CeilToInt(xStart + radius * 2));
            int z0 = Mathf.Max(0, Mathf.FloorToInt(zStart));
            int z1 = Mathf.Min(res - 1, Mathf.CeilToInt(zStart + radius * 2));

            // конвертируем в координаты чанков (по размерным функциям chunk)
            int cx0 = x0 / chunk.x;
            int cx1 = x1 / chunk.x;
            int cz0 = z0 / chunk.y;
            int cz1 = z1 / chunk.y;

            // теперь перебираем все чанки в найденном прямоугольнике
            for (int cz = cz0; cz <= cz1; cz++)
            {
                for (int cx = cx0; cx <= cx1; cx++)
                {
                    // сам чанк может частично выходить за границы heightmap (до res)
                    if (cx >= 0 && cx < chunksX && cz >= 0 && cz < chunksZ)
                    { coords.Add(new Vector2Int(cx, cz)); }
                }
            }

            return coords;
        }

        private bool CircleIntersectsAABB(Vector2 center, float radius, Rect rect)
        {
            // ближайшая точка прямоугольника относительно центра круга
            float clampedX = Mathf.Clamp(center.x, rect.xMin, rect.xMax);
            float clampedY = Mathf.Clamp(center.y, rect.yMin, rect.yMax);

            float dx = center.x - clampedX;
            float dy = center.y - clampedY;

            return (dx * dx + dy * dy) <= radius * radius;
        }

        // Сохранить патч в словарь чанков по ключу
        public (string key, string encodedPng) SaveHeightmapPatch(int xStart, int zStart, float[,] patchHeights)
        {
            // The whole patch is stored under the chunk containing its start cell, even if it
            // spills into neighbours, and any existing entry for that chunk is replaced; the
            // stored key and base64 string are returned.
            Vector2Int coord = GetChunkCoord(xStart, zStart);
            return chunkData.AddChunk(coord, patchHeights);
        }

        public void SaveToJson(string path)
        {
            // Only the chunk dictionary is written, and an existing file at path is overwritten.
            var json = JsonConvert.SerializeObject(chunkData, Formatting.Indented);
            System.IO.File.WriteAllText(path, json);
        }

        public HeightmapChunkData LoadFromJson(string path)
        {
            // A missing file returns a fresh empty object and leaves chunkData as it was; on
            // success chunkData is replaced by the parsed data.
            if (!System.IO.File.Exists(path))
            {
                Debug.LogError($"File not found: {path}");
                return new HeightmapChunkData();
            }

            string json = System.IO.File.ReadAllText(path);
            chunkData = JsonConvert.DeserializeObject<HeightmapChunkData>(json);
            Debug.Log($"Heightmap chunk data loaded from JSON: {path}");
            return chunkData;
        }

        // Применить все загруженные патчи ко всей карте
        public void ApplyChunksToTerrain()
        {
            TerrainData tData = terrain.terrainData;
            int res = tData.heightmapResolution;
            // Reads the full heightmap once, patches it in memory and writes it back with a single
            // SetHeights, rather than one call per chunk.
            var allHeights = tData.GetHeights(0, 0, res, res);

            Vector2Int chunkSize = GetChunkSize();

            foreach (var kv in chunkData.Chunks)
            {
                // key формат "x,y"
                var parts = kv.Key.Split(',');
                // Keys that are not two integers are skipped without logging.
                if (parts.Length != 2) continue;
                if (!int.TryParse(parts[0], out int x)) continue;
                if (!int.TryParse(parts[1], out int y)) continue;

                // Patch rows run along z and columns along x, matching the [z, x] layout of
                // GetHeights; e.g. chunk "2,1" with size 128 starts at x 256, z 128. Where patches
                // overlap, the one enumerated later wins.
                if (chunkData.TryGetChunk(new Vector2Int(x, y), out float[,] patch))
                {
                    int patchRows = patch.GetLength(0);
                    int patchCols = patch.GetLength(1);

                    int xStart = x * chunkSize.x;
                    int zStart = y * chunkSize.y;

                    for (int i = 0; i < patchRows; i++)
                    {
                        int destZ = zStart + i;
                        for (int j = 0; j < patchCols; j++)
                        {
                            int destX = xStart + j;
                            // Cells past the heightmap edge are dropped, so a patch wider than the
                            // space left is clipped.
                            if (destX >= res || destZ >= res) continue;
                            allHeights[destZ, destX] = patch[i, j];
                        }
                    }
                }
            }

            tData.SetHeights(0, 0, allHeights);
            Debug.Log("Applied all loaded chunks to terrain.");
        }

        public void ApplyChunkToTerrain(string key, string base64)
        {
            // Парсим ключ в координаты чанка
            var parts = key.Split(',');
            // Malformed keys and PNG data that fails to load are ignored without logging; text
            // that is not valid base64 makes Convert.FromBase64String throw instead.
            if (parts.Length != 2) return;
            if (!int.TryParse(parts[0], out int x)) return;
            if (!int.TryParse(parts[1], out int y)) return;
            Vector2Int coord = new(x, y);

            if (!HeightmapChunkData.Decode(base64, out float[,] patch)) return;
            ApplyChunkToTerrain(coord, patch);
        }

        public void ApplyChunkToTerrain(Vector2Int chunkCoord, float[,] patch)
        {
            // Только один чанк
            int x = chunkCoord.x;
            int y = chunkCoord.y;
            Vector2Int chunkSize = GetChunkSize();

            TerrainData tData = terrain.terrainData;

            // The patch's first cell lands at the chunk origin (chunk coordinate × chunk size);
            // SetHeights takes the x base then the y base, and the patch rows are z.
            int xStart = x * chunkSize.x;
            int zStart = y * chunkSize.y;

            tData.SetHeights(xStart, zStart, patch);
        }

        public void DrawGizmos()
        {
            foreach (var kv in chunkData.Chunks)
            {
                // key формат "x,y"
                var parts = kv.Key.Split(',');
                if (parts.Length != 2) continue;
                if (!int.TryParse(parts[0], out int x)) continue;
                if (!int.TryParse(parts[1], out int y)) continue;
                // Each stored chunk is drawn as a wire box one chunk wide in world units and 15
                // units tall, centred at height 0 and measured from the world origin.
                Vector3 chunkWorldSize = new(terrain.terrainData.size.x / chunksX, 15, terrain.terrainData.size.z / chunksZ);
                Gizmos.DrawWireCube(new Vector3(x * chunkWorldSize.x, -7.5f, y * chunkWorldSize.z) + chunkWorldSize / 2f, chunkWorldSize);
            }
        }

        /// <summary>
        /// Serializable holder that maps "x,y" chunk keys to base64 PNG strings and provides the
        /// float-to-pixel codec.
        /// </summary>
        [Serializable]
        public class HeightmapChunkData
        {
            public Dictionary<string, string> Chunks = new();

            public (string, string) AddChunk(Vector2Int coord, float[,] data)
            {
                int height = data.GetLength(0);
                int width = data.GetLength(1);
                // The texture is width × height, so array row y becomes texture row y; without
                // mipmaps the pixel data stays exact.
                Texture2D tex = new Texture2D(width, height, TextureFormat.RGBA32, false);

                Color32[] colors = new Color32[width * height];
                for (int y = 0; y < height; y++)
                {
                    for (int x = 0; x < width; x++)
                    {
                        // Each height is clamped to 0..1 and its raw 32 bits are split into R
                        // (high byte) through A (low byte), so the four 8-bit PNG channels hold
                        // the float exactly.
                        uint pixVal = FloatToUInt32(Mathf.Clamp01(data[y, x]));
                        byte r = (byte)((pixVal >> 24) & 0xFF);
                        byte g = (byte)((pixVal >> 16) & 0xFF);
                        byte b = (byte)((pixVal >> 8) & 0xFF);
                        byte a = (byte)(pixVal & 0xFF);
                        colors[y * width + x] = new Color32(r, g, b, a);
                    }
                }
                tex.SetPixels32(colors);
                tex.Apply();

                byte[] png = tex.EncodeToPNG();
                // The temporary texture is destroyed once its PNG bytes have been taken.
                UnityEngine.Object.Destroy(tex);

                string key = $"{coord.x},{coord.y}";
                string base64 = Convert.ToBase64String(png);

                // Indexer assignment replaces any earlier patch for the same chunk.
                Chunks[key] = base64;
                return (key, base64);
            }

            /// <summary>
            /// Reinterprets the float's bytes in memory order as a uint, which gives its IEEE bit
            /// pattern on little-endian platforms, e.g. 1.0f becomes 0x3F800000.
            /// </summary>
            public static uint FloatToUInt32(float value)
            {
                // Конвертируем float [0..1] в uint 32 бит
                byte[] bytes = new byte[4];
                Buffer.BlockCopy(new float[] { value }, 0, bytes, 0, 4);
                return (uint)(bytes[0] | (bytes[1] << 8) | (bytes[2] << 16) | (bytes[3] << 24));
            }

            /// <summary>
            /// Fails when the key is absent or the PNG does not load, and result is then null.
            /// </summary>
            public bool TryGetChunk(Vector2Int coord, out float[,] result)
            {
                string key = $"{coord.x},{coord.y}";
                result = null;
                if (!Chunks.TryGetValue(key, out string base64)) return false;
                if (!Decode(base64, out result)) return false;
                return true;
            }

            public static bool Decode(string base64, out float[,] result)
            {
                byte[] png = Convert.FromBase64String(base64);
                // The 2×2 size is a placeholder: LoadImage resizes the texture to the PNG's
                // dimensions, which then set the result's [height, width] shape.
                Texture2D tex = new(2, 2, TextureFormat.RGBA32, false);
                result = null;
                if (!tex.LoadImage(png)) { UnityEngine.Object.Destroy(tex); return false; }

                int width = tex.width;
                int height = tex.height;
                result = new float[height, width];

                Color32[] colors = tex.GetPixels32();
                for (int y = 0; y < height; y++)
                {
                    for (int x = 0; x < width; x++)
                    {
                        Color32 c = colors[y * width + x];
                        float val = BytesToFloat(c.r,c.g,c.b,c.a);
                        result[y, x] = val;
                    }
                }
                UnityEngine.Object.Destroy(tex);
                return true;
            }

            /// <summary>
            /// Rebuilds the float from the pixel bytes in the reverse of AddChunk's split, with A
            /// as the lowest byte, using the same memory-order copy as FloatToUInt32 so the round
            /// trip matches.
            /// </summary>
            private static float BytesToFloat(byte r, byte g, byte b, byte a)
            {
                byte[] bytes = new byte[] { a, b, g, r};
                float[] f = new float[1];
                Buffer.BlockCopy(bytes, 0, f, 0, 4);
                return f[0];
            }
        }
    }
}

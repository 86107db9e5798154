/*
 * Stores heightmap patches as Base64 PNG strings keyed by "cx,cz" chunk coordinates, and persists
 * that map as JSON. Each height is clamped to 0..1, and its IEEE-754 bit pattern is split across
 * the four RGBA bytes of one pixel. Decode reassembles the bytes in the same order, so a value
 * survives the lossless PNG round trip bit for bit. SaveHeightmapPatch builds keys from the chunk
 * grid that GetChunkSize derives. DrawGizmos parses those same keys back into chunk indices to
 * outline stored chunks.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using Newtonsoft.Json;

namespace alrilix.networking
{
    [Serializable]
    public class TerrainHeightmapPNG
    {
        [Serializable]
        public class HeightmapChunkData
        {
            public Dictionary<string, string> Chunks = new Dictionary<string, string>();
        }

        public Terrain terrain;
        public int chunksX;
        public int chunksZ;

        public HeightmapChunkData chunkData = new HeightmapChunkData();

        public TerrainHeightmapPNG(Terrain terrain, int chunksX, int chunksZ)
        {
            this.terrain = terrain;
            this.chunksX = chunksX;
            this.chunksZ = chunksZ;
        }

        public Vector2Int GetChunkSize()
        {
            int h = terrain.terrainData.heightmapResolution;
            // Integer division, so any remainder samples fall past the last full chunk; for
            // example, a resolution of 513 with 16 chunks gives 32 samples per chunk, covering
            // only 512 of them.
            return new Vector2Int(h / chunksX, h / chunksZ);
        }

        public Vector2Int GetChunkCoord(Vector3 worldPos)
        {
            Vector3 localPos = worldPos - terrain.transform.position;
            // Clamping maps positions outside the terrain to its edges; a position on or past the
            // far edge yields index chunksX (or chunksZ), one past the last chunk.
            float normX = Mathf.Clamp01(localPos.x / terrain.terrainData.size.x);
            float normZ = Mathf.Clamp01(localPos.z / terrain.terrainData.size.z);
            return new Vector2Int(Mathf.FloorToInt(normX * chunksX), Mathf.FloorToInt(normZ * chunksZ));
        }

        #region Encode / Decode
        public static string Encode(float[,] data)
        {
            int height = data.GetLength(0);
            int width = data.GetLength(1);

            // Rows of the array become texture rows and columns become texture columns, so
            // pixels[y * width + x] mirrors data[y, x].
            Texture2D tex = new Texture2D(width, height, TextureFormat.RGBA32, false);
            Color32[] pixels = new Color32[width * height];

            for (int y = 0; y < height; y++)
            {
                for (int x = 0; x < width; x++)
                {
                    // Heights are clamped before encoding, so anything outside 0..1 is stored as 0
                    // or 1.
                    uint raw = FloatToUInt32(Mathf.Clamp01(data[y, x]));

                    // The most significant byte goes to red and the least to alpha; for example,
                    // 1.0f has bits 0x3F800000, giving r=0x3F, g=0x80, b=0, a=0.
                    byte r = (byte)((raw >> 24) & 255);
                    byte g = (byte)((raw >> 16) & 255);
                    byte b = (byte)((raw >> 8) & 255);
                    byte a = (byte)(raw & 255);

                    pixels[y * width + x] = new Color32(r, g, b, a);
                }
            }

            tex.SetPixels32(pixels);
            tex.Apply();

            byte[] png = tex.EncodeToPNG();
            string b64 = Convert.ToBase64String(png);

            // The temporary texture is released once the PNG bytes have been extracted; only the
            // Base64 string is kept.
            UnityEngine.Object.Destroy(tex);
            return b64;
        }

        public static float[,] Decode(string base64)
        {
            byte[] pngData = Convert.FromBase64String(base64);

            // The 2x2 size is only a placeholder: LoadImage resizes the texture to the PNG's own
            // dimensions.
            Texture2D tex = new Texture2D(2, 2, TextureFormat.RGBA32, false);
            tex.LoadImage(pngData);

            int width = tex.width;
            int height = tex.height;

            float[,] data = new float[height, width];
            Color32[] pixels = tex.GetPixels32();

            for (int y = 0; y < height; y++)
            {
                for (int x = 0; x < width; x++)
                {
                    Color32 p = pixels[y * width + x];
                    data[y, x] = BytesToFloat(p.r, p.g, p.b, p.a);
                }
            }

            UnityEngine.Object.Destroy(tex);
            return data;
        }
        #endregion

        public void SaveHeightmapPatch(int xStart, int zStart, float[,] patch)
        {
            // The start indices are integer-divided by the chunk size, so the key names the chunk
            // containing the patch's first sample; for example, xStart 40 with 32-sample chunks
            // gives cx 1.
            string key = $"{xStart / GetChunkSize().x},{zStart / GetChunkSize().y}";
            chunkData.Chunks[key] = Encode(patch);
        }

        #region JSON
        public void SaveToJson(string path)
        {
            File.WriteAllText(path, JsonConvert.SerializeObject(chunkData, Formatting.Indented));
        }

        public void LoadFromJson(string path)
        {
            if (!File.Exists(path))
                return;

            // Replaces chunkData wholesale rather than merging; if the file is missing, the
            // current data stays untouched.
            chunkData = JsonConvert.DeserializeObject<HeightmapChunkData>(File.ReadAllText(path));
        }
        #endregion

        #region Float ↔ UInt32  (IEEE-754)
        public static uint FloatToUInt32(float value)
        {
            byte[] raw = new byte[4];
            Buffer.BlockCopy(new float[] { value }, 0, raw, 0, 4);
            // Rebuilds the integer with raw[0] as the low byte; on a little-endian host this
            // equals the float's IEEE-754 bit pattern.
            return (uint)(raw[0] | (raw[1] << 8) | (raw[2] << 16) | (raw[3] << 24));
        }

        private static float BytesToFloat(byte r, byte g, byte b, byte a)
        {
            // Reverses Encode's split: alpha held the lowest byte, so it goes first, ending with
            // red.
            byte[] data = new byte[4] { a, b, g, r };
            float[] result = new float[1];
            Buffer.BlockCopy(data, 0, result, 0, 4);
            return result[0];
        }
        #endregion

        #region Gizmos 
        public void DrawGizmos()
        {
            if (terrain == null) return;
            // One chunk's footprint in world units; the 0.3 height only gives the wire box a thin
            // visible slab.
            Vector3 chunkSizeWorld = new Vector3(
                terrain.terrainData.size.x / chunksX,
                0.3f,
                terrain.terrainData.size.z / chunksZ);

            Gizmos.color = Color.yellow;

            foreach (string key in chunkData.Chunks.Keys)
            {
                string[] coords = key.Split(',');
                int cx = int.Parse(coords[0]);
                int cz = int.Parse(coords[1]);

                // Centres each box on its chunk, with the slab sitting just below the terrain's
                // origin height.
                Vector3 center = terrain.transform.position +
                                 new Vector3((cx + .5f) * chunkSizeWorld.x,
                                             -chunkSizeWorld.y * .5f,
                                             (cz + .5f) * chunkSizeWorld.z);

                Gizmos.DrawWireCube(center, chunkSizeWorld);
            }
        }
        #endregion
    }
}

/*
 * Keeps one square chunk of a shared terrain in sync between server and clients by holding its
 * heightmap and first detail layer as base64 PNG strings in SyncVars. On the server, Init records
 * the chunk's grid coordinate and size, then starts a loop that grows detail at random high cells.
 * Each patch method writes to the terrain, reads this chunk's region back and re-encodes it. On
 * clients, the SyncVar hooks decode those strings and write them into the Terrain found through
 * the synced NetworkIdentity.
 */
using System;
using System.Buffers;
using Cysharp.Threading.Tasks;
using Mirror;
using alrilix.core;
using UnityEngine;

namespace alrilix.core
{
    public class TerrainChunk : NetworkBehaviour
    {
        /// <summary>
        /// Ceiling for a grown detail cell's density; it is well under 255, so grown values fit the
        /// byte cast in the detail encoder.
        /// </summary>
        int maxVal = 16;

        /// <summary>
        /// Clients receive the terrain as its NetworkIdentity, and the hook takes the Terrain
        /// component from that object.
        /// </summary>
        [SyncVar(hook = nameof(TerrainChanged))]
        private NetworkIdentity clientTerrain;

        [SerializeField] private Terrain terrain;
        /// <summary>
        /// Chunk size in cells; the chunk's origin is coord * size, e.g. coord (2,1) with size
        /// (32,32) starts at cell (64,32).
        /// </summary>
        [SyncVar] private Vector2Int size;
        [SyncVar] private Vector2Int coord;

        [SyncVar(hook = nameof(SetHeights))]
        string base64heights;

        [SyncVar(hook = nameof(SetDetails))]
        private string base64details;

        [SerializeField] private Texture2D detailTexture;

        private void TerrainChanged(NetworkIdentity oldValue, NetworkIdentity newValue)
        {
            terrain = newValue.GetComponent<Terrain>();
        }

        [Server]
        public void Init(Terrain terrain, Vector2Int coord, Vector2Int size)
        {
            this.size = size;
            this.terrain = terrain;
            this.coord = coord;
            clientTerrain = terrain.GetComponent<NetworkIdentity>();
            Growing().Forget();
        }

        async UniTask Growing()
        {
            // Unity's overloaded null check turns true once the component is destroyed, which ends
            // the loop.
            while (this != null)
            {
                var r = new Vector2Int(UnityEngine.Random.Range(0, size.x), UnityEngine.Random.Range(0, size.y));
                int x = r.x;
                int y = r.y;
                // Only cells whose height is above 4.7 grow, and a disabled component skips growth
                // but keeps looping; GetHeight takes absolute heightmap indices, hence the chunk
                // offset.
                if (enabled && terrain.terrainData.GetHeight(x + coord.x * size.x, y + coord.y * size.y) > 4.7f)
                {
                    var data = terrain.terrainData.GetDetailLayer(coord.x * size.x, coord.y * size.y, size.x, size.y, 0);
                    data[y, x] = Mathf.Min(data[y, x] + 1, maxVal);
                    ApplyDetailsPatch(coord * size, data);
                }

                await UniTask.WaitForSeconds(0.25f);
            }
        }

        [Server]
        public void ApplyPatch(Vector2Int worldStart, float[,] patch)
        {
            // The patch may lie anywhere on the terrain, but only this chunk's own region is
            // re-read and synced afterwards.
            terrain.terrainData.SetHeights(worldStart.x, worldStart.y, patch);
            var data = terrain.terrainData.GetHeights(coord.x * size.x, coord.y * size.y, size.x, size.y);
            base64heights = Encode(data);
        }

        [Server]
        public void ApplyDetailsPatch(Vector2Int worldStart, int[,] patch)
        {
            terrain.terrainData.SetDetailLayer(worldStart, 0, patch);
            var data = terrain.terrainData.GetDetailLayer(coord.x * size.x, coord.y * size.y, size.x, size.y, 0);
            base64details = Encode(data, 0);
        }

        public void LoadHeights(string base64)
        {
            float[,] heights;
            // Bytes that don't load as an image leave the terrain unchanged, while malformed
            // base64 throws inside Decode.
            if (Decode(base64, out heights))
                terrain.terrainData.SetHeights(coord.x * size.x, coord.y * size.y, heights);
        }

        public void LoadDetails(string base64)
        {
            int[,] details;
            if (Decode(base64, out details))
            {
                terrain.terrainData.SetDetailLayer(coord * size, 0, details);
                // Hands the texture that Decode just filled with this chunk's detail image,
                // together with the chunk origin, to the world component.
                terrain.GetComponent<TerrainWorld>().SetGrowingPatch(coord.x * size.x, coord.y * size.y, detailTexture);
            }
        }

        void SetHeights(string oldValue, string newValue)
        {
            LoadHeights(newValue);
        }

        void SetDetails(string oldValue, string newValue)
        {
            LoadDetails(newValue);
        }

        #region Serialization
        /// <summary>
        /// Stores each height's raw float bits in one RGBA pixel, with red holding the most
        /// significant byte; heights outside 0..1 are clamped first.
        /// </summary>
        public static string Encode(float[,] data)
        {
            var (w, h) = (data.GetLength(0), data.GetLength(1));
            // Texture width is the array's second dimension, so pixel row i holds data[i, *] and
            // Decode returns the same [i, j] layout.
            var tex = new Texture2D(h, w, TextureFormat.RGBA32, false);
            var pixels = new Color32[w * h];
            for (int i = 0; i < w; i++)
            {
                for (int j = 0; j < h; j++)
                {
                    uint encoded = FloatToUInt32(Mathf.Clamp01(data[i, j]));
                    byte quartile1 = (byte)((encoded >> 24) & 0xFF);
                    byte quartile2 = (byte)((encoded >> 16) & 0xFF);
                    byte quartile3 = (byte)((encoded >> 8) & 0xFF);
                    byte quartile4 = (byte)(encoded & 0xFF);

                    pixels[i * h + j] = new Color32(quartile1, quartile2, quartile3, quartile4);
                }
            }

            tex.SetPixels32(pixels);
            tex.Apply();
            var bytes = tex.EncodeToPNG();
            UnityEngine.Object.Destroy(tex);
            return Convert.ToBase64String(bytes);
        }

        /// <summary>
        /// Keeps each count in the red channel only, so every value must fit in a byte.
        /// </summary>
        public static string Encode(int[,] data, int channel)
        {
            var (w, h) = (data.GetLength(0), data.GetLength(1));
            var tex = new Texture2D(h, w, TextureFormat.RGB24, false);
            var pixels = new Color32[w * h];
            for (int i = 0; i < w; i++)
            {
                for (int j = 0; j < h; j++)
                {
                    pixels[i * h + j] = new Color32((byte)data[i, j], 0, 0, 0);
                }
            }

            tex.SetPixels32(pixels);
            tex.Apply();
            var bytes = tex.EncodeToPNG();
            UnityEngine.Object.Destroy(tex);
            return Convert.ToBase64String(bytes);
        }

        private bool Decode(string base64, out int[,] result)
        {
            byte[] pngBytes = Convert.FromBase64String(base64);

            // One texture is kept per chunk and reused; LoadImage resizes it to the PNG's size, so
            // the initial 16x16 does not limit the result.
            if (detailTexture == null)
                detailTexture = new Texture2D(16, 16, TextureFormat.RGB24, false);
            result = null;
            if (!detailTexture.LoadImage(pngBytes))
                return false;
            int width = detailTexture.width;
            int height = detailTexture.height;

            result = new int[height, width];
            var pixels = detailTexture.GetPixels32();
            for (int y = 0; y < height; y++)
            {
                for (int x = 0; x < width; x++)
                {
                    result[y, x] = pixels[y * width + x].r;
                }
            }

            return true;
        }
        public static bool Decode(string base64, out float[,] result)
        {
            byte[] pngBytes = Convert.FromBase64String(base64);

            Texture2D texture = new Texture2D(2, 2, TextureFormat.RGBA32, false);
            result = null;
            if (!texture.LoadImage(pngBytes))
            {
                UnityEngine.Object.Destroy(texture);
                return false;
            }
            int width = texture.width;
            int height = texture.height;

            result = new float[height, width];
            Color32[] pixels = texture.GetPixels32();
            for (int y = 0; y < height; y++)
            {
                for (int x = 0; x < width; x++)
                {
                    Color32 c = pixels[y * width + x];
                    float decodedFloat = BytesToFloat(c.r, c.g, c.b, c.a);
                    result[y, x] = decodedFloat;
                }
            }

            UnityEngine.Object.Destroy(texture);
            return true;
        }
        private static float BytesToFloat(byte r, byte g, byte b, byte a)
        {
            // Places the least significant byte first, mirroring how FloatToUInt32 reads the
            // float's memory bytes, so the round trip restores the same bits.
            byte[] bytes = { a, b, g, r };
            float[] f = new float[1];
            Buffer.BlockCopy(bytes, 0, f, 0, 4);
            return f[0];
        }

        public static uint FloatToUInt32(float value)
        {
            byte[] bytes = new byte[4];
            float[] f = new float[1] { value };
            Buffer.BlockCopy(f, 0, bytes, 0, 4);
            return (uint)(bytes[0] | (bytes[1] << 8) | (bytes[2] << 16) | (bytes[3] << 24));
        }

        public static Vector2Int KeyToCoord(string key)
        {
            // Expects "x,y" integers, e.g. "3,-1" gives (3,-1), while "3", "3,4,5" or "3,a" throw.
            var splited = key.Split(',', StringSplitOptions.None);
            if (splited.Length != 2)
                throw new Exception("Invalid chunk key");
            if (!Int32.TryParse(splited[0], out int x) || !Int32.TryParse(splited[1], out int y))
                throw new Exception("Invalid chunk key");
            var coord = new Vector2Int(x, y);
            return coord;
        }
        #endregion
    }
}

/*
 * Round-trips terrain data through its encoders: chunk heights, chunk detail counts, and both
 * `TerrainHeightmapPNG` classes. The core class is used directly and the networking one under the
 * alias `NetHeightmapPNG`. Each test compares the decoded array for exact equality with the input,
 * and the heightmap test also writes a patch into a real `TerrainData` and reads it back.
 */
using System;
using System.Reflection;
using alrilix.core;
using UnityEngine;
using Xunit;
using NetHeightmapPNG = alrilix.networking.TerrainHeightmapPNG;

namespace Dacha.Tests
{
    public class TerrainEncodingTests
    {
        private static float[,] Heights(int rows, int columns)
        {
            // A fixed seed keeps the sample values the same on every run.
            var random = new System.Random(42);
            var heights = new float[rows, columns];
            for (int i = 0; i < rows; i++)
                for (int j = 0; j < columns; j++)
                    heights[i, j] = (float)random.NextDouble();
            // The corners are forced to the extremes, so 0 and 1 are always covered.
            heights[0, 0] = 0f;
            heights[rows - 1, columns - 1] = 1f;
            return heights;
        }

        [Fact]
        public void ChunkHeightsRoundTripExactly()
        {
            var heights = Heights(16, 9);
            // `Decode` reports success as a bool; exact equality means no float precision is lost.
            Assert.True(TerrainChunk.Decode(TerrainChunk.Encode(heights), out float[,] back));
            Assert.Equal(heights, back);
        }

        [Fact]
        public void ChunkDetailsRoundTrip()
        {
            // 9 by 16 is not square, so swapped axes would fail. Values run from 0 to 16, for
            // example i = 1, j = 2 gives 18 % 17 = 1.
            var details = new int[9, 16];
            for (int i = 0; i < 9; i++)
                for (int j = 0; j < 16; j++)
                    details[i, j] = (i * 16 + j) % 17;
            var chunk = new GameObject("chunk").AddComponent<TerrainChunk>();
            // The detail overload of `Decode` is a private instance method, so it is called by
            // reflection; after `Invoke`, `args[1]` holds its out value.
            var decode = typeof(TerrainChunk).GetMethod("Decode", BindingFlags.NonPublic | BindingFlags.Instance);
            var args = new object[] { TerrainChunk.Encode(details, 0), null };

            Assert.True((bool)decode.Invoke(chunk, args));
            Assert.Equal(details, (int[,])args[1]);
        }

        [Fact]
        public void HeightmapPngClassesRoundTripExactly()
        {
            var heights = Heights(8, 13);
            Assert.Equal(heights, NetHeightmapPNG.Decode(NetHeightmapPNG.Encode(heights)));

            var chunks = new TerrainHeightmapPNG.HeightmapChunkData();
            // The chunk key is formatted as "x,y".
            var (key, _) = chunks.AddChunk(new Vector2Int(2, 3), heights);
            Assert.Equal("2,3", key);
            Assert.True(chunks.TryGetChunk(new Vector2Int(2, 3), out float[,] back));
            Assert.Equal(heights, back);
            // Swapped coordinates are not found, so the key order matters.
            Assert.False(chunks.TryGetChunk(new Vector2Int(3, 2), out _));

            var terrain = new GameObject("terrain").AddComponent<Terrain>();
            terrain.terrainData = new TerrainData { heightmapResolution = 129 };
            var png = new TerrainHeightmapPNG(terrain, 16, 16);
            png.SaveHeightmapPatch(16, 24, heights);
            png.ApplyChunksToTerrain();
            // `GetHeights` takes width then height, so 13 columns by 8 rows matches `Heights(8,
            // 13)` placed at x 16, y 24.
            Assert.Equal(heights, terrain.terrainData.GetHeights(16, 24, 13, 8));
            var net = new NetHeightmapPNG(terrain, 16, 16);
            net.SaveHeightmapPatch(16, 24, heights);
            // The same patch at (16, 24) lands in a single chunk keyed "2,3".
            Assert.Equal("2,3", Assert.Single(net.chunkData.Chunks).Key);
        }
    }
}

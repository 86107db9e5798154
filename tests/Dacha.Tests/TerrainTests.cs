/*
 * Tests terrain editing on the core `TerrainWorld`, either through tool use driven as input or
 * through its modify methods called directly. The networking `TerrainWorld` is aliased
 * `NetTerrainWorld`. Tests read heights and the grass detail layer back from `TData`, and check
 * chunk objects, grass growth over time, objects that follow or break with the ground, and chunks
 * restored from map.json. The shown numbers agree with 2 samples per metre and a 5 m ground stored
 * as 0.5: for example, world 32 is sample 64, and world 64 is the last sample, 128.
 */
using System.IO;
using System.Linq;
using alrilix.core;
using alrilix.economy;
using alrilix.game;
using KinematicCharacterController.Examples;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Xunit;
using NetTerrainWorld = alrilix.networking.TerrainWorld;

namespace Dacha.Tests
{
    public class TerrainTests
    {
        private static TerrainWorld World => Object.FindFirstObjectByType<TerrainWorld>();

        /// <summary>
        /// `GetInterpolatedHeight` takes normalised 0–1 coordinates, so world x and z are divided
        /// by the terrain size.
        /// </summary>
        private static float Height(float x, float z) =>
            World.TData.GetInterpolatedHeight(x / World.TData.size.x, z / World.TData.size.z);

        /// <summary>
        /// The caller owns the returned game and must dispose it.
        /// </summary>
        private static Game Started()
        {
            var game = new Game();
            game.Run("click single", "wait 1", "key Digit1");
            return game;
        }

        // Picks up the tool's loot, selects its slot and uses it on the spawn point's ground.
        private static string UseTool(Game game, string tool, string slotKey) =>
            game.Run("key Digit1", "aim loot-" + tool, "hold left", "wait 0.6", "release left", "wait 0.2",
                "key " + slotKey, "aim spawn-point", "wait 0.2", "hold left", "wait 0.6", "release left", "wait 0.1");

        [Fact]
        public void ShovelDigsWithinItsBrushCutsGrassAndShowsParticles()
        {
            using var game = Started();
            // Grass density 12 fills samples 62–69 on both axes before the dig, so inside and
            // outside the brush can be compared.
            var grass = new int[8, 8];
            for (int i = 0; i < 8; i++) for (int j = 0; j < 8; j++) grass[i, j] = 12;
            World.TData.SetDetailLayer(62, 62, 0, grass);

            string look = UseTool(game, "shovel", "Digit3");

            // The shovel lowers the ground by 0.5 m only under its brush; the look reports a 3×3
            // block of heights 1 m apart.
            Assert.Contains("ground at (32.0, 32.0), 1 m apart: 5.00 4.50 4.50 / 5.00 5.00 4.50 / 5.00 5.00 5.00", look);
            // Two metres away on each axis the ground is untouched.
            Assert.Equal(5f, Height(30f, 30f));
            Assert.InRange(World.TData.GetDetailLayer(65, 65, 1, 1, 0)[0, 0], 7, 8); // a growth tick may add one
            Assert.InRange(World.TData.GetDetailLayer(62, 62, 1, 1, 0)[0, 0], 12, 13);
            Assert.True(Object.FindFirstObjectByType<ExamplePlayer>().FreeFly.resource > 0);
            var target = Helpers.GetPrivateField<TerrainContext>(Object.FindFirstObjectByType<ExamplePlayer>().FreeFly, "terrainContext").targetPoint;
            // Particles appear at the terrain context's target point and are gone after 2.1 s.
            Assert.Equal(target, Object.FindFirstObjectByType<ParticlesView>().transform.position);
            game.Run("wait 2.1");
            Assert.Null(Object.FindFirstObjectByType<ParticlesView>());
        }

        [Fact]
        public void RakeLevelsTowardThePlayersHeightAndSickleCutsGrass()
        {
            using var game = Started();
            UseTool(game, "shovel", "Digit3");
            // The last argument compares to three decimal places.
            Assert.Equal(4.5f, Height(33f, 33f), 3);

            UseTool(game, "rake", "Digit4");
            float raked = Height(33f, 33f);
            // The rake raises the dug point toward the player's height of 5 without passing it.
            Assert.True(raked > 4.5f && raked <= 5f);

            var grass = new int[8, 8];
            for (int i = 0; i < 8; i++) for (int j = 0; j < 8; j++) grass[i, j] = 9;
            World.TData.SetDetailLayer(62, 62, 0, grass);
            UseTool(game, "sickle", "Digit5");
            // The region is 2 wide by 3 high, 6 cells at 9 each, giving 54 uncut; a sum below 35
            // shows the sickle cut.
            Assert.True(World.TData.GetDetailLayer(65, 64, 2, 3, 0).Cast<int>().Sum() < 35);
        }

        [Fact]
        public void AnEditSpawnsChunksWhoseSyncedPngsApplyAndGrowGrass()
        {
            using var game = Started();
            // Chunk objects are named by chunk coordinates. The assertions agree with 8-sample
            // chunks: samples 48–63 by 16–23 are chunks 6 and 7 in row 2.
            World.ModifyCmd(null, new Vector3(32, 5, 32), new Vector3(28.2f, 5, 10), "shovel");
            var chunks = Object.FindObjectsByType<TerrainChunk>(FindObjectsSortMode.None);
            Assert.Equal(new[] { "6,2", "7,2" }, chunks.Select(c => c.name).OrderBy(n => n));

            var heights = World.TData.GetHeights(48, 16, 16, 8);
            // Zeroing those heights and waiting shows the chunks reapply their stored heights.
            World.TData.SetHeights(48, 16, new float[8, 16]);
            game.Run("wait 0.1");
            Assert.Equal(heights, World.TData.GetHeights(48, 16, 16, 8));

            var ground = new float[8, 8];
            // A diagonal slope: cells with x > z are at 0.5, the rest at 0.4, and the grass is
            // cleared before 10 s of growth.
            for (int z = 0; z < 8; z++) for (int x = 0; x < 8; x++) ground[z, x] = x > z ? 0.5f : 0.4f;
            World.TData.SetHeights(48, 16, ground);
            World.TData.SetDetailLayer(48, 16, 0, new int[8, 8]);
            game.Run("wait 10");
            Assert.True(World.TData.GetDetailLayer(48, 16, 16, 8, 0).Cast<int>().Sum() > 0);
            var grown = World.TData.GetDetailLayer(48, 16, 8, 8, 0);
            // Index i is row i / 8, column i % 8. Cells with column ≤ row, the lower ones, stay at
            // zero while the total is positive, so grass grew only on the higher cells.
            Assert.Equal((0, true), (Enumerable.Range(0, 64).Where(i => i % 8 <= i / 8).Sum(i => grown[i / 8, i % 8]), grown.Cast<int>().Sum() > 0));

            var grass = new int[129, 129];
            // Values stay within 0–15, for example z = 1, x = 3 gives 5. `Init` copies the detail
            // layer into the red channel of the private growth texture, cell for cell.
            for (int z = 0; z < 129; z++) for (int x = 0; x < 129; x++) grass[z, x] = (x + 2 * z) % 16;
            World.TData.SetDetailLayer(0, 0, 0, grass);
            World.Init(new WorldObjectData());
            Assert.Equal(grass.Cast<int>(), Helpers.GetPrivateField<Texture2D>(World, "grassDetailGrowing").GetPixels32().Select(p => (int)p.r));
        }

        [Fact]
        public void ObserversFollowTheGroundAndFragileLootBreaks()
        {
            using var game = Started();
            IWorldManager.instance.Create(new WorldObjectData { Key = "plant-carrot", position = new Vector3(20.5f, 5, 20.5f) });
            var plant = Object.FindFirstObjectByType<Plant>();
            var poop = Object.FindObjectsByType<Loot>(FindObjectsSortMode.None).Single(l => l.GetKey() == "loot-poop");
            var poopAt = poop.transform.position;

            // Digging at 20.2 lowers the ground under the plant to 4.5, and the plant follows it
            // down.
            World.ModifyCmd(null, Vector3.zero, new Vector3(20.2f, 5, 20.2f), "shovel");
            Assert.Equal(4.5f, plant.transform.position.y, 3);
            // A 0.009 drop leaves the poop in place, while a full shovel dig under it breaks it.
            // Unity's == null then reports the destroyed object, and it is gone from world.json.
            World.ModifyTerrain(4, poopAt - new Vector3(0.3f, 0, 0.3f), (dist, radius, height) => height - 0.009f);
            game.Run("wait 0.1");
            Assert.False(poop == null);
            World.ModifyCmd(null, Vector3.zero, poopAt - new Vector3(0.3f, 0, 0.3f), "shovel");
            game.Run("wait 0.1");

            Assert.True(poop == null);
            Assert.DoesNotContain("loot-poop", File.ReadAllText(Path.Combine(game.DataPath, "world.json")));

            // With the world raised one unit, an edit elsewhere lifts the plant to 5.5, and poop
            // created at height 6 survives.
            World.transform.position = Vector3.up;
            IWorldManager.instance.Create(new WorldObjectData { Key = "loot-poop", position = new Vector3(40, 6, 40) });
            World.ModifyCmd(null, Vector3.zero, new Vector3(50, 5, 50), "shovel");
            game.Run("wait 0.1");
            Assert.Equal(5.5f, plant.transform.position.y, 3);
            Assert.Contains(Object.FindObjectsByType<Loot>(FindObjectsSortMode.None), l => l.GetKey() == "loot-poop");
        }

        [Fact]
        public void NetworkedTerrainSyncsItsChunksAndKeepsThemInMapJson()
        {
            string data;
            using (var game = Started())
            {
                data = game.DataPath;
                var net = Object.FindFirstObjectByType<NetTerrainWorld>();
                var heights = net.GetComponent<Terrain>().terrainData;
                net.CmdModifyTerrain(new Vector3(10, 0, 10), 2, 0);
                net.CmdModifyTerrain(new Vector3(11, 0, 11), 2, 0);
                // Both edits at world 10 and 11 (samples 20 and 22) stay inside chunk "2,2", while
                // sample 16 keeps its original height.
                Assert.Equal("2,2", net.syncedChunks.Keys.Single());
                Assert.Equal(5.1f, heights.GetHeight(20, 20), 3);
                Assert.Equal(5.1f, heights.GetHeight(22, 22), 3);
                Assert.Equal(5f, heights.GetHeight(16, 16), 3);
                // An edit at world 12, sample 24, touches the chunk boundary, so three
                // neighbouring chunks are added; with the last argument 1 the height there drops
                // to 4.9.
                net.CmdModifyTerrain(new Vector3(12, 0, 12), 2, 1);
                Assert.Equal(new[] { "2,2", "2,3", "3,2", "3,3" }, net.syncedChunks.Keys.OrderBy(k => k));
                net.CmdModifyTerrain(new Vector3(64, 0, 64), 2, 0);
                // World 64 maps to sample 128, the terrain edge, which is edited too.
                Assert.Equal(5.1f, heights.GetHeight(128, 128), 3);
                game.Quit();
            }
            var chunks = JObject.Parse(File.ReadAllText(Path.Combine(data, "map.json")))["Chunks"];
            Assert.NotNull(chunks["2,2"]);

            using var again = new Game(data);
            again.Run("click single", "wait 1");
            var loaded = Object.FindFirstObjectByType<NetTerrainWorld>();
            // The reloaded chunk string equals the one saved under map.json's Chunks, and the
            // heights come back from it.
            Assert.Equal((string)chunks["2,2"], loaded.syncedChunks["2,2"]);
            var loadedHeights = loaded.GetComponent<Terrain>().terrainData;
            Assert.Equal(5.1f, loadedHeights.GetHeight(20, 20), 3);
            Assert.Equal(5.1f, loadedHeights.GetHeight(22, 22), 3);
            Assert.Equal(4.9f, loadedHeights.GetHeight(24, 24), 3);
            Assert.Equal(5f, loadedHeights.GetHeight(16, 16), 3);
            Assert.Equal(5.1f, loadedHeights.GetHeight(128, 128), 3);
        }

        [Fact]
        public void BrushEdgesBorderClippingAndChunkCoordinates()
        {
            using var game = Started();
            // World 32.25 is sample 64.5: the centre sample 64 drops to 0.4, while samples 62 and
            // 66 on both axes stay at 0.5.
            World.ModifyTerrain(4, new Vector3(32.25f, 5, 32.25f), (dist, radius, height) => height - 0.1f);
            var patch = World.TData.GetHeights(62, 62, 5, 5);
            Assert.Equal(0.4f, patch[2, 2], 4);
            Assert.Equal(0.5f, patch[0, 0], 4);
            Assert.Equal(0.5f, patch[4, 4], 4);

            World.ModifyTerrain(4, new Vector3(64, 5, 64), (dist, radius, height) => height - 0.1f);
            // At the far corner the brush is clipped to the terrain, yet the edge sample is still
            // edited.
            Assert.Equal(0.4f, World.TData.GetHeights(128, 128, 1, 1)[0, 0], 4);
            World.ModifyTerrain(4, new Vector3(64, 5, 32.25f), (dist, radius, height) => height - 0.1f);
            World.ModifyTerrainDetails(4, new Vector3(64, 5, 32.25f), (dist, radius, detail) => 7);
            Assert.Equal(0.4f, World.TData.GetHeights(128, 64, 1, 1)[0, 0], 4);
            // The same clipping holds on one border for both heights and grass detail.
            Assert.Equal(7, World.TData.GetDetailLayer(128, 64, 1, 1, 0)[0, 0]);
            Assert.True(World.CalcCost(4, new Vector3(64, 5, 32.25f), (dist, radius, height) => 1) > 0);

            // Sample 6 with 2 either side spans 4–8, which is chunks 0 and 1. Sample 126 spans
            // 124–128; 128 is the edge sample, and only chunk 15 is returned.
            Assert.Equal(new[] { new Vector2Int(0, 0), new Vector2Int(1, 0) }, World.GetChunksCoord(6, 0, 2));
            Assert.Equal(new[] { new Vector2Int(15, 15) }, World.GetChunksCoord(126, 126, 2));
        }
    }
}

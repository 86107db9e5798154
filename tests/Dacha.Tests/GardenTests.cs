/*
 * Plays the garden from the menu onward: planting, growth and harvest, using poop on the ground,
 * and the sun clock. Each test checks both the text look and the world.json under its own data
 * folder.
 */
using System.IO;
using System.Linq;
using alrilix.core;
using alrilix.economy;
using alrilix.game;
using UnityEngine;
using Xunit;

namespace Dacha.Tests
{
    public class GardenTests
    {
        private static Game Started()
        {
            var game = new Game();
            // No hotbar key is pressed, so the planting test uses the slot chosen at start.
            game.Run("click single", "wait 1");
            return game;
        }

        private static string WorldJson(Game game) => File.ReadAllText(Path.Combine(game.DataPath, "world.json"));

        [Fact]
        public void SeedPlantsItsPlantAtTheAimedPointAndSavesIt()
        {
            using var game = Started();
            // Holding left for 0.6 seconds at the spawn point plants there, at x 32, z 32, at
            // iteration 0 with only the first stage shown.
            string look = game.Run("aim spawn-point", "hold left", "wait 0.6", "release left", "wait 0.1");

            Assert.Contains("plant plant-carrot at (32.0, 32.0): iteration 0, views carrot-stage-0", look);
            Assert.Contains("plant-carrot", WorldJson(game));
        }

        [Fact]
        public void PlantGrowsByTheHourShowsEachStageAndIsHarvestedAtItsGrowTime()
        {
            using var game = Started();
            IWorldManager.instance.Create(new WorldObjectData { Key = "plant-carrot", position = new Vector3(20, 5, 20) });
            var plant = Object.FindFirstObjectByType<Plant>();

            // Each 72-second wait is 3600 fixed steps of 0.02 seconds, which at one game second
            // per step is one game hour, and adds one growth stage.
            Assert.Contains("iteration 1, views carrot-stage-0 carrot-stage-1", game.Run("wait 72"));
            Assert.Contains("iteration 2, views carrot-stage-0 carrot-stage-1 carrot-stage-2", game.Run("wait 72"));
            // The third hour reaches the grow time: the plant is destroyed, its entry leaves
            // world.json and a carrot drops at its x and z.
            string look = game.Run("wait 72");

            Assert.True(plant == null);
            Assert.DoesNotContain("plant-carrot", WorldJson(game));
            Assert.Contains("loot-carrot (20.0, 20.0)", look);
        }

        [Fact]
        public void PoopUsedOnTheGroundDropsItsLoot()
        {
            using var game = Started();
            // Slot 1 lets the hand pick up the poop, which lands in slot 3 and is then selected.
            game.Run("key Digit1", "aim loot-poop", "hold left", "wait 0.6", "release left", "wait 0.1", "key Digit3");
            string look = game.Run("aim spawn-point", "hold left", "wait 0.6", "release left", "wait 0.1");

            Assert.Contains("loot-carrot (32.0, 32.0)", look);
            Assert.DoesNotContain("loot-poop", look);
        }

        [Fact]
        public void SunClockRunsASecondPerFixedStepAndReportsMinutes()
        {
            using var game = Started();
            var sun = SunPositionController.instance;
            var before = sun.Time;
            var light = sun.directionalLight.transform.rotation;

            string look = game.Run("wait 2.4");

            // 2.4 seconds is 120 fixed steps, so 120 game seconds, with up to two more allowed.
            Assert.InRange((sun.Time - before).TotalSeconds, 120, 122);
            Assert.NotEqual(light, sun.directionalLight.transform.rotation);
            Assert.Contains($"gui: Current Time: {sun.Time:HH:mm:ss}", look);
            Assert.Contains("gui: Time scale: 1", look);
            // The saved iteration is the whole minutes since the sun's fixed start time, truncated
            // by the int cast.
            var saved = ((WorldSaver)IWorldManager.instance).wd.worldObjects[sun.GetId()];
            Assert.Equal((int)(sun.Time - new System.DateTime(2025, 1, 1, 6, 0, 0)).TotalMinutes, saved.iteration);
        }
    }
}

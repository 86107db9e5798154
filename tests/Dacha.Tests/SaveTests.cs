/*
 * Checks that state survives a restart by running a session on a new data folder and ending it. A
 * second `Game` is then built on the same `DataPath`, so it loads what the first left on disk. The
 * tests cover a planted crop and taken loot, id numbering after a load, and the menu's Delete
 * starting a fresh world.
 */
using System.Linq;
using alrilix.core;
using alrilix.economy;
using alrilix.game;
using KinematicCharacterController.Examples;
using UnityEngine;
using Xunit;

namespace Dacha.Tests
{
    public class SaveTests
    {
        [Fact]
        public void ARestartBringsBackThePlantAndNotTheTakenLoot()
        {
            string data;
            using (var game = new Game())
            {
                data = game.DataPath;
                // Holding on the ground with the default seed-carrot plants a carrot at the spawn
                // point. Digit1 then selects the hand to take the shovel loot.
                game.Run("click single", "wait 1", "aim spawn-point", "hold left", "wait 0.6", "release left",
                    "key Digit1", "aim loot-shovel", "hold left", "wait 0.6", "release left", "wait 0.1");
                // The first session quits before it is disposed and before the second one starts
                // on its data.
                game.Quit();
            }

            using var again = new Game(data);
            string look = again.Run("click single", "wait 1");

            Assert.Contains("plant plant-carrot at (32.0, 32.0)", look);
            Assert.DoesNotContain("loot-shovel", look);
            // A fresh world has six loot; with the shovel taken, five remain.
            Assert.Equal(5, Object.FindObjectsByType<Loot>(FindObjectsSortMode.None).Length);
            // Loading must not leave a duplicate player or sun controller.
            Assert.Single(Object.FindObjectsByType<ExamplePlayer>(FindObjectsSortMode.None));
            Assert.True(Object.FindFirstObjectByType<ExamplePlayer>().isLocalPlayer);
            Assert.Single(Object.FindObjectsByType<SunPositionController>(FindObjectsSortMode.None));
        }

        [Fact]
        public void IdsContinueAfterTheLoadedOnesAndDestroyedObjectsStayGone()
        {
            string data;
            int poopId;
            using (var game = new Game())
            {
                data = game.DataPath;
                game.Run("click single", "wait 1");
                // `Single` fails unless exactly one poop loot exists; `Take` is called directly
                // instead of through input.
                var poop = Object.FindObjectsByType<Loot>(FindObjectsSortMode.None).Single(l => l.GetKey() == "loot-poop");
                poopId = poop.GetId();
                poop.Take();
                // A short wait lets the take run through a frame before the game is disposed.
                game.Run("wait 0.1");
            }

            using var again = new Game(data);
            again.Run("click single", "wait 1");
            // `wd.worldObjects` on the world manager is keyed by object id.
            var saver = (WorldSaver)IWorldManager.instance;
            Assert.DoesNotContain(poopId, saver.wd.worldObjects.Keys);
            Assert.DoesNotContain(Object.FindObjectsByType<Loot>(FindObjectsSortMode.None), l => l.GetKey() == "loot-poop");
            int max = saver.wd.worldObjects.Keys.Max();

            IWorldManager.instance.Create(new WorldObjectData { Key = "loot-carrot", position = new Vector3(10, 5, 10) });
            // Ids continue from the loaded maximum: if the largest loaded id is 7, the created
            // carrot gets 8, in both the saved data and the `Loot` component.
            Assert.Equal(max + 1, saver.wd.worldObjects.Keys.Max());
            Assert.Equal(max + 1, Object.FindObjectsByType<Loot>(FindObjectsSortMode.None).Max(l => l.GetId()));
        }

        [Fact]
        public void AfterDeleteTheNextStartBuildsANewWorld()
        {
            string data;
            using (var game = new Game())
            {
                data = game.DataPath;
                game.Run("click single", "wait 1", "key Digit1", "aim loot-shovel", "hold left", "wait 0.6", "release left", "wait 0.1");
            }
            using var again = new Game(data);
            // Delete is clicked before Single, so the shovel taken in the first session is back in
            // the new world.
            string look = again.Run("click delete", "click single", "wait 1");
            Assert.Contains("loot-shovel", look);
        }
    }
}

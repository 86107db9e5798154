/*
 * Exercises the main menu's start paths: Single, Host and Client, plus the Delete button. Each
 * test drives clicks and address typing through `Game` and reads the resulting button text, log
 * lines, Mirror's static state (`Transport.active`, `NetworkServer`, `NetworkClient`) and the
 * spawned scene objects.
 */
using System.IO;
using System.Linq;
using alrilix.core;
using alrilix.networking;
using KinematicCharacterController.Examples;
using Mirror;
using UnityEngine;
using Xunit;

namespace Dacha.Tests
{
    public class StartTests
    {
        [Fact]
        public void SinglePlayerBuildsTheWorldAndShowsTheHotbar()
        {
            using var game = new Game();
            string look = game.Run("click single", "wait 2");

            // This log line marks that world setup finished.
            Assert.Contains("World is init", game.Log.ToString());
            Assert.NotNull(Object.FindFirstObjectByType<alrilix.core.TerrainWorld>());
            Assert.NotNull(Object.FindFirstObjectByType<alrilix.game.SunPositionController>());
            Assert.Equal(6, Object.FindObjectsByType<alrilix.economy.Loot>(FindObjectsSortMode.None).Length);
            var player = Object.FindFirstObjectByType<ExamplePlayer>();
            Assert.True(player.isLocalPlayer);
            // The player spawns exactly at the object tagged spawn-point.
            Assert.Equal(GameObject.FindGameObjectWithTag("spawn-point").transform.position, player.transform.position);
            // The hotbar has nine slots, and slot 2, seed-carrot, is selected at start.
            Assert.Contains("hotbar: [1 hand] [2 seed-carrot*] [ -] [ -] [ -] [ -] [ -] [ -] [ -]", look);
            Assert.Contains("cooldown: 0x0", look);
            Assert.Equal("seed-carrot", player.Inventory.CurrentItem.Key);
            // Even single player runs over Mirror with the loopback transport active.
            Assert.IsType<LoopbackTransport>(Transport.active);
        }

        [Fact]
        public void HostStartsOverTheScenesTransport()
        {
            using var game = new Game();
            // Taken before hosting so the test can show the host reuses the scene's transport
            // instance.
            var sceneTransport = Object.FindFirstObjectByType<LoopbackTransport>();
            game.Run("click host", "wait 2");

            Assert.Same(sceneTransport, Transport.active);
            Assert.True(NetworkServer.active);
            Assert.Contains("World is init", game.Log.ToString());
            Assert.True(Object.FindFirstObjectByType<ExamplePlayer>().isLocalPlayer);

            // Sends three bytes on channel 0 as the client; after a frame the server logs them as
            // coming from connection 1.
            sceneTransport.ClientSend(new System.ArraySegment<byte>(new byte[] { 1, 2, 3 }), 0);
            game.Run("wait 0.02");
            Assert.Contains("3 bytes from connection 1 ", game.Log.ToString());
            // Spawning for a second connection adds a second player with its own identity,
            // distinct from the host's local one.
            var second = new NetworkConnectionToClient(1, "loopback");
            IWorldManager.instance.SpawnPlayer(second);
            Assert.Equal(2, Object.FindObjectsByType<ExamplePlayer>(FindObjectsSortMode.None).Length);
            Assert.NotSame(NetworkServer.localConnection.identity, second.identity);
        }

        [Fact]
        public void ClientAcceptsOnlyValidAddressesAndConnectsToLoopback()
        {
            using var game = new Game();
            // Apply is disabled while the address field is empty.
            Assert.Contains("buttons: apply(disabled)[Apply]", game.Run("click client"));
            foreach (var bad in new[] { "abc", "1.2.3", "127.0.0.1:70000" })
                Assert.Contains("buttons: apply(disabled)[Apply]", game.Run("type address " + bad));
            foreach (var good in new[] { "127.0.0.1:7777", "example.org", "127.0.0.1" })
                Assert.Contains("buttons: apply[Apply]\n", game.Run("type address " + good).Replace("\r", ""));

            game.Run("click apply", "wait 1");
            Assert.True(NetworkClient.active);
            Assert.False(NetworkServer.active);
            Assert.True(DachaNetworkManager.instance.isStarted);
            Assert.IsType<WorldSaver>(IWorldManager.instance);
            // Running as client only with no server, no player appears within the wait.
            Assert.Null(Object.FindFirstObjectByType<ExamplePlayer>());
        }

        [Fact]
        public void ClientRefusesAnAddressOtherThanLoopback()
        {
            using var game = new Game();
            // The address passes the form's validation, but the transport refuses it, so the
            // manager stays unstarted.
            game.Run("click client", "type address example.org", "click apply", "wait 1");

            Assert.Contains("LoopbackTransport accepts only localhost", game.Log.ToString());
            Assert.False(DachaNetworkManager.instance.isStarted);
        }

        [Fact]
        public void DeleteRemovesTheSavesAndTheMenuStaysUsable()
        {
            using var game = new Game();
            // Placeholder save files are written so their removal by Delete can be seen.
            File.WriteAllText(Path.Combine(game.DataPath, "map.json"), "{}");
            File.WriteAllText(Path.Combine(game.DataPath, "world.json"), "{}");

            Assert.Contains("buttons: single[Single] host[Host] client[Client] delete[Delete saves]", game.Run("click delete"));
            Assert.False(File.Exists(Path.Combine(game.DataPath, "map.json")));
            Assert.False(File.Exists(Path.Combine(game.DataPath, "world.json")));
            // Starting afterwards shows the menu still works once the saves are gone.
            game.Run("click single", "wait 1");
            Assert.Contains("World is init", game.Log.ToString());
        }
    }
}

/*
 * Covers hotbar selection, aiming and pickup by driving a single-player session through `Game`
 * with text commands such as "key", "aim", "hold", "release" and "wait". Each `Run` returns a text
 * rendering of the screen (hotbar, tip, cooldown, inventory), and the tests check it against that
 * rendering. They also inspect live scene objects found with `Object.Find*`, and private fields
 * read through `Helpers.GetPrivateField`. Every test first clicks Single and waits a second so the
 * world and player exist before any input.
 */
using System.IO;
using System.Linq;
using alrilix.core;
using alrilix.economy;
using alrilix.game;
using alrilix.graphics;
using alrilix.ui;
using KinematicCharacterController.Examples;
using UnityEngine;
using Xunit;

namespace Dacha.Tests
{
    public class PlayTests
    {
        /// <summary>
        /// The player is looked up again on each access, so once the player object is destroyed
        /// this finds nothing. That is why the first test keeps its own reference to the inventory
        /// before destroying it.
        /// </summary>
        private static ExamplePlayer Player => Object.FindFirstObjectByType<ExamplePlayer>();

        [Fact]
        public void DigitKeysSelectSlotsAndTheSameKeyOrAnEmptySlotSelectsTheEmptyHand()
        {
            using var game = new Game();
            game.Run("click single", "wait 1");

            // A star marks the selected slot; slot numbers in the text are one-based, so Digit1
            // selects index 0.
            Assert.Contains("[1 hand*] [2 seed-carrot]", game.Run("key Digit1"));
            Assert.Contains("[1 hand] [2 seed-carrot*]", game.Run("key Digit2"));
            // Digit2 maps to index 1.
            Assert.Equal(1, Player.Inventory.CurrentItemIndex);

            // Pressing the key of the already selected slot deselects it: no slot is starred and
            // the index becomes -1. `CurrentItem` still returns an item, whose key is checked
            // next.
            Assert.Contains("[1 hand] [2 seed-carrot] [ -]", game.Run("key Digit2"));
            Assert.Equal(-1, Player.Inventory.CurrentItemIndex);
            Assert.Equal("30be5298ad985a74cb03c0cb96d2a6b2", Player.Inventory.CurrentItem.Key);

            // Digit5 points at an empty slot, which leaves the same fallback item current as when
            // deselecting.
            game.Run("key Digit1", "key Digit5");
            Assert.Equal("30be5298ad985a74cb03c0cb96d2a6b2", Player.Inventory.CurrentItem.Key);

            // The quick panel's private `cells` map is keyed by slot index; re-initialising cell 1
            // with no item makes slot 2 render as "-". `Run()` with no commands only returns the
            // current rendering.
            var cells = Helpers.GetPrivateField<System.Collections.Generic.Dictionary<int, UIViewQuickCell>>(Object.FindFirstObjectByType<UIViewQuickPanel>(), "cells");
            cells[1].Init(1, null);
            Assert.Contains("[1 hand] [2 -] [ -]", game.Run());

            // `Destroy` completes at the end of a frame, so the short wait lets the player
            // disappear before Digit2. Without a player the key leaves the index at -1 instead of
            // selecting index 1.
            var inventory = Player.Inventory;
            Object.Destroy(Player.gameObject);
            game.Run("wait 0.02", "key Digit2");
            Assert.Equal(-1, inventory.CurrentItemIndex);
        }

        [Fact]
        public void AimingSetsTheContextShowsTheTipAndMovesTheMarker()
        {
            using var game = new Game();
            game.Run("click single", "wait 1");
            var freeFly = Player.FreeFly;

            // The wait gives the tip time to appear; it shows the display name followed by the key
            // in brackets.
            string look = game.Run("aim loot-shovel", "wait 0.3");
            Assert.Contains("tip: Shovel [shovel]", look);
            // `FreeFly`'s private `currentContext` follows what is aimed at: loot gives
            // `LootContext`, ground gives `TerrainContext`, the trader gives `NPCContext`.
            Assert.IsType<LootContext>(Helpers.GetPrivateField<UseContext>(freeFly, "currentContext"));

            look = game.Run("aim spawn-point", "wait 0.5");
            Assert.DoesNotContain("tip:", look);
            Assert.IsType<TerrainContext>(Helpers.GetPrivateField<UseContext>(freeFly, "currentContext"));
            // `Single` fails unless exactly one marker exists. The marker sits about half a unit
            // off from `uiAnchor`: near (32.5, 5.5, 32.5) versus (32, 5, 32).
            var marker = Object.FindObjectsByType<InteractMarkerView>(FindObjectsSortMode.None).Single();
            Assert.True(Vector3.Distance(marker.transform.position, new Vector3(32.5f, 5.5f, 32.5f)) < 0.6f);
            Assert.True(Vector3.Distance(freeFly.uiAnchor.position, new Vector3(32, 5, 32)) < 0.1f);

            game.Run("aim trader");
            Assert.IsType<NPCContext>(Helpers.GetPrivateField<UseContext>(freeFly, "currentContext"));
            game.Run("point 640 715");
            // Once the cursor moves to a point with no usable target, the context is cleared
            // rather than kept from the trader.
            Assert.Null(Helpers.GetPrivateField<UseContext>(freeFly, "currentContext"));
        }

        [Fact]
        public void HoldingTheHandOnLootPicksItUpAndStacksTheSameItem()
        {
            using var game = new Game();
            game.Run("click single", "wait 1", "key Digit1");
            // Counted before the pickup so the loss of exactly one loot can be checked.
            int lootCount = Object.FindObjectsByType<Loot>(FindObjectsSortMode.None).Length;

            string look = game.Run("aim loot-carrot", "hold left", "wait 0.1");
            // While holding, the number before "x25" is nonzero (an integer or one decimal); after
            // the release it is back to 0.
            Assert.Matches(@"cooldown: [1-9]\d*(\.\d)?x25", look);
            look = game.Run("wait 0.3", "release left", "wait 0.1");
            Assert.Contains("cooldown: 0x25", look);
            Assert.Contains("[3 carrot]", look);
            Assert.Equal(lootCount - 1, Object.FindObjectsByType<Loot>(FindObjectsSortMode.None).Length);
            // The split counts occurrences: one occurrence splits into two parts, giving 1. So one
            // carrot loot is still saved after the first is taken.
            string world = File.ReadAllText(Path.Combine(game.DataPath, "world.json"));
            Assert.Equal(1, world.Split("loot-carrot").Length - 1);

            // The second carrot stacks into slot 3, making carrot x2, instead of taking a new
            // slot; the shovel then fills slot 4.
            look = game.Run("aim loot-carrot", "hold left", "wait 0.5", "release left", "aim loot-shovel", "hold left", "wait 0.6", "release left", "wait 0.1");
            Assert.Contains("hotbar: [1 hand*] [2 seed-carrot] [3 carrot] [4 shovel] [ -]", look);
            Assert.Contains("inventory: hand x1, seed-carrot x1, carrot x2, shovel x1", look);
        }

        [Fact]
        public void ReleasingBeforeTheCostTimeUsesNothing()
        {
            using var game = new Game();
            game.Run("click single", "wait 1", "key Digit1");

            // A 0.2 s hold ends before the pickup completes, whereas the 0.6 s holds used
            // elsewhere succeed.
            string look = game.Run("aim loot-shovel", "hold left", "wait 0.2", "release left", "wait 1");
            Assert.Contains("cooldown: 0x25", look);
            // The semicolon right after seed-carrot x1 shows no shovel was added.
            Assert.Contains("inventory: hand x1, seed-carrot x1;", look);
            // Six is the loot count a fresh world starts with, so nothing was taken.
            Assert.Equal(6, Object.FindObjectsByType<Loot>(FindObjectsSortMode.None).Length);
        }
    }
}

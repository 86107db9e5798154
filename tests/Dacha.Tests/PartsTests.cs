/*
 * Exercises engine parts one at a time after a Game is built: voxel worlds, localization, UI and
 * view components, input, RPC, network serialization, dispatchers and the state machine. Tests mix
 * typed input through Game.Run with direct calls, and read or set private fields through Helpers.
 * Started ends with slot 1, the hand, selected, so an item picked up next goes to slot 3.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using alrilix;
using alrilix.core;
using alrilix.economy;
using alrilix.game;
using alrilix.graphics;
using alrilix.input;
using alrilix.networking;
using alrilix.ui;
using KinematicCharacterController.Examples;
using Mirror;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

namespace Dacha.Tests
{
    public class PartsTests
    {
        private static Game Started()
        {
            var game = new Game();
            game.Run("click single", "wait 1", "key Digit1");
            return game;
        }

        private static ExamplePlayer Player => Object.FindFirstObjectByType<ExamplePlayer>();

        /// <summary>
        /// Reads one cell of the chunk's private blocks array; in these tests RemoveBlock leaves 0
        /// and AddBlock leaves 1.
        /// </summary>
        private static byte Block(VoxelChunk chunk, int x, int y, int z) =>
            Helpers.GetPrivateField<byte[,,]>(chunk, "blocks")[x, y, z];

        [Fact]
        public void VoxelWorldGeneratesAroundTheSpawnHoleEditsBlocksAndReappliesSavedEdits()
        {
            using var game = Started();
            IWorldManager.instance.Create(new WorldObjectData { Key = "voxel-world" });
            var world = Object.FindFirstObjectByType<VoxelWorld>();
            var chunks = world.GetComponentsInChildren<VoxelChunk>().ToDictionary(c => c.chunkCoord);
            // Sixteen chunks are expected; in spawn chunk (2,0,2) the corner column is solid at
            // row 9 and empty at row 10, and chunk zero is solid at its bottom and empty at row
            // 24.
            Assert.Equal(16, chunks.Count);
            var spawnChunk = chunks[new Vector3Int(2, 0, 2)];
            Assert.Equal(1, Block(spawnChunk, 0, 9, 0));
            Assert.Equal(0, Block(spawnChunk, 0, 10, 0));
            Assert.Equal(1, Block(chunks[Vector3Int.zero], 0, 0, 0));
            Assert.Equal(0, Block(chunks[Vector3Int.zero], 0, 24, 0));

            int vertices = spawnChunk.GetComponent<MeshFilter>().mesh.vertices.Length;
            // The expected cell fits 16-unit chunks, one-unit columns and half-unit rows: x 32.5
            // gives chunk 2, column 0, and y 5.25 gives row 10. The edit adds vertices and is
            // saved at once under keys 2_0_2 and 0_10_0.
            world.EditBlock(new Vector3(32.5f, 5.25f, 32.5f), 2);
            Assert.Equal(2, Block(spawnChunk, 0, 10, 0));
            Assert.True(spawnChunk.GetComponent<MeshFilter>().mesh.vertices.Length > vertices);
            Assert.Contains("\"2_0_2\":{\"modifications\":{\"0_10_0\":2}}", File.ReadAllText(Path.Combine(game.DataPath, "world.json")));

            // Removing writes 0 for the cell rather than dropping its key; adding at x 33.5 fills
            // column 1.
            world.RemoveBlock(new Vector3(32.5f, 5.25f, 32.5f));
            Assert.Equal(0, Block(spawnChunk, 0, 10, 0));
            Assert.Contains("\"0_10_0\":0", File.ReadAllText(Path.Combine(game.DataPath, "world.json")));
            world.AddBlock(new Vector3(33.5f, 5.25f, 32.5f));
            Assert.Equal(1, Block(spawnChunk, 1, 10, 0));
            Assert.Contains("\"1_10_0\":1", File.ReadAllText(Path.Combine(game.DataPath, "world.json")));
            // By the same rule these points fall at rows 25 and 26, and the bottom two cells of
            // the column must stay solid.
            world.EditBlock(new Vector3(32.5f, 12.75f, 32.5f), 2);
            world.RemoveBlock(new Vector3(32.5f, 13.25f, 32.5f));
            Assert.Equal((1, 1), (Block(spawnChunk, 0, 0, 0), Block(spawnChunk, 0, 1, 0)));

            var saved = ((WorldSaver)IWorldManager.instance).wd.worldObjects[world.GetId()];
            // The first world stays in the scene, so the second is found as the one that is not
            // it; it gets the saved modifications, and the checks expect both edits back.
            GameObject.FindGameObjectWithTag("spawn-point").tag = "Untagged";
            IWorldManager.instance.Create(new WorldObjectData { Key = "voxel-world", VoxelModifications = saved.VoxelModifications });
            var again = Object.FindObjectsByType<VoxelWorld>(FindObjectsSortMode.None).Single(w => w != world);
            var againChunk = again.GetComponentsInChildren<VoxelChunk>().Single(c => c.chunkCoord == new Vector3Int(2, 0, 2));
            Assert.Equal(1, Block(againChunk, 1, 10, 0));
            Assert.Equal(0, Block(againChunk, 0, 10, 0));
            Assert.Equal(1, Block(again.GetComponentsInChildren<VoxelChunk>().Single(c => c.chunkCoord == Vector3Int.zero), 0, 0, 0));
        }

        [Fact]
        public void InAVoxelWorldTheMouseAndTheRakeEditBlocksThatComeBackAfterARestart()
        {
            string data;
            using (var game = Started())
            {
                data = game.DataPath;
                IWorldManager.instance.Create(new WorldObjectData { Key = "voxel-world" });
                // The world is made and the game quit in one session, so the next Game on the same
                // folder starts with it.
                game.Quit();
            }
            using (var game = new Game(data))
            {
                // Two left clicks and one right click at 500,300 must leave chunk (1,0,2) with
                // (13,9,2) cleared and (13,8,2) set to 2.
                game.Run("click single", "wait 1", "point 500 300", "hold left", "release left", "hold left", "release left", "hold right", "release right");
                Assert.Contains("\"1_0_2\":{\"modifications\":{\"13_9_2\":0,\"13_8_2\":2}}", File.ReadAllText(Path.Combine(data, "world.json")));
                // The rake, picked up into slot 3 and used at 400,250, sets (12,10,1) to 2, and no
                // exception may reach the captured console.
                game.Run("aim loot-rake", "hold left", "wait 0.6", "release left", "wait 0.1", "key Digit3", "point 400 250", "hold left", "wait 0.6", "release left", "wait 0.1");
                Assert.Contains("\"12_10_1\":2", File.ReadAllText(Path.Combine(data, "world.json")));
                Assert.DoesNotContain("Exception", game.Log.ToString());
                game.Quit();
            }
            // A third session must rebuild all three edits from world.json.
            using var again = new Game(data);
            again.Run("click single", "wait 1");
            var chunk = Object.FindFirstObjectByType<VoxelWorld>().GetComponentsInChildren<VoxelChunk>().Single(c => c.chunkCoord == new Vector3Int(1, 0, 2));
            Assert.Equal((0, 2, 2), (Block(chunk, 13, 9, 2), Block(chunk, 13, 8, 2), Block(chunk, 12, 10, 1)));
        }

        [Fact]
        public void LocalizationPrefersTheSavedLanguageThenTheSystemOneThenEnglish()
        {
            using var game = new Game();
            var localization = Object.FindFirstObjectByType<Localization>();
            // With no saved language, Init uses the system language passed in.
            PlayerPrefs.DeleteAll();
            localization.Init(SystemLanguage.Turkish);
            Assert.Equal("Tek oyunculu", Localization.GetLocaleString("single"));
            Assert.Equal("no-such-key", Localization.GetLocaleString("no-such-key"));
            // An unsupported system language is expected to fall back to en.
            localization.Init(SystemLanguage.Unknown);
            Assert.Equal("en", Localization.CurrentCode);

            int raised = 0;
            Localization.OnLocalizationCodeChanged += () => raised++;
            // SetLocale raises the event once and saves the code, which the next Init prefers over
            // the English system language.
            Localization.SetLocale("ru");
            Assert.Equal(1, raised);
            Assert.Equal("ru", PlayerPrefs.GetString("language"));
            localization.Init(SystemLanguage.English);
            Assert.Equal("Одиночная игра", Localization.GetLocaleString("single"));
        }

        [Fact]
        public void DachaShowsItsMarkerWhileAGardenToolIsHeldUntilLeft()
        {
            using var game = Started();
            var dacha = Object.FindFirstObjectByType<alrilix.game.Dacha>();
            int left = 0;
            dacha.OnLeave += (player, target) => left++;
            // Leave is expected to fire OnLeave even without a prior Visit.
            dacha.Leave(Player);
            Assert.Equal(1, left);

            dacha.Visit(Player);
            var marker = dacha.GetComponentInChildren<InteractMarkerView>().GetComponentInChildren<MeshRenderer>();
            Assert.False(marker.enabled);
            // During a visit the marker stays hidden until the shovel is picked up and selected in
            // slot 3.
            game.Run("aim loot-shovel", "hold left", "wait 0.6", "release left", "wait 0.1", "key Digit3");
            Assert.True(marker.enabled);

            // Leaving hides it again, and pressing the slot 3 key twice afterwards must not show
            // it.
            dacha.Leave(Player);
            Assert.False(marker.enabled);
            Assert.Equal(2, left);
            game.Run("key Digit3", "key Digit3");
            Assert.False(marker.enabled);
        }

        [Fact]
        public void UIFactoryCreatesViewsByKeyPlaceAndWorldTargetAndClosesButtons()
        {
            using var game = Started();
            var factory = UIFactory.Instance;
            // A place name parents the view under the object with that name; an unknown key gives
            // null and a log line.
            var header = factory.CreateUIView<UIViewTip>("tip", "header");
            Assert.Equal("header", header.transform.parent.name);
            Assert.Null(factory.CreateUIView("missing"));
            Assert.Contains("[UIFactory] UI prefab not found for key: missing", game.Log.ToString());

            var loot = Object.FindObjectsByType<Loot>(FindObjectsSortMode.None).First(l => l.GetKey() == "loot-rake");
            // A view tied to a world target should sit, one frame later, on the screen point of
            // the loot's position raised 0.6 units.
            var over = factory.CreateUIView("tip", loot.transform, ColliderUtils.ExtremePointType.Top);
            game.Run("wait 0.02");
            var expected = Camera.main.WorldToScreenPoint(loot.transform.position + new Vector3(0, 0.6f, 0));
            Assert.True(Vector3.Distance(expected, over.GetComponent<RectTransform>().position) < 0.01f);

            var dacha = Object.FindFirstObjectByType<alrilix.game.Dacha>();
            int clicked = 0;
            // The first visitable button closes on its click, the second when the dacha is visited
            // and left; only the first click counts.
            var first = factory.CreateUIButtonOfVisitable("button", () => clicked++, dacha, dacha.transform);
            first.GetComponent<Button>().Click();
            var second = factory.CreateUIButtonOfVisitable("button", () => clicked++, dacha, dacha.transform);
            dacha.Visit(Player);
            dacha.Leave(Player);
            var onClose = new UnityEvent();
            // A plain button stays after its click and goes only when onClose is invoked; the
            // waits let Unity finish destroying at frame end before the null checks.
            var third = factory.CreateUIButton("button", () => clicked++, onClose);
            third.GetComponent<Button>().Click();
            game.Run("wait 0.02");
            Assert.Equal(2, clicked);
            Assert.True(first == null && second == null);
            Assert.False(third == null);
            onClose.Invoke();
            game.Run("wait 0.02");
            Assert.True(third == null);

            // Even with the footer scaled and moved, a button placed in it gets zero local
            // position and unit local scale.
            var footer = factory.CreateUIView("tip", "footer").transform.parent;
            footer.localScale = Vector3.one * 2;
            footer.position = new Vector3(640, 40, 0);
            var placed = factory.CreateUIButton("button", "footer", () => clicked++);
            Assert.Equal((Vector3.zero, Vector3.one), (placed.transform.localPosition, placed.transform.localScale));
        }

        [Fact]
        public void HeroViewTurnsToTheNewDirectionAndSlowsItsAnimator()
        {
            using var game = Started();
            var hero = Player.GetComponentInChildren<HeroView>();
            // A state change facing right should turn the view within one frame with speed between
            // 0.8 and 1, and half a second without a new state drops speed to 0.
            Player.CallStateChanged(new WorldObjectData { position = Player.transform.position, direction = Vector3.right });
            game.Run("wait 0.02");
            Assert.True(Quaternion.Angle(Quaternion.LookRotation(Vector3.right), hero.transform.rotation) < 0.01f);
            Assert.InRange(hero.GetComponent<Animator>().GetFloat("speed"), 0.8f, 1f);
            game.Run("wait 0.5");
            Assert.Equal(0f, hero.GetComponent<Animator>().GetFloat("speed"));
        }

        [Fact]
        public void PlanarMappingCapturesTheScreenOnSpaceAndMapsUvsToTheViewport()
        {
            using var game = new Game();
            var screen = new GameObject("screen");
            var mesh = new Mesh { vertices = new[] { Vector3.zero, Vector3.right, Vector3.up }, uv = new Vector2[3] };
            screen.AddComponent<MeshFilter>().mesh = mesh;
            var renderer = screen.AddComponent<MeshRenderer>();
            renderer.material = new Material(Shader.Find("screen"));
            screen.transform.position = new Vector3(0, 0, 5);
            var cameraObject = new GameObject("capture");
            var camera = cameraObject.AddComponent<Camera>();
            // The screen sits 5 units along z, in front of the camera at the origin; PlanarMapping
            // is aimed at it through its private meshGO field.
            Helpers.SetPrivateField(cameraObject.AddComponent<PlanarMapping>(), "meshGO", screen);

            // Space captures: each UV must equal its vertex's viewport x and y, and the main
            // texture becomes a 1280 by 720 Texture2D.
            game.Run("key Space");

            var uv = screen.GetComponent<MeshFilter>().mesh.uv;
            for (int i = 0; i < 3; i++)
            {
                var viewport = camera.WorldToViewportPoint(screen.transform.TransformPoint(mesh.vertices[i]));
                Assert.Equal(new Vector2(viewport.x, viewport.y), uv[i]);
            }
            var texture = Assert.IsType<Texture2D>(renderer.material.mainTexture);
            Assert.Equal((1280, 720), (texture.width, texture.height));
        }

        [Fact]
        public void PinchSendsTheGapChangeAroundTheNeutralValueAndResetsOnRelease()
        {
            using var game = new Game();
            var pinch = new GameObject("pinch").AddComponent<OnScreenPinch>();
            PointerEventData Finger(int id, float x) => new PointerEventData(EventSystem.current) { pointerId = id, position = new Vector2(x, 100) };
            float Value() => (float)UnityEngine.InputSystem.OnScreen.OnScreenControl.GetControlValue("<Gamepad>/rightTrigger");

            // Fingers at 100 and 200 give a gap of 100; the expected values fit 0.5 plus 0.2 per
            // 50 pixels of gap change since the previous event, so 100 to 150 gives 0.7 and 150 to
            // 100 gives 0.3.
            pinch.OnPointerDown(Finger(1, 100));
            pinch.OnPointerDown(Finger(2, 200));
            pinch.OnDrag(Finger(2, 250));
            Assert.Equal(0.7f, Value(), 4);
            pinch.OnDrag(Finger(2, 200));
            Assert.Equal(0.3f, Value(), 4);
            // A gap of 1900 is clamped to 1, and lifting a finger resets to 0.5.
            pinch.OnDrag(Finger(2, 2000));
            Assert.Equal(1f, Value());
            pinch.OnPointerUp(Finger(1, 100));
            Assert.Equal(0.5f, Value());

            new GameObject("events").AddComponent<EventSystem>();
            var isolated = new GameObject("isolated").AddComponent<OnScreenPinch>();
            Helpers.SetPrivateField(isolated, "m_UseIsolatedInputActions", true);
            isolated.gameObject.AddComponent<RectTransform>().sizeDelta = new Vector2(100, 100);
            isolated.GetComponent<RectTransform>().position = new Vector3(300, 100, 0);
            // Finger 2 is still tracked at 2000, so dragging it to 2100 widens the gap by 100 and
            // gives 0.9.
            pinch.OnPointerDown(Finger(1, 100));
            pinch.OnDrag(Finger(2, 2100));
            Assert.Equal(0.9f, Value(), 4);
            // A press and release on the isolated pinch's rect at 300,100, through the
            // EventSystem, must bring the shared trigger back to 0.5.
            game.Run("point 300 100", "hold left", "release left");
            Assert.Equal(0.5f, Value());
        }

        /// <summary>
        /// One method is marked as ping, the other has no name and is called as Clear; Ponger's
        /// ping on another id shows that lookup goes by object id.
        /// </summary>
        private class Pinger : WorldObject
        {
            public string received;
            [RPCMethod("ping")] private void Ping(string text) => received = text;
            [RPCMethod] public void Clear() => received = null;
        }

        private class Ponger : WorldObject
        {
            [RPCMethod("ping")] private void Pong() { }
        }

        [Fact]
        public void RpcManagerCallsRegisteredMethodsByObjectIdAndName()
        {
            using var game = new Game();
            var pinger = new GameObject("pinger").AddComponent<Pinger>();
            // Calls are routed by id, so each id is set through the private field before
            // registering.
            Helpers.SetPrivateField(pinger, "id", 7);
            var rpc = new GameObject("rpc").AddComponent<RPCManager>();
            rpc.Init();
            rpc.RegisterObject(pinger);
            var ponger = new GameObject("ponger").AddComponent<Ponger>();
            Helpers.SetPrivateField(ponger, "id", 8);
            rpc.RegisterObject(ponger);

            RPCManager.instance.CallRPC(7, "ping", new object[] { "hi" });
            Assert.Equal("hi", pinger.received);
            rpc.CallRPC(7, "Clear", null);
            Assert.Null(pinger.received);
            // An unknown id and the method name Ping in place of its registered name ping are only
            // logged.
            rpc.CallRPC(9, "ping", new object[] { "x" });
            rpc.CallRPC(7, "Ping", new object[] { "x" });
            Assert.Contains("Object with ID 9 not found!", game.Log.ToString());
            Assert.Contains("RPC Method Ping not found!", game.Log.ToString());
            // After unregistering, calls to id 7 reach nothing.
            rpc.UnregisterObject(pinger);
            rpc.CallRPC(7, "ping", new object[] { "again" });
            Assert.Null(pinger.received);
        }

        [Fact]
        public void NetworkSerializersReadBackWhatTheyWroteAndRefuseOversizedArrays()
        {
            using var game = new Game();
            // WorldCMS is initialized so the carrot item can be looked up and read back as the
            // same instance.
            Object.FindFirstObjectByType<WorldCMS>().Init();
            var heights = new float[,] { { 0.1f, 0.2f, 0.3f }, { 1f, -2f, 3.5f } };
            var writer = new NetworkWriter();
            writer.WriteFloat2DArray(heights);
            ItemSlotDataSerializers.WriteItemSlot(writer, new ItemSlot { item = WorldCMS.Instance.GetItem("carrot"), amount = 4 });
            var data = new WorldObjectData { Key = "plant-carrot", iteration = 2, position = new Vector3(1, 2, 3),
                FSM = new FSMData { currentState = "trade", states = new Dictionary<string, BaseState> { ["trade"] = new Step { name = "Trade" } } } };
            WorldObjectDataSerializers.WriteWorldObjectData(writer, data);

            // The reader returns the three values in the order they were written.
            var reader = new NetworkReader(writer.ToArray());
            Assert.Equal(heights, reader.ReadFloat2DArray());
            var slot = ItemSlotDataSerializers.ReadItemSlot(reader);
            Assert.Same(WorldCMS.Instance.GetItem("carrot"), slot.item);
            Assert.Equal(4, slot.amount);
            var back = WorldObjectDataSerializers.ReadWorldObjectData(reader);
            Assert.True(back.Equals(data));
            Assert.Equal(new Vector3(1, 2, 3), back.position.Value);
            Assert.Equal("trade", back.FSM.currentState);
            Assert.Equal("Trade", Assert.IsType<Step>(back.FSM.states["trade"]).StateName);

            // The header claims 1000 by 1000 floats, four million bytes, behind only one float;
            // reading must throw EndOfStreamException.
            var oversized = new NetworkWriter();
            oversized.WriteInt(1000);
            oversized.WriteInt(1000);
            oversized.WriteFloat(1f);
            Assert.Throws<EndOfStreamException>(() => new NetworkReader(oversized.ToArray()).ReadFloat2DArray());
        }

        [Fact]
        public void DispatcherDecoratorsChainInOrderOnceEachAndLog()
        {
            using var game = Started();
            var manager = new WODispatcherManager();
            // The second LoggingWODispatcher is logged and ignored, so the server decorator wraps
            // the logging one, read through _innerDispatcher.
            manager.AddDecorator<LoggingWODispatcher>();
            manager.AddDecorator<ServerWODispatcherDecorator>();
            manager.AddDecorator<LoggingWODispatcher>();
            Assert.Contains("Декоратор LoggingWODispatcher уже добавлен.", game.Log.ToString());
            var outer = Assert.IsType<ServerWODispatcherDecorator>(manager.provider);
            var inner = typeof(WODispatcherDecorator).GetField("_innerDispatcher", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(outer);
            Assert.IsType<LoggingWODispatcher>(inner);

            // With the server decorator removed, Create and Remove go through the logging
            // dispatcher; the loot takes id 500.
            manager.RemoveDecorator<ServerWODispatcherDecorator>();
            var loot = manager.provider.Create<Loot>(500, new WorldObjectData { Key = "loot-carrot", position = new Vector3(5, 5, 5) });
            Assert.Equal(500, loot.GetId());
            manager.provider.Remove(loot.gameObject);
            game.Run("wait 0.02");
            Assert.True(loot == null);
            Assert.Contains("[WODispatcher] Создаём объект: id=500, key=loot-carrot", game.Log.ToString());
            Assert.Contains("[WODispatcher] Объект создан: loot-carrot(Clone)", game.Log.ToString());
            Assert.Contains("[WODispatcher] Удаляем объект: loot-carrot(Clone)", game.Log.ToString());
        }

        /// <summary>
        /// The static Log is shared across instances, so the test clears it before use.
        /// </summary>
        private class Step : BaseState
        {
            public static readonly List<string> Log = new List<string>();
            public string name;
            public override string StateName => name;
            public override void EnterState(StateMachineAgent agent) => Log.Add("enter " + name);
            public override void ExitState(StateMachineAgent agent) => Log.Add("exit " + name);
        }

        [Fact]
        public void StateMachineEntersExitsAndTheNpcReportsItsFsm()
        {
            using var game = Started();
            Step.Log.Clear();
            var trader = Object.FindFirstObjectByType<Trader>();
            var states = new Dictionary<string, BaseState> { ["idle"] = new Step { name = "Idle" }, ["trade"] = new Step { name = "Trade" } };
            string transition = null;
            trader.OnStateTransition += (from, to) => transition = $"{from}->{to}";
            WorldObjectData reported = default;
            trader.OnStateChanged += (id, data) => reported = data;

            // Entering idle and moving to trade must log exit before enter; the event names the
            // old state by StateName and the new by key, and the data is marked important and
            // saved.
            trader.Init(states, "idle", "", "");
            trader.TransitionToState("trade");
            Assert.Equal(new[] { "enter Idle", "exit Idle", "enter Trade" }, Step.Log);
            Assert.Equal("Idle->trade", transition);
            Assert.True(reported.important);
            Assert.Equal("trade", reported.FSM.currentState);
            Assert.Equal("idle", reported.FSM.entryState);
            Assert.Contains("\"currentState\":\"trade\"", File.ReadAllText(Path.Combine(game.DataPath, "world.json")));

            Step.Log.Clear();
            // Init from data exits the current Trade before entering Idle; an empty currentState
            // falls back to entryState trade.
            trader.Init(new WorldObjectData { id = trader.GetId(), FSM = new FSMData { currentState = "idle", entryState = "trade", states = states } });
            Assert.Equal(new[] { "exit Trade", "enter Idle" }, Step.Log);
            Assert.Equal("idle", trader.CurrentStateKey);
            trader.Init(new WorldObjectData { id = trader.GetId(), FSM = new FSMData { currentState = "", entryState = "trade", states = states } });
            Assert.Equal("trade", trader.CurrentStateKey);
        }
    }
}

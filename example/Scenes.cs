// The example's scene setup: it stands for Unity's scenes, prefabs and assets, which are not written.
// Objects, prefabs and content are made in code and their serialized fields are set as the inspector would.
using System.Collections.Generic;
using alrilix;
using alrilix.bootstrap;
using alrilix.core;
using alrilix.economy;
using alrilix.game;
using alrilix.graphics;
using alrilix.networking;
using alrilix.ui;
using alrilix.yarn;
using KinematicCharacterController.Examples;
using Mirror;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Yarn.Unity;

namespace Dacha.Example
{
    /// <summary>
    /// Register must run before any scene loads. Each builder then makes objects and prefabs,
    /// filling private fields by name through Set. Item and icon state lives in static fields that
    /// BuildEntry rebuilds.
    /// </summary>
    public static class Scenes
    {
        /// <summary>
        /// These numbers must match both the names set in Register and the bit masks built in
        /// PlayerPrefab.
        /// </summary>
        public const int TerrainLayer = 8;
        public const int LootLayer = 9;
        public const int NetTerrainLayer = 10;
        public const int VoxelLayer = 11;
        /// <summary>
        /// The spawn point is at the centre of the 64 by 64 m flat terrain, 5 m up, which equals
        /// that terrain's surface height of 0.5 × 10 m.
        /// </summary>
        public static readonly Vector3 SpawnPoint = new Vector3(32, 5, 32);

        /// <summary>
        /// Each key below becomes the key of a prefab, item or blueprint in this class.
        /// </summary>
        public const string TerrainKey = "352008b7e456e504881733559cb2a2f6";
        public const string SunKey = "f1aebab102d29f74e90c5597222b5a1a";
        public const string PlayerKey = "a39ec9fe6637dc046b8a87e795dffbd4";
        public const string BlueprintKey = "38c7f26e8362b7843b2bfbb82314bb2b";
        public const string EmptyHandKey = "30be5298ad985a74cb03c0cb96d2a6b2";
        public const string DachaMarkerKey = "04a2f26e2d78c4542882a378822f49fc";
        public const string PointerMarkerKey = "df0ac2e1703c1d149b8b0a33a18d23f6";
        public const string ParticlesKey = "8fa42a0486819764082da421c3f9c5c5";

        /// <summary>
        /// The cache maps each icon name to one sprite. BuildEntry clears it, so a rebuilt entry
        /// scene gets new sprites.
        /// </summary>
        private static readonly Dictionary<string, Sprite> sprites = new Dictionary<string, Sprite>();

        /// <summary>
        /// The layer names are set here and each scene name is mapped to the builder the engine
        /// calls when that scene loads.
        /// </summary>
        public static void Register()
        {
            LayerMask.SetLayerName(TerrainLayer, "Terrain");
            LayerMask.SetLayerName(LootLayer, "Loot");
            LayerMask.SetLayerName(NetTerrainLayer, "NetTerrain");
            LayerMask.SetLayerName(VoxelLayer, "Voxel");
            Engine.RegisterScene("entry", BuildEntry);
            Engine.RegisterScene("voxel", BuildVoxel);
        }

        /// <summary>
        /// Passing false keeps local transform values, so a child starts at its parent's origin.
        /// </summary>
        private static GameObject Make(string name, GameObject parent = null)
        {
            var go = new GameObject(name);
            if (parent != null)
                go.transform.SetParent(parent.transform, false);
            return go;
        }

        private static T Add<T>(GameObject go, params (string field, object value)[] fields) where T : Component
        {
            var component = go.AddComponent<T>();
            Set(component, fields);
            return component;
        }

        /// <summary>
        /// Each (name, value) pair goes through Helpers.SetPrivateField in order, so a later pair
        /// for the same name wins. The compiler cannot check field names or value types. The target
        /// is returned for chaining.
        /// </summary>
        private static T Set<T>(T target, params (string field, object value)[] fields)
        {
            foreach (var (field, value) in fields)
                Helpers.SetPrivateField(target, field, value);
            return target;
        }

        private static Sprite Icon(string name)
        {
            if (!sprites.TryGetValue(name, out var sprite))
            {
                // A 1 by 1 texture is enough here; the sprite's name is what Host prints for
                // hotbar icons and portraits.
                sprite = Sprite.Create(new Texture2D(1, 1, TextureFormat.RGBA32, false), new Rect(0, 0, 1, 1), Vector2.zero);
                sprite.name = name;
                sprites[name] = sprite;
            }
            return sprite;
        }

        private static TextMeshProUGUI Text(string name, GameObject parent, string text = "")
        {
            var label = Make(name, parent).AddComponent<TextMeshProUGUI>();
            label.text = text;
            return label;
        }

        /// <summary>
        /// The order matters: the caption becomes the first child, which Host.Caption reads.
        /// </summary>
        private static Button Button(string name, GameObject parent, string caption)
        {
            var go = Make(name, parent);
            go.AddComponent<Image>();
            Text("caption", go, caption);
            return go.AddComponent<Button>();
        }

        private static GameObject Canvas(string name)
        {
            var go = Make(name);
            go.AddComponent<RectTransform>();
            go.AddComponent<Canvas>();
            return go;
        }

        // ---------- scene "entry" ----------
        private static void BuildEntry()
        {
            // The icon cache is cleared and Items rebuilt before any prefab is made, because Loot
            // looks items up in Items by key and the CMS takes all of its values.
            sprites.Clear();
            Items = MakeItems();
            // These UI prefabs go to UIFactory as one list. Each view sets its own 'key' field,
            // for example 'main-menu'.
            var uiPrefabs = new List<GameObject> { MainMenu(), AddressInput(), QuickPanel(), QuickCell(), Cooldown(), Tip(), ButtonView() };

            Make("Localization").AddComponent<alrilix.core.Localization>();

            var factory = Make("UIFactory");
            // Four separate unparented canvases fill the root, header, footer and world slots.
            Add<UIFactory>(factory, ("uiPrefabs", uiPrefabs), ("root", Canvas("root")), ("headerCanvas", Canvas("header")),
                ("footerCanvas", Canvas("footer")), ("worldCanvas", Canvas("world")));

            var network = Make("NetworkManager");
            var transport = network.AddComponent<LoopbackTransport>();
            Add<DachaNetworkManager>(network, ("transport", transport));

            var entry = Make("EntryPoint");
            var initialData = entry.AddComponent<AsyncInitialDataProvider>();
            var worldData = entry.AddComponent<AsyncWorldDataProvider>();
            // The CMS receives every world-object prefab, every view prefab, all items and the
            // single start blueprint.
            var cms = Add<WorldCMS>(entry, ("objectPrefabs", ObjectPrefabs()), ("viewPrefabs", ViewPrefabs()),
                ("items", new List<Item>(Items.Values)), ("blueprints", new List<WorldObjectBlueprint> { Blueprint() }));
            // EntryPoint gets both data providers from its own object, plus the CMS.
            Add<EntryPoint>(entry, ("initialDataProvider", initialData), ("worldDataProvider", worldData), ("worldCMS", cms));
        }

        private static GameObject MainMenu() => Engine.Prefab("main-menu", root =>
        {
            root.AddComponent<RectTransform>();
            var menu = Add<UIViewMainMenu>(root, ("key", "main-menu"));
            // The object names here are what 'click single' matches, and the captions are what
            // 'click Single' matches.
            menu.singleButton = Button("single", root, "Single");
            menu.hostButton = Button("host", root, "Host");
            menu.clientButton = Button("client", root, "Client");
            menu.deleteSavesButton = Button("delete", root, "Delete saves");
        });

        private static GameObject AddressInput() => Engine.Prefab("address-input", root =>
        {
            root.AddComponent<RectTransform>();
            var field = Make("address", root).AddComponent<TMP_InputField>();
            var apply = Button("apply", root, "Apply");
            // Apply starts non-interactable, so Host reports it as disabled until something
            // enables it.
            apply.interactable = false;
            Add<UIViewAddressInput>(root, ("key", "address-input"), ("addressField", field), ("applyButton", apply));
        });

        private static GameObject QuickPanel() => Engine.Prefab("quick-panel", root =>
        {
            root.AddComponent<RectTransform>();
            var cells = Make("cells", root);
            cells.AddComponent<HorizontalLayoutGroup>();
            // The layoutGroup field receives the 'cells' GameObject itself, not its
            // HorizontalLayoutGroup component.
            Add<UIViewQuickPanel>(root, ("key", "quick-panel"), ("layoutGroup", cells));
        });

        private static GameObject QuickCell() => Engine.Prefab("quick-cell", root =>
        {
            root.AddComponent<RectTransform>();
            var cell = root.AddComponent<Image>();
            var icon = Make("icon", root).AddComponent<Image>();
            // The icon starts disabled, which Host prints as '-' for an empty cell.
            icon.enabled = false;
            // Host compares the background colour against 'active' to mark the selected cell.
            Add<UIViewQuickCell>(root, ("key", "quick-cell"), ("numLabel", Text("num", root)), ("cell", cell), ("icon", icon),
                ("normal", Color.white), ("active", Color.yellow));
        });

        private static GameObject Cooldown() => Engine.Prefab("cooldown", root =>
        {
            root.AddComponent<RectTransform>();
            var bar = Make("bar", root).AddComponent<RectTransform>();
            // The 'bar' child's RectTransform is the private panel whose size Host reports.
            Add<UIViewCooldown>(root, ("key", "cooldown"), ("panel", bar));
        });

        private static GameObject ButtonView() => Engine.Prefab("button", root =>
        {
            root.AddComponent<RectTransform>();
            root.AddComponent<Image>();
            // This uses the same caption-as-first-child layout as Button, with the fixed caption
            // 'Use'.
            Text("caption", root, "Use");
            root.AddComponent<Button>();
            Add<UIViewButton>(root, ("key", "button"));
        });

        private static GameObject Tip() => Engine.Prefab("tip", root =>
        {
            root.AddComponent<RectTransform>();
            var icon = Make("icon", root).AddComponent<Image>();
            Add<UIViewTip>(root, ("key", "tip"), ("icon", icon), ("label", Text("label", root)));
        });

        // ---------- items ----------
        private static Dictionary<string, Item> Items;

        /// <summary>
        /// The object name and the key field both take the key, and the icon sprite is named after
        /// it, so the hotbar prints keys. The common fields are set first and the extra fields
        /// after, so an extra field can override them. The cost sets only time, so its resources
        /// value stays 0.
        /// </summary>
        private static T Item<T>(string key, string name, float time, params (string, object)[] fields) where T : Item
        {
            var item = ScriptableObject.CreateInstance<T>();
            item.name = key;
            item.Name = name;
            Set(item, ("key", key), ("icon", Icon(key)), ("cost", new ItemCost { time = time }));
            return Set(item, fields);
        }

        private static Dictionary<string, Item> MakeItems()
        {
            var list = new List<Item>
            {
                Item<HandItem>("hand", "Hand", 0.3f),
                Item<HandItem>(EmptyHandKey, "Empty hand", 0.3f),
                Item<SeedItem>("seed-carrot", "Carrot seed", 0.5f, ("plantKey", "plant-carrot")),
                Item<ShovelItem>("shovel", "Shovel", 0.5f, ("amount", -0.5f), ("brushSize", 4f), ("height", 1f), ("isGardenTool", true)),
                Item<RakeItem>("rake", "Rake", 0.5f, ("amount", 0.5f), ("brushSize", 6f), ("height", 1f), ("isGardenTool", true)),
                Item<SickleItem>("sickle", "Sickle", 0.5f, ("amount", 1f), ("brushSize", 4f), ("height", 1f), ("isGardenTool", true)),
                Item<PoopItem>("poop", "Poop", 0.5f, ("spawnKey", "loot-carrot")),
                Item<PlantItem>("carrot", "Carrot", 0.3f, ("isStackable", true)),
            };
            // Items are keyed by each item's Key, and a repeated key keeps the later item.
            var result = new Dictionary<string, Item>();
            foreach (var item in list)
                result[item.Key] = item;
            return result;
        }

        // ---------- views ----------
        private static List<GameObject> ViewPrefabs() => new List<GameObject>
        {
            Marker(DachaMarkerKey), Marker(PointerMarkerKey),
            Engine.Prefab("particles", root => Add<ParticlesView>(root, ("key", ParticlesKey))),
            PlantStage("carrot-stage-0"), PlantStage("carrot-stage-1"), PlantStage("carrot-stage-2"),
            Engine.Prefab("hero", Hero),
        };

        /// <summary>
        /// Both marker keys share the prefab name 'marker'; only the key field tells them apart.
        /// </summary>
        private static GameObject Marker(string key) => Engine.Prefab("marker", root =>
        {
            Add<InteractMarkerView>(root, ("key", key), ("material", new Material(Shader.Find("marker"))));
            var mesh = Make("mesh", root);
            mesh.AddComponent<MeshFilter>();
            mesh.AddComponent<MeshRenderer>();
        });

        private static GameObject PlantStage(string key) => Engine.Prefab(key, root => Add<PlantView>(root, ("key", key)));

        /// <summary>
        /// This builds the hero view prefab and is also used for the 'hero' child inside the player
        /// prefab.
        /// </summary>
        private static void Hero(GameObject root)
        {
            root.AddComponent<Animator>();
            Add<HeroView>(root, ("key", "hero"));
        }

        // ---------- world objects ----------
        private static GameObject WorldObject<T>(string name, string key, System.Action<GameObject> build = null, int layer = 0)
            where T : WorldObject => Engine.Prefab(name, root =>
        {
            // The layer is set first, and the key-bearing component is added before build runs, so
            // build can fetch it with GetComponent.
            root.layer = layer;
            Add<T>(root, ("key", key));
            build?.Invoke(root);
        });

        private static BoxCollider Box(GameObject go, Vector3 size)
        {
            var box = go.AddComponent<BoxCollider>();
            // The centre is raised by half the height so the box sits on the origin; a size of (1,
            // 2, 1) spans y from 0 to 2.
            box.center = new Vector3(0, size.y / 2, 0);
            box.size = size;
            return box;
        }

        /// <summary>
        /// The CMS receives prefabs in this order. Every Loot entry depends on Items already being
        /// built.
        /// </summary>
        private static List<GameObject> ObjectPrefabs() => new List<GameObject>
        {
            TerrainPrefab(), SunPrefab(), PlayerPrefab(), TraderPrefab(), DachaPrefab(), PlantPrefab(),
            Loot("loot-shovel", "shovel"), Loot("loot-rake", "rake"), Loot("loot-sickle", "sickle"),
            Loot("loot-poop", "poop"), Loot("loot-carrot", "carrot"), VoxelWorldPrefab(),
        };

        private static GameObject VoxelWorldPrefab()
        {
            // One materials list serves both the renderer, as an array copy, and VoxelChunk's
            // materials field.
            var materials = new List<Material> { new Material(Shader.Find("ground")), new Material(Shader.Find("grass")) };
            var chunk = Engine.Prefab("voxel-chunk", root =>
            {
                root.layer = VoxelLayer;
                root.AddComponent<MeshRenderer>().materials = materials.ToArray();
                Add<VoxelChunk>(root, ("materials", materials));
            });
            // The chunk prefab is assigned inside the build callback, after WorldObject has added
            // VoxelWorld.
            return WorldObject<VoxelWorld>("voxel-world", "voxel-world", root => root.GetComponent<VoxelWorld>().chunkPrefab = chunk);
        }

        private static GameObject Loot(string key, string item) => WorldObject<Loot>(key, key, root =>
        {
            Set(root.GetComponent<Loot>(), ("item", Items[item]));
            Box(root, new Vector3(0.6f, 0.6f, 0.6f));
            // Only the poop loot gets a FragileTerrainObserver.
            if (item == "poop")
                root.AddComponent<FragileTerrainObserver>();
        }, LootLayer);

        private static TerrainData FlatTerrain()
        {
            // A heightmap of 129 samples per side over 64 m gives 0.5 m spacing (64 / 128). Every
            // height is 0.5, so the surface lies at 0.5 × 10 = 5 m, the same as SpawnPoint's
            // height.
            var data = new TerrainData { heightmapResolution = 129, size = new Vector3(64, 10, 64) };
            data.SetDetailResolution(129, 16);
            var flat = new float[129, 129];
            // The array is indexed [y, x], the row-major layout SetHeights takes.
            for (int y = 0; y < 129; y++)
                for (int x = 0; x < 129; x++)
                    flat[y, x] = 0.5f;
            data.SetHeights(0, 0, flat);
            return data;
        }

        private static GameObject TerrainPrefab()
        {
            var chunk = Engine.Prefab("terrain-chunk", root => root.AddComponent<TerrainChunk>());
            // Each call to FlatTerrain makes new data. The Terrain and its collider here share
            // this one TerrainData object.
            var data = FlatTerrain();
            return WorldObject<alrilix.core.TerrainWorld>("terrain-world", TerrainKey, root =>
            {
                root.AddComponent<Terrain>().terrainData = data;
                root.AddComponent<TerrainCollider>().terrainData = data;
                Set(root.GetComponent<alrilix.core.TerrainWorld>(), ("chunkPrefab", chunk),
                    ("detailGrass", new Material(Shader.Find("grass"))), ("ground", new Material(Shader.Find("ground"))));
            }, TerrainLayer);
        }

        private static GameObject SunPrefab() => WorldObject<SunPositionController>("sun", SunKey, root =>
        {
            var light = Make("sun-light", root).AddComponent<Light>();
            var sun = root.GetComponent<SunPositionController>();
            sun.directionalLight = light;
            Set(sun, ("daylightBrightnessCurve", AnimationCurve.Linear(0, 0, 1, 1)));
        });

        private static GameObject PlayerPrefab() => WorldObject<ExamplePlayer>("player", PlayerKey, root =>
        {
            root.AddComponent<Inventory>();
            var fly = root.AddComponent<FreeFly>();
            fly.uiAnchor = Make("ui-anchor", root).transform;
            fly.reach = 40f;
            // The objectLayer mask has every bit set except the NetTerrain layer; for example, ~(1
            // << 10) clears only bit 10. The blockLayer mask holds only the Voxel layer bit.
            fly.objectLayer = ~(1 << NetTerrainLayer);
            fly.blockLayer = 1 << VoxelLayer;
            Hero(Make("hero", root));
        });

        private static GameObject TraderPrefab() => WorldObject<Trader>("trader", "trader", root =>
        {
            Box(root, new Vector3(1, 2, 1));
            var bubble = Make("bubble", root);
            Text("bubble-text", bubble, "!");
            var runner = root.AddComponent<DialogueRunner>();
            // The Yarn project is compiled from the 'Dialogue/trader' text resource when the
            // prefab is built.
            runner.YarnProject = YarnProject.FromSource(Resources.Load<TextAsset>("Dialogue/trader").text);
            // The 'bubble' child, which holds the '!' text, is passed in. The dialogue starts at
            // node 'Start'.
            Add<DialogueManager>(root, ("startNode", "Start"), ("keysForDialogue", new List<string> { "$met_trader" }), ("bubble", bubble));
        });

        private static GameObject DachaPrefab() => WorldObject<alrilix.game.Dacha>("dacha", "dacha", root => Box(root, new Vector3(3, 2, 3)));

        private static GameObject PlantPrefab() => WorldObject<Plant>("plant-carrot", "plant-carrot", root =>
        {
            // Three grow states cover iterations 0 to 2, and each state's view key matches a
            // PlantStage prefab.
            Set(root.GetComponent<Plant>(), ("growTime", 3), ("resultPlant", "loot-carrot"), ("growStates", new List<GrowState>
            {
                new GrowState { iteration = 0, viewKey = "carrot-stage-0" },
                new GrowState { iteration = 1, viewKey = "carrot-stage-1" },
                new GrowState { iteration = 2, viewKey = "carrot-stage-2" },
            }));
            Box(root, new Vector3(0.5f, 0.5f, 0.5f));
            root.AddComponent<StickyTerrainObserver>();
            // The stage-0 view child is present from the start and matches the first grow state.
            Add<PlantView>(Make("carrot-stage-0", root), ("key", "carrot-stage-0"));
        });

        private static WorldObjectBlueprint Blueprint()
        {
            var source = Engine.Prefab("start-plot", root =>
            {
                // Each placed child is a bare WorldObject carrying only a key that matches a
                // prefab key in ObjectPrefabs. Positions are local to the blueprint root.
                void Place(string name, string key, Vector3 at)
                {
                    var go = Make(name, root);
                    Add<WorldObject>(go, ("key", key));
                    go.transform.localPosition = at;
                }
                Place("trader", "trader", new Vector3(-4, 0, 6));
                Place("dacha", "dacha", new Vector3(5, 0, 8));
                Place("loot-shovel", "loot-shovel", new Vector3(-3, 0, 3));
                Place("loot-rake", "loot-rake", new Vector3(-1.5f, 0, 3));
                Place("loot-sickle", "loot-sickle", new Vector3(0, 0, 3));
                Place("loot-poop", "loot-poop", new Vector3(1.5f, 0, 3));
                Place("loot-carrot", "loot-carrot", new Vector3(3, 0, 3));
                // Two carrot loot entries share one name, so a lookup by name returns whichever is
                // live first.
                Place("loot-carrot", "loot-carrot", new Vector3(3, 0, 4.5f));
            });
            var blueprint = ScriptableObject.CreateInstance<WorldObjectBlueprint>();
            return Set(blueprint, ("key", BlueprintKey), ("source", source));
        }

        // ---------- scene "voxel" ----------
        private static void BuildVoxel()
        {
            var saver = Make("WorldSaver");
            saver.AddComponent<WorldSaver>();
            saver.AddComponent<alrilix.core.VariableStorage>();

            var spawn = Make("spawn-point");
            // The tag marks the object as the spawn point; it is placed at SpawnPoint.
            spawn.tag = "spawn-point";
            spawn.transform.position = SpawnPoint;

            var camera = Make("Main Camera");
            camera.tag = "MainCamera";
            camera.AddComponent<Camera>();
            // The camera sits 7 m above and 6 m behind the spawn and looks 4 m past it: from (32,
            // 12, 26) toward (32, 5, 36). This camera is what Host's aim command projects through.
            camera.transform.position = SpawnPoint + new Vector3(0, 7, -6);
            camera.transform.rotation = Quaternion.LookRotation(SpawnPoint + new Vector3(0, 0, 4) - camera.transform.position, Vector3.up);

            Make("Directional Light").AddComponent<Light>();

            var netTerrain = Make("net-terrain");
            // The networked terrain sits on its own layer, which the player's objectLayer mask
            // leaves out. It also gets its own flat data, built the same way as the core
            // terrain's.
            netTerrain.layer = NetTerrainLayer;
            var netData = FlatTerrain();
            netTerrain.AddComponent<Terrain>().terrainData = netData;
            netTerrain.AddComponent<TerrainCollider>().terrainData = netData;
            netTerrain.AddComponent<alrilix.networking.TerrainWorld>();

            DialogueView();
        }

        private static void DialogueView()
        {
            var root = Canvas("dialogue");
            var view = root.AddComponent<FullScreenDialogueView>();
            var click = root.AddComponent<Button>();
            // Clicking the dialogue canvas itself calls the view's OnClick.
            click.onClick.AddListener(view.OnClick);
            var options = Make("options", root);
            options.AddComponent<VerticalLayoutGroup>();
            var left = Make("left", root);
            var right = Make("right", root);
            var optionPrefab = Engine.Prefab("option", option =>
            {
                option.AddComponent<Image>();
                Text("caption", option);
                var button = option.AddComponent<Button>();
                var handler = option.AddComponent<DialogueOptionButton>();
                button.onClick.AddPersistentListener(handler.OnClicked);
            });
            // One portrait prefab, named 'trader', whose Image sprite 'trader-portrait' is the
            // name Host prints for a portrait.
            var portrait = Engine.Prefab("trader", p => p.AddComponent<Image>().sprite = Icon("trader-portrait"));
            // There are two anchors, left then right, and Host prints the name of the anchor a
            // portrait is parented to.
            Set(view, ("optionView", optionPrefab), ("textField", Text("text", root)), ("nameField", Text("speaker", root)),
                ("portraitPrefabs", new List<GameObject> { portrait }), ("anchors", new List<Transform> { left.transform, right.transform }));
        }
    }
}

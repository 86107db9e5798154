// The program's start: the host's part of Unity. It registers the scenes, loads "entry", runs the frame loop
// and turns typed lines into input (one command a line, each followed by one frame; the end of input quits).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using alrilix.core;
using alrilix.ui;
using KinematicCharacterController.Examples;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;

namespace Dacha.Example
{
    public class Host
    {
        /// <summary>
        /// An optional first argument replaces the persistent data path before any scene is built.
        /// The loop reads first and stops at end of input or when Execute returns false for quit.
        /// In both cases Quit still runs.
        /// </summary>
        public static void Main(string[] args)
        {
            if (args.Length > 0)
                Application.persistentDataPath = args[0];
            var host = new Host();
            host.Start();
            string line;
            while ((line = Console.ReadLine()) != null && host.Execute(line)) { }
            host.Quit();
        }

        public void Start()
        {
            Scenes.Register();
            Engine.LoadScene("entry");
            Engine.Frame();
        }

        public void Quit() => Application.Quit();

        public bool Execute(string line)
        {
            // The line is split into at most two parts, the command word and the rest, so an
            // argument may contain spaces. A blank or whitespace-only line gives no parts and
            // returns without running a frame.
            var parts = line.Trim().Split(' ', 2, StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length == 0)
                return true;
            string arg = parts.Length > 1 ? parts[1].Trim() : "";
            switch (parts[0])
            {
                case "quit":
                    return false;
                case "click":
                    // The object-name lookup runs first and does not check visibility. If no
                    // object has that name, or the named object has no Button, the lookup falls
                    // back to the first shown button whose caption equals the argument. For
                    // example, 'click Single' misses the object named 'single', because the match
                    // is case-sensitive, and then finds that button by its caption.
                    var button = Find(arg)?.GetComponent<Button>() ?? Live().Select(go => go.GetComponent<Button>())
                        .FirstOrDefault(b => b != null && Shown(b) && Caption(b) == arg);
                    // A button that is not interactable is reported rather than clicked.
                    if (button == null) Console.WriteLine($"no button '{arg}'");
                    else if (!button.interactable) Console.WriteLine($"button '{arg}' is disabled");
                    else button.Click();
                    break;
                case "type":
                    // The first word names the field and the rest, spaces kept, becomes its text.
                    // For example, 'type address host name' sets the field 'address' to 'host
                    // name'. With no rest, the field is cleared to an empty string.
                    var words = arg.Split(' ', 2);
                    var field = Find(words[0])?.GetComponent<TMP_InputField>();
                    if (field == null) Console.WriteLine($"no input field '{words[0]}'");
                    else field.text = words.Length > 1 ? words[1] : "";
                    break;
                case "key":
                    // Key names are parsed case-sensitively against the Input System Key enum, for
                    // example 'key Space'. The key is set for exactly one extra frame and cleared
                    // before the closing frame, so one key command runs two frames in all.
                    if (!Enum.TryParse(arg, out Key key)) { Console.WriteLine($"unknown key '{arg}'"); break; }
                    Keyboard.current.SetKey(key, true);
                    Engine.Frame();
                    Keyboard.current.SetKey(key, false);
                    break;
                case "hold":
                case "release":
                    // Any argument other than 'right' selects button 0. Unlike key, nothing here
                    // clears the button afterwards; that takes a separate release command.
                    Mouse.current.SetButton(arg == "right" ? 1 : 0, parts[0] == "hold");
                    break;
                case "point":
                    var xy = arg.Split(' ');
                    // Two numbers separated by exactly one space are expected, parsed with the
                    // invariant culture so '.' is the decimal mark, for example 'point 400 300'. A
                    // doubled space gives an empty part and a missing number gives too few parts,
                    // and either one throws out of Execute.
                    Mouse.current.SetPosition(new Vector2(float.Parse(xy[0], CultureInfo.InvariantCulture), float.Parse(xy[1], CultureInfo.InvariantCulture)));
                    break;
                case "aim":
                    var target = Find(arg);
                    if (target == null) { Console.WriteLine($"nothing named '{arg}'"); break; }
                    var collider = target.GetComponentInChildren<Collider>();
                    // The target is the bounds centre of the first collider on the object or its
                    // children. A terrain collider is skipped because its bounds span the whole
                    // terrain. That case and objects without colliders use the transform position.
                    var point = collider != null && !(collider is TerrainCollider) ? collider.bounds.center : target.transform.position;
                    // This needs a tagged main camera; BuildVoxel creates one. The depth component
                    // of the screen point is dropped.
                    var screen = Camera.main.WorldToScreenPoint(point);
                    Mouse.current.SetPosition(new Vector2(screen.x, screen.y));
                    break;
                case "wait":
                    // The seconds are parsed with the invariant culture, and a bad number throws.
                    // The usual closing frame still runs after Engine.Run returns.
                    Engine.Run(float.Parse(arg, CultureInfo.InvariantCulture));
                    break;
                case "look":
                    Console.Write(Look());
                    break;
                default:
                    Console.WriteLine($"unknown command '{parts[0]}'");
                    break;
            }
            // Every command that returns normally ends here with one frame, including unknown
            // commands and failed lookups. Only quit, blank lines and exceptions skip this frame.
            Engine.Frame();
            return true;
        }

        /// <summary>
        /// Only objects that still exist and are active in the hierarchy are kept. Find and most of
        /// Look's queries search only these.
        /// </summary>
        private static IEnumerable<GameObject> Live() => Engine.SceneObjects.Where(go => go != null && go.activeInHierarchy);

        /// <summary>
        /// An exact name match wins. Otherwise the lookup accepts an instantiated copy, whose name
        /// carries '(Clone)'; for example, 'player' also finds 'player(Clone)'. Null comes back
        /// when neither name is live.
        /// </summary>
        private static GameObject Find(string name) =>
            Live().FirstOrDefault(go => go.name == name) ?? Live().FirstOrDefault(go => go.name == name + "(Clone)");

        /// <summary>
        /// A component counts as shown when no Canvas on its own object or on any ancestor is
        /// disabled, and its object is active in the hierarchy.
        /// </summary>
        private static bool Shown(Component component)
        {
            for (var t = component.transform; t != null; t = t.parent)
                if (t.GetComponent<Canvas>() is Canvas canvas && !canvas.enabled)
                    return false;
            return component.gameObject.activeInHierarchy;
        }

        /// <summary>
        /// One line is collected per fact, and a section with nothing to report adds no line. The
        /// lines are joined and end with a newline, so a scene with nothing to show yields just a
        /// newline.
        /// </summary>
        public string Look()
        {
            var lines = new List<string>();
            var buttons = Live().Select(go => go.GetComponent<Button>()).Where(b => b != null && Shown(b) && b.enabled)
                .Select(b => (b.interactable ? b.name : b.name + "(disabled)") + (Caption(b) is string c ? $"[{c}]" : "")).ToList();
            if (buttons.Count > 0) lines.Add("buttons: " + string.Join(" ", buttons));
            foreach (var field in Live().Select(go => go.GetComponent<TMP_InputField>()).Where(f => f != null && Shown(f)))
                lines.Add($"field {field.name}: {field.text}");
            foreach (var text in Live().Select(go => go.GetComponent<TMP_Text>()).Where(t => t != null && Shown(t) && t.enabled && !string.IsNullOrEmpty(t.text)))
                if (!(text.transform.parent?.GetComponent<Button>() is Button b && b.transform.GetChild(0) == text.transform) && text.GetComponentInParent<UIViewQuickCell>() == null && text.GetComponentInParent<UIViewTip>() == null)
                    lines.Add($"text {text.name}: {text.text}");

            var cells = Live().Select(go => go.GetComponent<UIViewQuickCell>()).Where(c => c != null).ToList();
            if (cells.Count > 0)
                lines.Add("hotbar: " + string.Join(" ", cells.Select(Cell)));
            var player = UnityEngine.Object.FindObjectsByType<ExamplePlayer>(FindObjectsSortMode.None).FirstOrDefault(p => p.isLocalPlayer);
            if (player != null && player.Inventory != null)
                lines.Add("inventory: " + string.Join(", ", player.Inventory.slots.Select(s => $"{s.item.Key} x{s.amount}"))
                    + $"; current: {player.Inventory.CurrentItem?.Key}");
            // Ground heights are reported only when a local player with a FreeFly has a terrain
            // world.
            var terrain = player != null && player.FreeFly != null ? player.FreeFly.terrainWorld : null;
            if (terrain != null)
            {
                // The heights form a 3 by 3 grid, 1 m apart, around the private target point,
                // printed from the larger-z row down. Each position is divided by the terrain size
                // into the 0..1 coordinates GetInterpolatedHeight expects. On the flat 64 by 10 by
                // 64 terrain, x 32 maps to 32/64 = 0.5, and each sample prints 5.00, which is 0.5
                // of 10 m.
                var at = Helpers.GetPrivateField<alrilix.economy.TerrainContext>(player.FreeFly, "terrainContext").targetPoint;
                var rows = new List<string>();
                for (int dz = 1; dz >= -1; dz--)
                    rows.Add(string.Join(" ", Enumerable.Range(-1, 3).Select(dx => terrain.TData.GetInterpolatedHeight(
                        (at.x + dx) / terrain.TData.size.x, (at.z + dz) / terrain.TData.size.z).ToString("0.00", CultureInfo.InvariantCulture))));
                lines.Add($"ground at ({at.x:0.0}, {at.z:0.0}), 1 m apart: {string.Join(" / ", rows)}; resource: {player.FreeFly.resource:0.###}");
            }
            foreach (var plant in UnityEngine.Object.FindObjectsByType<alrilix.game.Plant>(FindObjectsSortMode.None))
                lines.Add($"plant {plant.GetKey()} at ({plant.transform.position.x:0.0}, {plant.transform.position.z:0.0}): iteration {plant.Iteration}, views "
                    + string.Join(" ", plant.GetComponentsInChildren<alrilix.graphics.PlantView>().Select(v => v.Key)));
            var loot = UnityEngine.Object.FindObjectsByType<alrilix.economy.Loot>(FindObjectsSortMode.None);
            if (loot.Length > 0)
                lines.Add("loot: " + string.Join(", ", loot.Select(l => $"{l.GetKey()} ({l.transform.position.x:0.0}, {l.transform.position.z:0.0})")));
            foreach (var cooldown in Live().Select(go => go.GetComponent<UIViewCooldown>()).Where(c => c != null))
            {
                var bar = Helpers.GetPrivateField<RectTransform>(cooldown, "panel").sizeDelta;
                var anchor = cooldown.GetComponent<RectTransform>().position;
                lines.Add($"cooldown: {bar.x:0.#}x{bar.y:0.#} at ({anchor.x:0}, {anchor.y:0})");
            }
            foreach (var tip in Live().Select(go => go.GetComponent<UIViewTip>()).Where(t => t != null))
                lines.Add($"tip: {Helpers.GetPrivateField<TextMeshProUGUI>(tip, "label").text} [{Helpers.GetPrivateField<Image>(tip, "icon").sprite?.name}]");
            foreach (var view in Live().Select(go => go.GetComponent<FullScreenDialogueView>()).Where(v => v != null && Shown(v)))
                if (Helpers.GetPrivateField<GameObject>(view, "currentPortrait") is GameObject portrait && portrait != null)
                    lines.Add($"portrait: {portrait.GetComponent<Image>().sprite.name} at {portrait.transform.parent.name}");
            foreach (var label in GUILayout.FrameLabels)
                lines.Add("gui: " + label);
            return string.Join(Environment.NewLine, lines) + Environment.NewLine;
        }

        /// <summary>
        /// The caption is the TMP_Text on the first child, as Scenes.Button and ButtonView lay it
        /// out. It is null when there is no child or that child has no TMP_Text.
        /// </summary>
        private static string Caption(Button button) =>
            button.transform.childCount > 0 ? button.transform.GetChild(0).GetComponent<TMP_Text>()?.text : null;

        private static string Cell(UIViewQuickCell cell)
        {
            var icon = Helpers.GetPrivateField<Image>(cell, "icon");
            // A cell is active when its background colour equals its private 'active' colour,
            // yellow in Scenes, and is then marked with '*'. For example, '[1 shovel*]' appears
            // when the number label reads 1 and the icon sprite is named after the shovel key.
            bool active = Helpers.GetPrivateField<Image>(cell, "cell").color == Helpers.GetPrivateField<Color>(cell, "active");
            // '-' marks an empty cell: its icon is disabled or has no sprite. The prefab starts
            // with the icon disabled.
            string item = icon.enabled && icon.sprite != null ? icon.sprite.name : "-";
            return $"[{Helpers.GetPrivateField<TextMeshProUGUI>(cell, "numLabel").text} {item}{(active ? "*" : "")}]";
        }
    }
}

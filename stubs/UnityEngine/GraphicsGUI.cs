// Stand-in for Unity's immediate-mode GUI: GUI, GUILayout, GUIStyle, GUIStyleState, GUISkin, Gizmos (not Unity's code).
using System.Collections.Generic;

namespace UnityEngine
{
    public class GUIStyleState
    {
        public Color textColor { get; set; } = Color.white;
    }

    public class GUIStyle
    {
        public int fontSize { get; set; }
        public GUIStyleState normal { get; set; } = new GUIStyleState();
        public GUIStyle() { }
        public GUIStyle(GUIStyle other)
        {
            fontSize = other.fontSize;
            normal = new GUIStyleState { textColor = other.normal.textColor };
        }
    }

    public class GUISkin : Object
    {
        public GUIStyle label { get; set; } = new GUIStyle { fontSize = 12 };
    }

    public static class GUI
    {
        static GUI() => Engine.Resetting += () => skin = new GUISkin();
        public static GUISkin skin { get; set; } = new GUISkin();
    }

    public static class GUILayout
    {
        public static readonly List<string> FrameLabels = new();
        static readonly Stack<Rect> areas = new();
        static GUILayout()
        {
            Engine.FrameStarted += () => { FrameLabels.Clear(); areas.Clear(); };
            Engine.Resetting += () => { FrameLabels.Clear(); areas.Clear(); };
        }
        public static void BeginArea(Rect screenRect) => areas.Push(screenRect);
        public static void EndArea()
        {
            if (areas.Count == 0) throw new System.ArgumentException("You are ending an area that was never begun");
            areas.Pop();
        }
        public static void Label(string text) => FrameLabels.Add(text);
        /// <summary>
        /// The style is ignored and nothing is drawn. The text is only added to FrameLabels,
        /// whereas Unity lays out and draws the label using that style.
        /// </summary>
        public static void Label(string text, GUIStyle style) => FrameLabels.Add(text);
    }

    public static class Gizmos
    {
        static Gizmos() => Engine.Resetting += () => color = Color.white;
        public static Color color { get; set; } = Color.white;
        // Gizmos are drawn only in Unity's editor: in a player they draw nothing.
        public static void DrawWireCube(Vector3 center, Vector3 size) { }
        public static void DrawSphere(Vector3 center, float radius) { }
    }
}

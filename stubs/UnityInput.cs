// Stand-in for UnityEngine's input, cursor, screen, time and immediate-mode GUI, driven by the host frame by frame.
using System.Collections.Generic;
using System.Globalization;

namespace UnityEngine
{
    public enum KeyCode
    {
        A,
        D,
        E,
        K,
        Q,
        S,
        W,
        PageUp,
        PageDown,
        KeypadMinus,
        KeypadPlus
    }

    public static class Input
    {
        /// <summary>
        /// At most one key is held per frame, where Unity tracks every key at once.
        /// </summary>
        private static KeyCode? held;
        private static KeyCode? heldBefore;

        // Host side: the key held in the frame that starts now, or none.
        public static void NextFrame(KeyCode? key)
        {
            heldBefore = held;
            held = key;
        }

        public static bool GetKey(KeyCode key) => held == key;
        public static bool GetKeyDown(KeyCode key) => held == key && heldBefore != key;
    }

    public enum CursorLockMode
    {
        None,
        Locked
    }

    public static class Cursor
    {
        public static bool visible;
        public static CursorLockMode lockState;
    }

    public static class Screen
    {
        /// <summary>
        /// Fixed at 1920 by 1080 whatever the window, unlike Unity.
        /// </summary>
        public static int width => 1920;
        public static int height => 1080;
    }

    public static class Time
    {
        public static float fixedDeltaTime => 0.02f;
    }

    public struct Color
    {
        public float r;
        public float g;
        public float b;

        public Color(float r, float g, float b)
        {
            this.r = r;
            this.g = g;
            this.b = b;
        }

        public static Color black => new Color(0f, 0f, 0f);
        public static Color white => new Color(1f, 1f, 1f);
    }

    public struct Rect
    {
        public float x;
        public float y;
        public float width;
        public float height;

        public Rect(float x, float y, float width, float height)
        {
            this.x = x;
            this.y = y;
            this.width = width;
            this.height = height;
        }

        public override string ToString() => string.Format(CultureInfo.InvariantCulture, "(x:{0}, y:{1}, width:{2}, height:{3})", x, y, width, height);
    }

    public class GUIStyle
    {
        public int fontSize;
    }

    public class GUISkin
    {
        public GUIStyle button = new GUIStyle();
        public GUIStyle box = new GUIStyle();
        public GUIStyle label = new GUIStyle();
    }

    public static class GUI
    {
        public static Color backgroundColor;
        public static Color contentColor;
        public static GUISkin skin { get; } = new GUISkin();

        // Host side: the controls drawn in the last GUI pass, and the click that the pass holds.
        public static readonly List<(Rect rect, string text)> drawn = new List<(Rect rect, string text)>();
        internal static (float x, float y)? click;

        public static void Box(Rect position, string text) => drawn.Add((position, text));

        public static bool Button(Rect position, string text)
        {
            drawn.Add((position, text));
            // True in each pass that holds a click inside the rect, left and top edges included;
            // Unity's button reports a click once, on release.
            return click is { } point && point.x >= position.x && point.x < position.x + position.width
                && point.y >= position.y && point.y < position.y + position.height;
        }
    }
}

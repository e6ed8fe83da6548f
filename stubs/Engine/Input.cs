// Stand-in for Unity's Input, KeyCode, Cursor, Screen, PlayerPrefs and Debug; the host sets the input state (SetKey, SetAxis are the stand-in's own).
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace UnityEngine
{
    public enum KeyCode
    {
        None, Tab, Escape, Space, Alpha1, Alpha2, Alpha3, Alpha4, A, D, R, S, W,
        UpArrow, DownArrow, RightArrow, LeftArrow, LeftShift, LeftControl, LeftAlt, Mouse0, Mouse1,
    }

    public static class Input
    {
        static readonly HashSet<KeyCode> held = new HashSet<KeyCode>(), pressed = new HashSet<KeyCode>();
        static readonly Dictionary<string, float> axes = new Dictionary<string, float>();

        public static Vector2 mouseScrollDelta { get; set; }

        public static bool GetKey(KeyCode key) => held.Contains(key);
        /// <summary>True only in the frame the key went down.</summary>
        public static bool GetKeyDown(KeyCode key) => pressed.Contains(key);
        public static bool GetMouseButton(int button) => held.Contains(KeyCode.Mouse0 + button);

        /// <summary>An axis as Unity's default input settings map it (A/D, W/S, arrows, Mouse1 for Fire2), unless the host set it.</summary>
        public static float GetAxis(string axisName)
        {
            if (axes.TryGetValue(axisName, out float v)) return v;
            float Pair(KeyCode neg, KeyCode pos, KeyCode neg2, KeyCode pos2) =>
                (GetKey(pos) || GetKey(pos2) ? 1f : 0f) - (GetKey(neg) || GetKey(neg2) ? 1f : 0f);
            switch (axisName)
            {
                case "Horizontal": return Pair(KeyCode.A, KeyCode.D, KeyCode.LeftArrow, KeyCode.RightArrow);
                case "Vertical": return Pair(KeyCode.S, KeyCode.W, KeyCode.DownArrow, KeyCode.UpArrow);
                case "Fire2": return GetKey(KeyCode.Mouse1) || GetKey(KeyCode.LeftAlt) ? 1f : 0f;
                case "Mouse X": case "Mouse Y": return 0f;
                default: throw new ArgumentException("Input Axis " + axisName + " is not setup.");
            }
        }

        /// <summary>The host holds or releases a key (Mouse0/Mouse1 are the mouse buttons).</summary>
        public static void SetKey(KeyCode key, bool down)
        {
            if (down && held.Add(key)) pressed.Add(key);
            if (!down) held.Remove(key);
        }

        /// <summary>The host sets an axis; it overrides the keys until set to 0.</summary>
        public static void SetAxis(string axisName, float value)
        {
            if (value == 0) axes.Remove(axisName);
            else axes[axisName] = value;
        }

        internal static void EndFrame() => pressed.Clear();

        internal static void Reset()
        {
            held.Clear();
            pressed.Clear();
            axes.Clear();
            mouseScrollDelta = Vector2.zero;
        }
    }

    public enum CursorLockMode { None, Locked }

    public static class Cursor
    {
        public static CursorLockMode lockState { get; set; }
        public static bool visible { get; set; } = true;
    }

    public static class Screen
    {
        public static int width => 1280;
        public static int height => 720;
    }

    /// <summary>Saved preferences, kept as JSON in the file PLAYERPREFS_FILE names (default PlayerPrefs.json here).</summary>
    public static class PlayerPrefs
    {
        static string Path => Environment.GetEnvironmentVariable("PLAYERPREFS_FILE") is string p && p != "" ? p : "PlayerPrefs.json";

        static Dictionary<string, string> Load() => File.Exists(Path)
            ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(Path)) ?? new Dictionary<string, string>()
            : new Dictionary<string, string>();

        static void Save(Dictionary<string, string> values) => File.WriteAllText(Path, JsonSerializer.Serialize(values));

        public static string GetString(string key) => GetString(key, "");
        public static string GetString(string key, string defaultValue) => Load().TryGetValue(key, out string v) ? v : defaultValue;

        public static void SetString(string key, string value)
        {
            Dictionary<string, string> values = Load();
            values[key] = value;
            Save(values);
        }

        public static void DeleteAll() => Save(new Dictionary<string, string>());
    }

    /// <summary>Logs go to standard error, so standard output stays the host's screen.</summary>
    public static class Debug
    {
        public static void Log(object message) => Console.Error.WriteLine(message);
        public static void LogWarning(object message) => Console.Error.WriteLine("Warning: " + message);
        public static void LogError(object message) => Console.Error.WriteLine("Error: " + message);
        public static void LogException(Exception exception) => Console.Error.WriteLine("Exception: " + exception);
    }
}

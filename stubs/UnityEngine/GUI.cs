// Stand-in for Unity's immediate-mode GUI: no drawing. Each control is recorded as a line of text, and
// the host's typed values and clicks are handed to the control with that label on the next pass.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class GUIContent
    {
        public static readonly GUIContent none = new GUIContent(string.Empty);
        public GUIContent() : this(string.Empty) { }
        public GUIContent(string text) : this(text, string.Empty) { }
        public GUIContent(string text, string tooltip) { this.text = text; this.tooltip = tooltip; }
        public string text { get; set; }
        public string tooltip { get; set; }
    }

    public class GUIStyle { }
    public class GUILayoutOption { }

    /// <summary>Records the controls of one GUI pass and hands out the host's input.</summary>
    public static class GUIRecorder
    {
        static readonly Dictionary<string, string> _typed = new Dictionary<string, string>();
        static readonly HashSet<string> _clicks = new HashSet<string>();
        static readonly Dictionary<string, int> _seen = new Dictionary<string, int>();
        static string _lastLabel;

        public static List<string> Lines { get; private set; } = new List<string>();
        public static int DisabledDepth { get; set; }
        public static int Indent { get; set; }

        /// <summary>Types a value into the control labelled so ("Label" or "Label#2" for its second use).</summary>
        public static void Type(string label, string value) => _typed[label] = value;
        public static void Click(string text) => _clicks.Add(text);
        public static bool HasPendingInput => _typed.Count > 0 || _clicks.Count > 0;

        public static void BeginPass() { Lines = new List<string>(); _seen.Clear(); _lastLabel = null; DisabledDepth = 0; }

        public static void Label(string text)
        {
            Lines.Add(new string(' ', Indent * 2) + "[Label] " + text);
            _lastLabel = text;
        }

        static string Key(string label)
        {
            label = string.IsNullOrEmpty(label) ? _lastLabel ?? string.Empty : label;
            _lastLabel = null;
            _seen.TryGetValue(label, out var count);
            _seen[label] = ++count;
            return count == 1 ? label : label + "#" + count;
        }

        /// <summary>Records a field; returns the typed text when the host typed into it, else null.</summary>
        public static string Field(string kind, string label, object value)
        {
            var key = Key(label);
            Lines.Add(new string(' ', Indent * 2) + "[" + kind + "] " + key + ": " + value + (DisabledDepth > 0 ? " (disabled)" : string.Empty));
            if (DisabledDepth == 0 && _typed.TryGetValue(key, out var typed)) { _typed.Remove(key); return typed; }
            return null;
        }

        /// <summary>Records a button; true once when the host clicked it.</summary>
        public static bool Button(string kind, string text)
        {
            var key = Key(text);
            Lines.Add(new string(' ', Indent * 2) + "[" + kind + "] " + key + (DisabledDepth > 0 ? " (disabled)" : string.Empty));
            return DisabledDepth == 0 && _clicks.Remove(key);
        }
    }

    public static class GUILayout
    {
        public static GUILayoutOption Width(float width) => new GUILayoutOption();
        public static GUILayoutOption Height(float height) => new GUILayoutOption();
        public static GUILayoutOption MaxWidth(float width) => new GUILayoutOption();
        public static GUILayoutOption MaxHeight(float height) => new GUILayoutOption();
        public static GUILayoutOption ExpandWidth(bool expand) => new GUILayoutOption();
        public static void BeginHorizontal(params GUILayoutOption[] options) { }
        public static void EndHorizontal() { }
        public static void FlexibleSpace() { }
        public static bool Button(string text, params GUILayoutOption[] options) => GUIRecorder.Button("Button", text);
        public static bool Button(string text, GUIStyle style, params GUILayoutOption[] options) => GUIRecorder.Button("Button", text);
        public static bool Button(GUIContent content, params GUILayoutOption[] options) => GUIRecorder.Button("Button", content.text);
        public static bool Button(GUIContent content, GUIStyle style, params GUILayoutOption[] options) => GUIRecorder.Button("Button", content.text);
    }
}


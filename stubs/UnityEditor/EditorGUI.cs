// Stand-in for the Unity Editor's GUI controls: each control is recorded, typed values and clicks come from the host.
using System;
using System.Globalization;
using System.Linq;
using UnityEngine;
using Object = UnityEngine.Object;

namespace UnityEditor
{
    public static class EditorGUILayout
    {
        public static void BeginHorizontal(params GUILayoutOption[] options) { }
        public static void EndHorizontal() { }
        /// <summary>
        /// In this stub the returned scroll position is always the one passed in, and the scroll
        /// view raises the shared indent that EditorGUI.indentLevel also reports; in Unity the
        /// returned position follows the user's scrolling and a scroll view leaves indentLevel
        /// alone.
        /// </summary>
        public static Vector2 BeginScrollView(Vector2 scrollPosition, params GUILayoutOption[] options) { GUIRecorder.Indent++; return scrollPosition; }
        public static void EndScrollView() => GUIRecorder.Indent--;
        public static void Separator() { }
        public static void LabelField(string label, params GUILayoutOption[] options) => GUIRecorder.Label(label);
        public static void LabelField(GUIContent label, params GUILayoutOption[] options) => GUIRecorder.Label(label.text);
        public static void PrefixLabel(GUIContent label) => GUIRecorder.Label(label.text);
        public static void SelectableLabel(string text, params GUILayoutOption[] options) => GUIRecorder.Field("SelectableLabel", null, text);
        public static string TextField(string text, params GUILayoutOption[] options) => GUIRecorder.Field("TextField", null, text) ?? text;
        public static string TextField(string label, string text, params GUILayoutOption[] options) => GUIRecorder.Field("TextField", label, text) ?? text;
        public static string TextArea(string text, GUIStyle style, params GUILayoutOption[] options) => GUIRecorder.Field("TextArea", null, text) ?? text;
        public static int IntField(int value, params GUILayoutOption[] options) => int.TryParse(GUIRecorder.Field("IntField", null, value), out var typed) ? typed : value;

        public static bool Foldout(bool foldout, GUIContent content)
        {
            var typed = GUIRecorder.Field("Foldout", content.text, foldout ? "open" : "closed");
            return typed == null ? foldout : typed == "open";
        }

        public static Enum EnumPopup(Enum selected, params GUILayoutOption[] options)
        {
            var typed = GUIRecorder.Field("EnumPopup", null, selected);
            return typed == null ? selected : (Enum)Enum.Parse(selected.GetType(), typed);
        }

        public static int Popup(GUIContent label, int selectedIndex, GUIContent[] displayedOptions, params GUILayoutOption[] options) => Popup(label.text, selectedIndex, displayedOptions);
        public static int Popup(int selectedIndex, GUIContent[] displayedOptions, params GUILayoutOption[] options) => Popup((string)null, selectedIndex, displayedOptions);

        static int Popup(string label, int selectedIndex, GUIContent[] displayedOptions)
        {
            var names = displayedOptions.Select(x => x.text).ToList();
            var typed = GUIRecorder.Field("Popup", label, (selectedIndex >= 0 && selectedIndex < names.Count ? names[selectedIndex] : string.Empty) + " [" + string.Join(" | ", names) + "]");
            return typed == null ? selectedIndex : names.IndexOf(typed);
        }

        public static Object ObjectField(GUIContent label, Object obj, Type objType, bool allowSceneObjects, params GUILayoutOption[] options)
        {
            var typed = GUIRecorder.Field("ObjectField", label.text, obj == null ? "None" : AssetDatabase.GetAssetPath(obj));
            return typed == null ? obj : AssetDatabase.LoadAssetAtPath(typed, objType);
        }

        public static void IntSlider(SerializedProperty property, int leftValue, int rightValue, GUIContent label)
        {
            if (int.TryParse(GUIRecorder.Field("IntSlider", label.text, property.intValue + " [" + leftValue + ".." + rightValue + "]"), out var typed))
                property.intValue = Math.Max(leftValue, Math.Min(rightValue, typed));
        }

        public static bool PropertyField(SerializedProperty property, params GUILayoutOption[] options) => PropertyField(property, false, options);
        public static bool PropertyField(SerializedProperty property, bool includeChildren, params GUILayoutOption[] options) => EditorGUI.PropertyField(default, property, null, includeChildren);
        public static bool PropertyField(SerializedProperty property, GUIContent label, params GUILayoutOption[] options) => EditorGUI.PropertyField(default, property, label, false);
        public static bool PropertyField(SerializedProperty property, GUIContent label, bool includeChildren, params GUILayoutOption[] options) => EditorGUI.PropertyField(default, property, label, includeChildren);
    }

    public static class EditorGUI
    {
        public static int indentLevel { get => GUIRecorder.Indent; set => GUIRecorder.Indent = value; }
        public static void BeginDisabledGroup(bool disabled) { if (disabled || GUIRecorder.DisabledDepth > 0) GUIRecorder.DisabledDepth++; }
        public static void EndDisabledGroup() { if (GUIRecorder.DisabledDepth > 0) GUIRecorder.DisabledDepth--; }
        /// <summary>
        /// Gives back the rectangle unchanged whatever the indent level, unlike Unity, which shifts
        /// it right by the current indentLevel.
        /// </summary>
        public static Rect IndentedRect(Rect source) => source;
        public static GUIContent BeginProperty(Rect totalPosition, GUIContent label, SerializedProperty property) => label;
        public static void EndProperty() { }
        public static Rect PrefixLabel(Rect totalPosition, GUIContent label) { GUIRecorder.Label(label.text); return totalPosition; }

        static readonly System.Collections.Generic.HashSet<string> _inDrawer = new System.Collections.Generic.HashSet<string>();

        public static bool PropertyField(Rect position, SerializedProperty property, GUIContent label) => PropertyField(position, property, label, false);

        /// <summary>Draws a property: through its [CustomPropertyDrawer] if one exists, else by its type.</summary>
        public static bool PropertyField(Rect position, SerializedProperty property, GUIContent label, bool includeChildren)
        {
            var text = label == null ? property.displayName : label.text;
            // A drawer that draws its own property again gets the default drawing, as in Unity.
            var drawer = _inDrawer.Contains(property.propertyPath) ? null : property.Drawer;
            if (drawer != null)
            {
                _inDrawer.Add(property.propertyPath);
                try { drawer.OnGUI(position, property, label ?? new GUIContent(property.displayName)); }
                finally { _inDrawer.Remove(property.propertyPath); }
                return false;
            }
            var type = property.ValueType;
            if (typeof(Object).IsAssignableFrom(type))
            {
                var value = property.objectReferenceValue;
                var typed = GUIRecorder.Field("ObjectField", text, value == null ? "None" : value.name);
                if (typed != null) property.objectReferenceValue = typed == "None" ? null : AssetDatabase.LoadAssetAtPath(typed, type) ?? GameObject.SceneRoots.SelectMany(x => x.GetComponentsInChildren<Transform>(true)).Select(x => x.gameObject).FirstOrDefault(x => x.name == typed);
                return false;
            }
            if (type.IsPrimitive || type.IsEnum || type == typeof(string))
            {
                var typed = GUIRecorder.Field(type.IsEnum ? "EnumPopup" : type == typeof(string) ? "TextField" : type.Name + "Field", text, property.Value);
                if (typed != null) property.Value = type.IsEnum ? Enum.Parse(type, typed) : Convert.ChangeType(typed, type, CultureInfo.InvariantCulture);
                return false;
            }
            GUIRecorder.Label(text);
            if (!includeChildren) return true;
            GUIRecorder.Indent++;
            if (property.isArray) for (var i = 0; i < property.arraySize; i++) PropertyField(position, property.GetArrayElementAtIndex(i), null, true);
            else foreach (var child in property.Children()) PropertyField(position, child, null, true);
            GUIRecorder.Indent--;
            // Returns true for a composite property even after drawing its children and whatever
            // isExpanded holds; Unity returns true only when the property has children, is
            // expanded and includeChildren is false.
            return true;
        }
    }
}

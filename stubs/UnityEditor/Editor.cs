// Stand-in for the Unity Editor (UnityEditor.dll): windows, inspectors, menus, selection and dialogs.
// Nothing is drawn; GUI controls are recorded by UnityEngine.GUIRecorder and answers come from the host.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Object = UnityEngine.Object;

[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("Host")]
[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("Tests")]

namespace UnityEditor
{
    [AttributeUsage(AttributeTargets.Class)] public sealed class InitializeOnLoadAttribute : Attribute { }

    [AttributeUsage(AttributeTargets.Method, AllowMultiple = true)]
    public sealed class MenuItem : Attribute
    {
        public string menuItem; public bool validate; public int priority;
        public MenuItem(string itemName) : this(itemName, false) { }
        public MenuItem(string itemName, bool isValidateFunction) : this(itemName, isValidateFunction, 1000) { }
        public MenuItem(string itemName, bool isValidateFunction, int priority) { menuItem = itemName; validate = isValidateFunction; this.priority = priority; }
    }

    public sealed class MenuCommand { public Object context; }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class CustomEditor : Attribute
    {
        public Type InspectedType { get; }
        public bool EditorForChildClasses { get; }
        public CustomEditor(Type inspectedType) : this(inspectedType, false) { }
        public CustomEditor(Type inspectedType, bool editorForChildClasses) { InspectedType = inspectedType; EditorForChildClasses = editorForChildClasses; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class CustomPropertyDrawer : Attribute
    {
        public Type Type { get; }
        public CustomPropertyDrawer(Type type) { Type = type; }
    }

    public class MonoScript : TextAsset
    {
        internal MonoScript(string text) : base(text) { }
        /// <summary>The class named like the script file, from the project's script assemblies (the first loaded of each name).</summary>
        public Type GetClass()
        {
            var names = Compilation.CompilationPipeline.GetAssemblies(Compilation.AssembliesType.Editor).Select(x => x.name).ToList();
            return AppDomain.CurrentDomain.GetAssemblies().Where(x => names.Contains(x.GetName().Name)).GroupBy(x => x.GetName().Name).Select(x => x.First())
                .SelectMany(TypesOf).FirstOrDefault(t => t.Name == name);
        }
        internal static IEnumerable<Type> TypesOf(Assembly assembly) { try { return assembly.GetTypes(); } catch (ReflectionTypeLoadException e) { return e.Types.Where(t => t != null); } }
    }

    public class EditorWindow : ScriptableObject
    {
        /// <summary>The windows open in the editor.</summary>
        public static readonly List<EditorWindow> OpenWindows = new List<EditorWindow>();

        public GUIContent titleContent { get; set; } = new GUIContent(string.Empty);
        public Rect position { get; set; }
        public Vector2 minSize { get; set; }
        public Vector2 maxSize { get; set; }

        public static EditorWindow GetWindow(Type type) => OpenWindows.FirstOrDefault(type.IsInstanceOfType) ?? Open((EditorWindow)CreateInstance(type));
        public static T GetWindow<T>() where T : EditorWindow => (T)GetWindow(typeof(T));

        static EditorWindow Open(EditorWindow window)
        {
            if (string.IsNullOrEmpty(window.titleContent.text)) window.titleContent = new GUIContent(window.GetType().Name);
            OpenWindows.Add(window);
            window.Call("OnEnable");
            return window;
        }

        public void Show() { if (!OpenWindows.Contains(this)) Open(this); }
        public void ShowUtility() => Show();
        public void Repaint() { }

        public void Close()
        {
            if (OpenWindows.Remove(this)) { Call("OnDisable"); Call("OnDestroy"); }
        }

        /// <summary>Runs one OnGUI pass and returns the recorded controls.</summary>
        public List<string> DoGUI()
        {
            GUIRecorder.BeginPass();
            Call("OnGUI");
            return GUIRecorder.Lines;
        }

        internal void Call(string method) => GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null)?.Invoke(this, null);
    }

    public class Editor : ScriptableObject
    {
        SerializedObject _serializedObject;
        public Object target { get; internal set; }
        /// <summary>
        /// targets always holds the single target. In Unity's multi-object editing it holds every
        /// selected object.
        /// </summary>
        public Object[] targets => new[] { target };
        public SerializedObject serializedObject => _serializedObject ??= new SerializedObject(target);

        public virtual void OnInspectorGUI() => DrawDefaultInspector();

        public bool DrawDefaultInspector()
        {
            foreach (var field in UnityEngine.Serialization.SerializedFields(target.GetType()))
                EditorGUILayout.PropertyField(serializedObject.FindProperty(field.Name), true);
            // This always returns false. Unity returns true when a property was changed.
            return false;
        }

        /// <summary>Makes the inspector for target: the [CustomEditor] for its type, else the default one.</summary>
        public static Editor CreateEditor(Object target)
        {
            var editorType = AppDomain.CurrentDomain.GetAssemblies().SelectMany(MonoScript.TypesOf).Where(t => typeof(Editor).IsAssignableFrom(t))
                .SelectMany(t => t.GetCustomAttributes<CustomEditor>().Select(a => (t, a)))
                .Where(x => x.a.InspectedType == target.GetType() || (x.a.EditorForChildClasses && x.a.InspectedType.IsInstanceOfType(target)))
                .OrderBy(x => x.a.InspectedType == target.GetType() ? 0 : 1).Select(x => x.t).FirstOrDefault() ?? typeof(Editor);
            var editor = (Editor)CreateInstance(editorType);
            editor.target = target;
            return editor;
        }

        /// <summary>Runs one inspector pass and returns the recorded controls.</summary>
        public List<string> DoInspectorGUI()
        {
            GUIRecorder.BeginPass();
            GUIRecorder.Label("Inspector: " + target.name + " (" + target.GetType().Name + ")");
            OnInspectorGUI();
            return GUIRecorder.Lines;
        }
    }

    public abstract class PropertyDrawer
    {
        public virtual void OnGUI(Rect position, SerializedProperty property, GUIContent label) { }
        public virtual float GetPropertyHeight(SerializedProperty property, GUIContent label) => EditorGUIUtility.singleLineHeight;
    }

    public static class EditorApplication
    {
        public delegate void CallbackFunction();
        public static CallbackFunction update;
        public static CallbackFunction delayCall;
        /// <summary>
        /// This is always false, even during CompileScripts. Unity reports true while scripts
        /// compile.
        /// </summary>
        public static bool isCompiling => false;
        internal static int Ticks;

        /// <summary>One editor tick: runs the delayed calls, then the update callbacks.</summary>
        public static void Tick()
        {
            Ticks++;
            var calls = delayCall;
            delayCall = null;
            calls?.Invoke();
            update?.Invoke();
        }
    }

    public enum SelectionMode { Unfiltered = 0, TopLevel = 1, Deep = 2, ExcludePrefab = 4, Editable = 8, Assets = 16, DeepAssets = 32 }

    public static class Selection
    {
        public static Object[] objects { get; set; } = new Object[0];
        public static Object activeObject { get => objects.FirstOrDefault(); set => objects = value == null ? new Object[0] : new[] { value }; }
        public static GameObject activeGameObject { get => activeObject as GameObject; set => activeObject = value; }
        public static Transform[] transforms => objects.OfType<GameObject>().Where(x => !x.isAsset).Select(x => x.transform).ToArray();
        public static string[] assetGUIDs => objects.Select(AssetDatabase.GetAssetPath).Where(x => !string.IsNullOrEmpty(x)).Select(AssetDatabase.AssetPathToGUID).ToArray();

        /// <summary>
        /// Only the DeepAssets flag is applied. TopLevel, Deep, ExcludePrefab, Editable and Assets
        /// are ignored, though Unity filters by them.
        /// </summary>
        public static Object[] GetFiltered(Type type, SelectionMode mode)
        {
            var result = objects.ToList();
            if ((mode & SelectionMode.DeepAssets) != 0)
            {
                foreach (var folder in objects.Select(AssetDatabase.GetAssetPath).Where(AssetDatabase.IsValidFolder))
                    result.AddRange(AssetDatabase.FindAssets(string.Empty, new[] { folder }).Select(g => AssetDatabase.LoadAssetAtPath(AssetDatabase.GUIDToAssetPath(g), typeof(Object))));
            }
            return result.Where(x => x != null && type.IsInstanceOfType(x)).Distinct().ToArray();
        }
    }

    public static class Undo
    {
        /// <summary>
        /// The component is added with nothing recorded for undo, and RegisterCreatedObjectUndo
        /// does nothing. Unity lets these steps be undone.
        /// </summary>
        public static T AddComponent<T>(GameObject gameObject) where T : Component => gameObject.AddComponent<T>();
        public static void RegisterCreatedObjectUndo(Object objectToUndo, string name) { }
    }

    public static class GameObjectUtility
    {
        public static void SetParentAndAlign(GameObject child, GameObject parent)
        {
            if (parent == null) return;
            child.transform.SetParent(parent.transform);
            child.transform.localPosition = Vector3.zero;
            child.transform.localRotation = Quaternion.identity;
            child.transform.localScale = Vector3.one;
            child.layer = parent.layer;
        }
    }

    public static class EditorUtility
    {
        /// <summary>The host's answers to dialogs, in order; with none left a dialog is accepted.</summary>
        public static readonly Queue<bool> DialogAnswers = new Queue<bool>();
        /// <summary>The host's answers to file panels, in order; with none left a panel is cancelled.</summary>
        public static readonly Queue<string> FilePanelAnswers = new Queue<string>();

        public static bool DisplayDialog(string title, string message, string ok) => DisplayDialog(title, message, ok, null);

        public static bool DisplayDialog(string title, string message, string ok, string cancel)
        {
            var answer = DialogAnswers.Count > 0 ? DialogAnswers.Dequeue() : true;
            Debug.Log("Dialog '" + title + "': " + message + " -> " + (answer ? ok : cancel ?? ok));
            return answer;
        }

        /// <summary>
        /// The directory and extension are ignored, and the queued answer is returned as given.
        /// Unity's SaveFilePanelInProject returns a path relative to the project.
        /// </summary>
        public static string SaveFilePanel(string title, string directory, string defaultName, string extension) => FilePanel(title, defaultName);
        public static string SaveFilePanelInProject(string title, string defaultName, string extension, string message) => FilePanel(title, defaultName);

        static string FilePanel(string title, string defaultName)
        {
            var answer = FilePanelAnswers.Count > 0 ? FilePanelAnswers.Dequeue() : string.Empty;
            Debug.Log("File panel '" + title + "' (" + defaultName + ") -> " + (answer == string.Empty ? "cancelled" : answer));
            return answer;
        }

        public static void DisplayProgressBar(string title, string info, float progress) => Debug.Log("Progress '" + title + "': " + info);
        public static void ClearProgressBar() { }
        /// <summary>
        /// This does nothing. SaveAssets writes every loaded prefab regardless, whereas Unity saves
        /// only objects marked this way.
        /// </summary>
        public static void SetDirty(Object target) { }

        /// <summary>The objects, their components and children, the assets their fields refer to and the prefabs they come from.</summary>
        public static Object[] CollectDependencies(Object[] roots)
        {
            var found = new List<Object>();
            void Visit(Object o)
            {
                if (o == null || found.Contains(o)) return;
                found.Add(o);
                if (o is GameObject go)
                {
                    if (go.prefabSource != null) Visit(go.prefabSource);
                    go.Components.ForEach(Visit);
                    foreach (Transform child in go.transform) Visit(child.gameObject);
                }
                else if (o is Component c)
                {
                    if (c is MonoBehaviour) Visit(AssetDatabase.ScriptOf(c.GetType()));
                    foreach (var f in UnityEngine.Serialization.SerializedFields(c.GetType()).Where(f => typeof(Object).IsAssignableFrom(f.FieldType)))
                        if (f.GetValue(c) is Object value && AssetDatabase.GetAssetPath(value) != string.Empty) Visit(value is Component vc ? vc.gameObject : value);
                }
            }
            foreach (var root in roots) Visit(root);
            return found.ToArray();
        }
    }

    public static class EditorStyles
    {
        public static GUIStyle miniButton { get; } = new GUIStyle();
        public static GUIStyle textArea { get; } = new GUIStyle();
        public static GUIStyle boldLabel { get; } = new GUIStyle();
    }

    public static class EditorGUIUtility
    {
        public static float singleLineHeight => 18;
        public static float standardVerticalSpacing => 2;
    }
}

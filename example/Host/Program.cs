// The start: plays the Unity Editor's part for the mod tools, no more. Opens a project folder, compiles and
// loads its scripts, loads both editor parts, runs their start-up, registers menu items, then runs the steps
// given on the command line and prints the windows' GUI and the log.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEditor;
using UnityEditor.Compilation;
using UnityEngine;

public static class Host
{
    /// <summary>Menu items by path: the command and its validator, if any.</summary>
    public static readonly Dictionary<string, (MethodInfo command, MethodInfo validator)> Menu = new Dictionary<string, (MethodInfo, MethodInfo)>();

    /// <summary>The object shown by the last "inspect" step; its components' inspectors are drawn after each step like the windows.</summary>
    static GameObject _inspected;
    static readonly Dictionary<Component, Editor> _inspectors = new Dictionary<Component, Editor>();

    public static List<Editor> Inspectors => _inspected == null ? new List<Editor>()
        : _inspected.GetComponents<Component>().Where(x => !(x is Transform)).Select(x => _inspectors.TryGetValue(x, out var editor) ? editor : _inspectors[x] = Editor.CreateEditor(x)).ToList();

    public static int Main(string[] args)
    {
        var project = args.Length > 0 && !args[0].Contains('=') && Directory.Exists(args[0]) ? args[0] : Path.Combine(AppContext.BaseDirectory, "../../../../Project");
        Open(project);
        foreach (var step in args.Skip(args.Length > 0 && Directory.Exists(args[0]) ? 1 : 0)) Run(step);
        Print();
        return 0;
    }

    /// <summary>Opens the project: compiles and loads its scripts and the editor parts, runs [InitializeOnLoad] and registers menus.</summary>
    public static void Open(string projectFolder)
    {
        Directory.SetCurrentDirectory(Path.GetFullPath(projectFolder));
        // As in the editor, "UnityEditor.dll" names the editor assembly, and scripts find the project's loaded script assemblies.
        AppDomain.CurrentDomain.AssemblyResolve += (_, e) => new AssemblyName(e.Name).Name == "UnityEditor.dll" ? typeof(Editor).Assembly
            : AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(x => x.GetName().Name == new AssemblyName(e.Name).Name);
        var output = Path.Combine(Directory.GetCurrentDirectory(), "Library/ScriptAssemblies");
        foreach (var error in CompilationPipeline.Compile(output, true)) UnityEngine.Debug.LogError(error);
        foreach (var assembly in CompilationPipeline.GetAssemblies(AssembliesType.Editor).Where(x => File.Exists(x.outputPath))) System.Reflection.Assembly.Load(File.ReadAllBytes(assembly.outputPath));
        var editorAssemblies = new[] { typeof(Dorteria.ModTools.Editor.ModBuilderWindow).Assembly, typeof(Dorteria.SimplePlanes.ModTools.Editor.MenuItems).Assembly };
        foreach (var type in editorAssemblies.SelectMany(x => x.GetTypes()).Where(x => x.IsDefined(typeof(InitializeOnLoadAttribute))))
            System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(type.TypeHandle);
        foreach (var method in editorAssemblies.SelectMany(x => x.GetTypes()).SelectMany(x => x.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic)))
            foreach (var item in method.GetCustomAttributes<MenuItem>())
            {
                Menu.TryGetValue(item.menuItem, out var entry);
                Menu[item.menuItem] = item.validate ? (entry.command, method) : (method, entry.validator);
            }
        for (var i = 0; i < 100 && EditorApplication.update != null; i++) EditorApplication.Tick();
    }

    /// <summary>
    /// Runs one step: menu=Path, place=Prefab asset path, select=Object[,Object...] (scene path or asset path),
    /// inspect=Object (empty: none), type=Label=Value, click=Text, answer=true|false, file=Path, exec=Class.Method, modules=Target[,Target...], tick.
    /// </summary>
    public static void Run(string step)
    {
        var parts = step.Split('=', 2);
        var value = parts.Length > 1 ? parts[1] : string.Empty;
        switch (parts[0])
        {
            case "menu": RunMenu(value); break;
            case "place": PrefabUtility.InstantiatePrefab(AssetDatabase.LoadAssetAtPath<GameObject>(value)); break;
            case "select": Selection.objects = value.Split(',').Select(Find).ToArray(); break;
            case "inspect": _inspected = value.Length == 0 ? null : (GameObject)Find(value); break;
            case "exec":
                var dot = value.LastIndexOf('.');
                AppDomain.CurrentDomain.GetAssemblies().Select(x => x.GetType(value.Substring(0, dot))).First(x => x != null)
                    .GetMethod(value.Substring(dot + 1), BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic).Invoke(null, null);
                break;
            case "type": var typed = value.Split('=', 2); GUIRecorder.Type(typed[0], typed[1]); break;
            case "click": GUIRecorder.Click(value); break;
            case "answer": EditorUtility.DialogAnswers.Enqueue(bool.Parse(value)); break;
            case "file": EditorUtility.FilePanelAnswers.Enqueue(Path.GetFullPath(value)); break;
            case "tick": EditorApplication.Tick(); break;
            case "modules": UnityEditor.Modules.ModuleManager.Installed = new HashSet<string>(value.Split(',')); break;
            default: throw new ArgumentException("Unknown step: " + step);
        }
        Repaint();
    }

    /// <summary>An asset by its path ("Assets/..."), else a scene object by its path from a root ("Root/Child").</summary>
    public static UnityEngine.Object Find(string path)
    {
        if (path.StartsWith("Assets")) return AssetDatabase.LoadAssetAtPath<UnityEngine.Object>(path);
        var names = path.Split('/', 2);
        var root = GameObject.SceneRoots.First(x => x.name == names[0]).transform;
        return (names.Length == 1 ? root : root.Find(names[1])).gameObject;
    }

    public static void RunMenu(string path)
    {
        if (!Menu.TryGetValue(path, out var entry) || entry.command == null) throw new ArgumentException("No menu item: " + path);
        object[] Arguments(MethodInfo method) => method.GetParameters().Length == 0 ? null : new object[] { new MenuCommand() };
        if (entry.validator != null && !(bool)entry.validator.Invoke(null, Arguments(entry.validator))) { UnityEngine.Debug.Log("Menu item disabled: " + path); return; }
        entry.command.Invoke(null, Arguments(entry.command));
    }

    /// <summary>Passes OnGUI to every open window until the host's input is used up (at most a few passes).</summary>
    public static void Repaint()
    {
        for (var i = 0; i < 3; i++)
        {
            foreach (var window in EditorWindow.OpenWindows.ToList()) Draw(window.DoGUI);
            foreach (var inspector in Inspectors) Draw(inspector.DoInspectorGUI);
            if (!GUIRecorder.HasPendingInput) break;
        }
        EditorApplication.Tick();
    }

    /// <summary>Runs one GUI pass and returns its lines; as in the editor, an exception in it is logged and the next pass goes on.</summary>
    static List<string> Draw(Func<List<string>> pass)
    {
        try { return pass(); }
        catch (Exception e) { UnityEngine.Debug.LogException(e); return new List<string>(); }
    }

    public static void Print()
    {
        foreach (var window in EditorWindow.OpenWindows.ToList())
        {
            Console.WriteLine("== Window: " + window.titleContent.text);
            Draw(window.DoGUI).ForEach(Console.WriteLine);
        }
        foreach (var inspector in Inspectors) Draw(inspector.DoInspectorGUI).ForEach(Console.WriteLine);
        Console.WriteLine("== Scene");
        foreach (var root in GameObject.SceneRoots) PrintObject(root.transform, "");
    }

    static void PrintObject(Transform transform, string indent)
    {
        Console.WriteLine(indent + transform.name + " [" + string.Join(", ", transform.gameObject.GetComponents<Component>().Skip(1).Select(x => x.GetType().Name)) + "]");
        foreach (Transform child in transform) PrintObject(child, indent + "  ");
    }
}

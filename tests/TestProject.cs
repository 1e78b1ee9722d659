using System;
using System.IO;
using System.Linq;
using UnityEditor.Compilation;
using Xunit;

// The start's state (open project, windows, selection) is one per process: the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>A copy of the example project, opened once by the start for all tests.</summary>
static class TestProject
{
    public static readonly string Folder = CopyAndOpen();

    static string CopyAndOpen()
    {
        var source = Path.Combine(AppContext.BaseDirectory, "../../../../example/Project");
        var target = Path.Combine(Path.GetTempPath(), "modtools-" + Guid.NewGuid());
        foreach (var file in Directory.GetFiles(source, "*", SearchOption.AllDirectories).Where(x => !x.Contains("Library")))
        {
            var copy = Path.Combine(target, Path.GetRelativePath(source, file));
            Directory.CreateDirectory(Path.GetDirectoryName(copy));
            File.Copy(file, copy);
        }
        Host.Open(target);
        return target;
    }

    /// <summary>Runs the start's steps and returns what they printed (dialogs and log).</summary>
    public static string Run(params string[] steps)
    {
        var output = new StringWriter();
        var console = Console.Out;
        Console.SetOut(output);
        try
        {
            foreach (var step in steps) Host.Run(step);
        }
        finally
        {
            Console.SetOut(console);
        }
        return output.ToString();
    }

    /// <summary>Opens the project if needed, then empties the scene, the selection and the shown inspectors.</summary>
    public static void ClearScene()
    {
        Run("inspect=");
        UnityEngine.GameObject.SceneRoots.Clear();
        UnityEditor.Selection.objects = new UnityEngine.Object[0];
    }

    public static string PathOf(string relativePath) => Path.Combine(Folder, relativePath);

    /// <summary>Compiles the project's scripts as the start does and returns the named type.</summary>
    public static Type CompileAndFind(string typeName)
    {
        var output = Path.Combine(Folder, "Temp/Compiled-" + Guid.NewGuid());
        Assert.Empty(CompilationPipeline.Compile(output, true));
        return Directory.GetFiles(output, "*.dll").Select(x => System.Reflection.Assembly.Load(File.ReadAllBytes(x)).GetType(typeName)).Single(x => x != null);
    }
}

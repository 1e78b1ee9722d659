/*
 * Runs the mod tools' build helpers in order on this project and logs each result. It compiles
 * release scripts into Temp/HelperBuild, reads and then rewrites the compiled assemblies there,
 * and finally lists the project assemblies, their MonoBehaviour types and which build modules are
 * installed.
 */
using System.IO;
using System.Linq;
using Dorteria.ModTools.Editor;
using UnityEditor;
using UnityEngine;

/// <summary>A mod build script: calls each of the mod tools' editor helpers on this project and logs what comes back.</summary>
public static class ModBuildHelpers
{
    public static void Run()
    {
        // The total of 3 matches the three Update calls below.
        var progress = new ProgressBar("Mod Build Helpers", 3);
        progress.Update("Building the scripts");
        var output = Path.Combine("Temp", "HelperBuild");
        Debug.Log("BuildScripts: " + UnityBuildUtility.BuildScripts(BuildScriptsType.Release, BuildTargetGroup.Standalone, BuildTarget.StandaloneWindows64, output));

        progress.Update("Reading the assemblies");
        // The file list is taken once and used by both loops; if the build left no output folder,
        // GetFiles throws.
        var assemblies = Directory.GetFiles(output, "*.dll");
        Debug.Log("Load order: " + string.Join(", ", MonoCecilTools.DetermineLoadOrder(assemblies).Select(Path.GetFileName)));
        foreach (var assembly in assemblies)
        {
            Debug.Log(Path.GetFileName(assembly) + " references: " + string.Join(", ", MonoCecilTools.GetAssemblyReferenceNames(assembly)));
        }

        progress.Update("Rewriting the assemblies");
        foreach (var assembly in assemblies)
        {
            MonoCecilTools.AddOrUpdateUnityAPICompatibilityVersionAttribute(assembly, "2020.3.0f1");
            // References are logged both before and after this rewrite, so the removal of
            // UnityEditor shows up in the second list.
            MonoCecilTools.RemoveAssemblyReferences(assembly, x => x.Name == "UnityEditor");
            Debug.Log(Path.GetFileName(assembly) + " rewritten, references: " + string.Join(", ", MonoCecilTools.GetAssemblyReferenceNames(assembly)));
        }

        Debug.Log("Project assemblies: " + string.Join(", ", ProjectAssemblies.ProjectAssemblyNames));
        Debug.Log("Project MonoBehaviours: " + string.Join(", ", ProjectAssemblies.GetTypes<MonoBehaviour>(false).Select(x => x.Name)));
        Debug.Log($"Modules: Windows {UnityEditorModules.IsWindowsInstalled}, macOS {UnityEditorModules.IsMacOSInstalled}, Linux {UnityEditorModules.IsLinuxInstalled}, Android {UnityEditorModules.IsAndroidInstalled}");
    }
}

/*
 * Checks the editor helpers against the project that TestProject points to. The tests cover the
 * package installer's edits to the manifest, the API compatibility level and
 * EditorApplication.update, and the build of the project's script assemblies, whose API
 * compatibility attribute is then rewritten with Mono.Cecil. They also cover the load order of
 * assemblies that reference each other, and the refusal of a circular set of assembly definitions.
 * The circular test changes the process working directory, which Application.dataPath reads, and
 * sets it back to TestProject.Folder in a finally block so that the other tests still see the
 * example project.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.Json.Nodes;
using Dorteria.ModTools.Editor;
using UnityEditor;
using Xunit;

public class EditorHelperTests
{
    [Fact]
    public void InstallerSetsTheApiLevelAndFixesThePackagesOnLoad()
    {
        // The manifest four folders above the test output is the untouched example, which still
        // lists collab-proxy and lacks mathematics; the same file under TestProject must show both
        // changes.
        var before = JsonNode.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "../../../../example/Project/Packages/manifest.json")))["dependencies"].AsObject();
        Assert.True(before.ContainsKey("com.unity.collab-proxy"));
        Assert.False(before.ContainsKey("com.unity.mathematics"));

        var after = JsonNode.Parse(File.ReadAllText(TestProject.PathOf("Packages/manifest.json")))["dependencies"].AsObject();
        Assert.False(after.ContainsKey("com.unity.collab-proxy"));
        Assert.Equal("1.2.1", (string)after["com.unity.mathematics"]);
        Assert.Equal("2.1.1", (string)after["com.unity.textmeshpro"]);
        Assert.Equal(ApiCompatibilityLevel.NET_4_6, PlayerSettings.GetApiCompatibilityLevel(BuildTargetGroup.Standalone));
        Assert.Null(EditorApplication.update);
    }

    [Fact]
    public void BuildScriptsCompilesTheProjectAssembliesIntoTheFolder()
    {
        var output = TestProject.PathOf("Temp/BuildScripts");
        Assert.True(UnityBuildUtility.BuildScripts(BuildScriptsType.Release, BuildTargetGroup.Standalone, BuildTarget.StandaloneWindows64, output));

        Assert.True(File.Exists(Path.Combine(output, "Example.Scripts.dll")));
        Assert.True(File.Exists(Path.Combine(output, "Example.Levels.dll")));
        // Only the project's own assemblies are expected, so no editor assembly is built into the
        // folder.
        Assert.False(File.Exists(Path.Combine(output, "Assembly-CSharp-Editor.dll")));

        var scripts = Path.Combine(output, "Example.Scripts.dll");
        MonoCecilTools.AddOrUpdateUnityAPICompatibilityVersionAttribute(scripts, "2019.4.0f1");
        // The attribute is written twice with different versions: Single throws unless the second
        // call replaced the first attribute instead of adding another one.
        MonoCecilTools.AddOrUpdateUnityAPICompatibilityVersionAttribute(scripts, "2020.3.0f1");
        using (var assembly = Mono.Cecil.AssemblyDefinition.ReadAssembly(scripts))
        {
            var attribute = assembly.CustomAttributes.Single(x => x.AttributeType.Name == "UnityAPICompatibilityVersionAttribute");
            Assert.Equal(new object[] { "2020.3.0f1", true }, attribute.ConstructorArguments.Select(x => x.Value));
        }
    }

    [Fact]
    public void DetermineLoadOrderPutsTheReferencedAssemblyFirst()
    {
        var folder = TestProject.PathOf("Library/ScriptAssemblies");
        var levels = Path.Combine(folder, "Example.Levels.dll");
        var scripts = Path.Combine(folder, "Example.Scripts.dll");

        // The input puts Levels first; the result must put Scripts first because Levels references
        // Scripts, as the next line asserts.
        Assert.Equal(new[] { scripts, levels }, MonoCecilTools.DetermineLoadOrder(new[] { levels, scripts }));
        Assert.Contains("Example.Scripts", MonoCecilTools.GetAssemblyReferenceNames(levels));
    }

    [Fact]
    public void ProjectAssembliesRefuseACircularDependency()
    {
        Assert.Equal(new[] { "Example.Scripts", "Example.Levels" }, ProjectAssemblies.ProjectAssemblyNames);
        var circular = TestProject.PathOf("Temp/Circular");
        // A references B and B references A, which leaves the assemblies with no valid load order.
        foreach (var (name, reference) in new[] { ("A", "B"), ("B", "A") })
        {
            Directory.CreateDirectory(Path.Combine(circular, "Assets", name));
            File.WriteAllText(Path.Combine(circular, "Assets", name, name + ".asmdef"), "{ \"name\": \"" + name + "\", \"references\": [ \"" + reference + "\" ] }");
            File.WriteAllText(Path.Combine(circular, "Assets", name, name + ".cs"), "class " + name + " { }");
        }

        // Application.dataPath is built from the working directory, so from here the Assets folder
        // is the circular project's.
        Directory.SetCurrentDirectory(circular);
        try
        {
            // GetProjectAssemblies is not public, so it is invoked through reflection, which wraps
            // its exception in TargetInvocationException; the message is therefore read from
            // InnerException.
            var error = Assert.Throws<TargetInvocationException>(() => typeof(ProjectAssemblies).GetMethod("GetProjectAssemblies", BindingFlags.Static | BindingFlags.NonPublic).Invoke(null, null));
            Assert.Contains("Unable to determine load order", error.InnerException.Message);
            Assert.Contains("    Ref: B", error.InnerException.Message);
        }
        finally
        {
            Directory.SetCurrentDirectory(TestProject.Folder);
        }
    }
}

/*
 * Exercises the mod builder window on the shared project: starting a mod, saving PC, Android and
 * Steam Workshop builds, adding scene objects and assets to the manifest, removing entries, and
 * resetting. StartMod runs once, through the static Started field, the first time the class is
 * used. Every test here and in PluginTests therefore works on one started mod whose manifest and
 * renamed assembly live under Assets/_ModAssets_. Manifest and WindowGUI read back the saved
 * manifest and the drawn window lines. Because that state carries over between tests, tests that
 * reset or rename things put them back afterwards.
 */
using System.IO;
using System.IO.Compression;
using System.Xml.Linq;
using Mono.Cecil;
using System.Linq;
using System.Collections.Generic;
using UnityEditor;
using UnityEngine;
using Object = UnityEngine.Object;
using Xunit;

public class ModBuilderWindowTests
{
    /// <summary>
    /// Single fails unless exactly one mod builder window is open, so a closed or duplicated window
    /// surfaces as an assertion error.
    /// </summary>
    internal static List<string> WindowGUI() => EditorWindow.OpenWindows.Single(x => x is Dorteria.ModTools.Editor.ModBuilderWindow).DoGUI();

    /// <summary>
    /// Loads the manifest from disk on every call, so the result reflects the last save.
    /// </summary>
    internal static XElement Manifest() => XDocument.Load(TestProject.PathOf("Assets/_ModAssets_/ModManifest.xml")).Root.Element("Mod");

    /// <summary>The "X" button drawn before the label of a listed entry.</summary>
    internal static string RemoveButtonOf(string listLabel, string entry)
    {
        // Finds the list's foldout first, then the entry's label after it, and takes the nearest X
        // button before that label. It returns the button text without the [Button] prefix, ready
        // for a click step. If the entry is missing, the index is -1, Take yields nothing and Last
        // throws.
        var lines = WindowGUI();
        var index = lines.FindIndex(lines.FindIndex(x => x.Contains("[Foldout] " + listLabel)), x => x.Trim() == "[Label] " + entry);
        return lines.Take(index).Last(x => x.Contains("[Button] X")).Trim().Substring("[Button] ".Length);
    }

    /// <summary>
    /// Declared above Started, and static initializers run in text order, so the project path is
    /// already set when StartMod asserts it.
    /// </summary>
    static readonly string Project = TestProject.Folder;

    [Fact]
    public void MenuItemOpensTheWindowWithItsGUI()
    {
        // StartMod captured the title and the first GUI right after the window opened, before any
        // typing. That is why the mod name field is still empty here.
        Assert.Equal("SP Mod Builder", Title);
        Assert.Contains("[TextField] Mod Name: ", FirstGUI);
        Assert.Contains("[Button] Start Creating Mod", FirstGUI);
    }

    static string Title;
    static System.Collections.Generic.List<string> FirstGUI;

    /// <summary>
    /// Runs StartMod once per process, when the class is first touched. Other test classes read
    /// this field to make sure the mod has been started before they use it.
    /// </summary>
    internal static readonly object Started = StartMod();

    public ModBuilderWindowTests()
    {
        // Touching Started forces the one-time start before the scene is cleared.
        Assert.NotNull(Started);
        TestProject.ClearScene();
    }

    internal static object StartMod()
    {
        Assert.NotNull(Project);
        // These steps go straight to Host instead of through TestProject.Run, so nothing captures
        // what they print.
        Host.RunMenu("SimplePlanes/Mod Builder Window");
        var window = EditorWindow.OpenWindows.Single(x => x is Dorteria.ModTools.Editor.ModBuilderWindow);
        Title = window.titleContent.text;
        FirstGUI = window.DoGUI();
        Host.Run("type=Mod Name=My Mod");
        Host.Run("type=Mod Author=Me");
        Host.Run("click=Start Creating Mod");
        return new object();
    }

    [Fact]
    public void StartCreatingModWritesManifestAndRenamedAssembly()
    {
        Assert.NotNull(Started);
        var mod = XDocument.Load(Path.Combine(Project, "Assets/_ModAssets_/ModManifest.xml")).Root.Element("Mod");
        Assert.Equal("My Mod", (string)mod.Attribute("name"));
        Assert.NotNull(mod.Element("Sections").Element("SimplePlanesMod"));

        // The assembly is stored under the mod name with its space dropped. Cecil reads it only
        // from byte 132 on, so the stored file holds that many bytes in front of the assembly
        // image.
        var bytes = File.ReadAllBytes(Path.Combine(Project, "Assets/_ModAssets_/MyMod-Example.Scripts.dll.bytes"));
        using (var assembly = AssemblyDefinition.ReadAssembly(new MemoryStream(bytes.Skip(132).ToArray())))
        {
            Assert.Equal("MyMod-Example.Scripts", assembly.Name.Name);
        }
    }

    [Fact]
    public void SaveModPcWritesCompressedBundleWithManifest()
    {
        Assert.NotNull(Started);
        var target = Path.Combine(Project, "out/MyMod.spmod");
        Directory.CreateDirectory(Path.GetDirectoryName(target));
        // Gives the path that the save which follows writes to.
        Host.Run("file=" + target);
        Host.Run("click=Save Mod - PC");

        var file = File.ReadAllBytes(target);
        var header = Dorteria.SimplePlanes.ModTools.Core.ModManager.CompressedModByteHeader;
        // A PC save is the fixed header followed by a gzip stream that holds a zip archive. The
        // header is compared, and the rest is decompressed starting at the header's length.
        Assert.Equal(header, file.Take(header.Length).ToArray());
        using (var bundle = new ZipArchive(new GZipStream(new MemoryStream(file, header.Length, file.Length - header.Length), CompressionMode.Decompress)))
        {
            Assert.Contains(bundle.Entries, x => x.FullName == "Assets/_ModAssets_/ModManifest.xml");
            Assert.Contains(bundle.Entries, x => x.FullName == "Assets/_ModAssets_/MyMod-Example.Scripts.dll.bytes");
        }
        // A side file next to the save holds the mod's display name.
        Assert.Equal("My Mod", File.ReadAllText(Path.Combine(Project, "out/MyMod.spmod-info")));
    }

    [Fact]
    public void SaveModAndroidExtractsAssembliesFromTheApkIntoTheBundle()
    {
        var target = Path.Combine(Project, "out/MyMod.spmod-android");
        Directory.CreateDirectory(Path.GetDirectoryName(target));
        // The stored assembly is deleted, so the entry found later in the bundle must come from
        // the Android save itself and not from the copy made at start.
        File.Delete(Path.Combine(Project, "Assets/_ModAssets_/MyMod-Example.Scripts.dll.bytes"));
        Host.Run("file=" + target);
        // Starting from a different identifier shows that the save rewrites it from the typed
        // author and the mod name, with spaces removed.
        PlayerSettings.bundleIdentifier = "com.Company.ProductName";
        // Opens the Basic Mod Info foldout so the author field can be typed into.
        Host.Run("type=Basic Mod Info=open");
        Host.Run("type=Mod Author=Jo Doe");
        Host.Run("click=Save Mod - Android");
        // Puts the author back after the save, so later tests see the author set at start.
        Host.Run("type=Mod Author=Me");
        Assert.Equal("com.JoDoe.MyMod", PlayerSettings.bundleIdentifier);

        using (var bundle = ZipFile.OpenRead(target))
        {
            var entry = bundle.GetEntry("Assets/_ModAssets_/MyMod-Example.Scripts.dll.bytes");
            var bytes = new MemoryStream();
            entry.Open().CopyTo(bytes);
            using (var assembly = AssemblyDefinition.ReadAssembly(new MemoryStream(bytes.ToArray().Skip(132).ToArray())))
            {
                Assert.Equal("MyMod-Example.Scripts", assembly.Name.Name);
            }
        }
    }

    [Fact]
    public void SaveSelectedSceneObjectsSavesListsAndRemovesThem()
    {
        // The start location item leaves the new object selected, and the save button stores it as
        // a prefab and lists it in the manifest.
        TestProject.Run("menu=SimplePlanes/Game Objects/Map Start Location", "click=Save Selected Scene Objects");

        Assert.True(File.Exists(TestProject.PathOf("Assets/_ModAssets_/MapStartLocation.prefab")));
        Assert.Contains(Manifest().Element("GameObjects").Elements(), x => (string)x.Attribute("path") == "Assets/_ModAssets_/MapStartLocation.prefab");

        // Removing the entry takes it out of both the manifest and the window list.
        TestProject.Run("click=" + RemoveButtonOf("Game Objects", "MapStartLocation"));
        Assert.DoesNotContain(Manifest().Element("GameObjects").Elements(), x => (string)x.Attribute("name") == "MapStartLocation");
        Assert.DoesNotContain("[Label] MapStartLocation", WindowGUI().Select(x => x.Trim()));
    }

    [Fact]
    public void SaveSelectedSceneObjectsRefusesEmptySelectionDuplicatesAndUnwantedOverwrites()
    {
        // With the scene cleared and nothing selected, the save button is drawn disabled.
        Assert.Contains("[Button] Save Selected Scene Objects (disabled)", WindowGUI());

        TestProject.Run("menu=SimplePlanes/Game Objects/Persistent Object", "menu=SimplePlanes/Game Objects/Persistent Object");
        // Both objects get the same name and would both save to Twin.prefab, so saving them
        // together must be refused and no file written.
        GameObject.SceneRoots.ForEach(x => x.name = "Twin");
        Selection.objects = GameObject.SceneRoots.ToArray();
        Assert.Contains("Dialog 'Duplicate Object Names'", TestProject.Run("click=Save Selected Scene Objects"));
        Assert.False(File.Exists(TestProject.PathOf("Assets/_ModAssets_/Twin.prefab")));

        // Saving just one works. The answer step comes before the second click so the reply is
        // ready when the overwrite dialog appears, and answering false must leave the file's write
        // time unchanged.
        Selection.activeObject = GameObject.SceneRoots[0];
        TestProject.Run("click=Save Selected Scene Objects");
        var saved = File.GetLastWriteTimeUtc(TestProject.PathOf("Assets/_ModAssets_/Twin.prefab"));
        Assert.Contains("Dialog 'Overwrite Existing Objects?'", TestProject.Run("answer=false", "click=Save Selected Scene Objects"));
        Assert.Equal(saved, File.GetLastWriteTimeUtc(TestProject.PathOf("Assets/_ModAssets_/Twin.prefab")));
    }

    [Fact]
    public void SaveSelectedAssetsListsAssetsAndStoresAssembliesButNotIgnoredOnes()
    {
        Directory.CreateDirectory(TestProject.PathOf("Assets/Plugins"));
        File.WriteAllText(TestProject.PathOf("Assets/Plugins/Notes.txt"), "notes");
        // Copies two real assemblies from the test's load paths into Plugins: a library and the
        // mod tools assembly itself.
        File.Copy(typeof(AssemblyDefinition).Assembly.Location, TestProject.PathOf("Assets/Plugins/Mono.Cecil.dll"), true);
        File.Copy(typeof(Dorteria.SimplePlanes.ModTools.ISimplePlanesModServiceProvider).Assembly.Location, TestProject.PathOf("Assets/Plugins/Dorteria.ModTools.dll"), true);
        TestProject.Run("select=Assets/Plugins/Notes.txt,Assets/Plugins/Mono.Cecil.dll,Assets/Plugins/Dorteria.ModTools.dll", "click=Save Selected Assets");

        Assert.Contains(Manifest().Element("Assets").Elements(), x => (string)x.Attribute("path") == "Assets/Plugins/Notes.txt");
        var bytes = File.ReadAllBytes(TestProject.PathOf("Assets/_ModAssets_/Mono.Cecil.dll.bytes"));
        // The stored copy is the original DLL placed after a 132-byte prefix, compared byte for
        // byte.
        Assert.Equal(File.ReadAllBytes(TestProject.PathOf("Assets/Plugins/Mono.Cecil.dll")), bytes.Skip(132));
        // The mod tools assembly was selected too, but no bytes file is written for it.
        Assert.False(File.Exists(TestProject.PathOf("Assets/_ModAssets_/Dorteria.ModTools.dll.bytes")));
    }

    [Fact]
    public void SaveModSteamChecksTheWorkshopInfoAndWritesTheSideFiles()
    {
        var target = TestProject.PathOf("out/Steam/MyMod.spmod");
        Directory.CreateDirectory(Path.GetDirectoryName(target));
        // With no workshop title set yet, the save is refused with a dialog.
        Assert.Contains("Dialog 'Invalid Steam Workshop Title'", TestProject.Run("click=Save Mod - Steam Workshop"));

        TestProject.Run("type=Steam Workshop Info=open", "type=Title=My Mod", "type=Preview Image=Assets/SteamWorkshop/ModPreview.png", "type=Description=A mod.",
            "file=" + target, "click=Save Mod - Steam Workshop");

        Assert.True(File.Exists(target));
        // The .SteamWorkshop side file holds the manifest root's buildID, and .PreviewImage is a
        // byte copy of the chosen preview image.
        Assert.Equal((string)XDocument.Load(TestProject.PathOf("Assets/_ModAssets_/ModManifest.xml")).Root.Attribute("buildID"), File.ReadAllText(target + ".SteamWorkshop"));
        Assert.Equal(File.ReadAllBytes(TestProject.PathOf("Assets/SteamWorkshop/ModPreview.png")), File.ReadAllBytes(target + ".PreviewImage"));
        Assert.Equal("My Mod", (string)Manifest().Element("Steam").Attribute("title"));
    }

    [Fact]
    public void ResetAllClearsTheModOnlyWhenAcceptedAndAnEmptyNameIsThenRefused()
    {
        TestProject.Run("menu=SimplePlanes/Game Objects/Map Start Location");
        Selection.activeGameObject.name = "Resettable";
        TestProject.Run("click=Save Selected Scene Objects");
        // Removes the entry, then declines Reset All. The prefab file and the manifest both
        // remain, so removing an entry does not delete its file.
        TestProject.Run("click=" + RemoveButtonOf("Game Objects", "Resettable"), "answer=false", "click=Reset All");
        Assert.True(File.Exists(TestProject.PathOf("Assets/_ModAssets_/Resettable.prefab")));
        Assert.True(File.Exists(TestProject.PathOf("Assets/_ModAssets_/ModManifest.xml")));

        // This time Reset All goes ahead, leaving _ModAssets_ with no files and the window back at
        // its start button.
        TestProject.Run("click=Reset All");
        Assert.False(File.Exists(TestProject.PathOf("Assets/_ModAssets_/ModManifest.xml")));
        Assert.False(File.Exists(TestProject.PathOf("Assets/_ModAssets_/MyMod-Example.Scripts.dll.bytes")));
        Assert.Empty(Directory.GetFiles(TestProject.PathOf("Assets/_ModAssets_")));
        Assert.Contains("[Button] Start Creating Mod", WindowGUI());

        // A blank name is refused with a dialog and no manifest is written. The next step starts
        // the mod again, which restores the shared state that later tests rely on.
        Assert.Contains("Dialog 'Invalid Mod Name'", TestProject.Run("type=Mod Name= ", "type=Mod Author=Me", "click=Start Creating Mod"));
        Assert.False(File.Exists(TestProject.PathOf("Assets/_ModAssets_/ModManifest.xml")));

        TestProject.Run("type=Mod Name=My Mod", "click=Start Creating Mod");
        Assert.True(File.Exists(TestProject.PathOf("Assets/_ModAssets_/MyMod-Example.Scripts.dll.bytes")));
    }

    [Fact]
    public void SavedObjectRefersToItsOwnCopyOfALinkedPrefab()
    {
        TestProject.Run("menu=SimplePlanes/Game Objects/Map Start Location");
        // Spinner is looked up by name in the project's compiled scripts assembly, and its Model
        // field is set to the Wing prefab asset by reflection.
        var spinner = Selection.activeGameObject.AddComponent(System.Type.GetType("Spinner, Example.Scripts"));
        spinner.GetType().GetField("Model").SetValue(spinner, AssetDatabase.LoadAssetAtPath<GameObject>("Assets/Prefabs/Wing.prefab"));
        TestProject.Run("click=Save Selected Scene Objects");

        var saved = XElement.Load(TestProject.PathOf("Assets/_ModAssets_/MapStartLocation.prefab"));
        // The saved prefab is XML here. Its Model field must carry a ref and no asset attribute.
        var model = saved.Elements("Component").Single(x => (string)x.Attribute("type") == "Spinner").Elements("Field").Single(x => (string)x.Attribute("name") == "Model");
        Assert.Null(model.Attribute("asset"));
        // The part of the ref before the colon is a one-based index into the file's GameObject
        // elements, so 1 picks the first. That element must be a Wing copy held under
        // __mod-prefabs__.
        var copy = saved.Descendants("GameObject").ElementAt(int.Parse(((string)model.Attribute("ref")).Split(':')[0]) - 1);
        Assert.Equal("Wing", (string)copy.Attribute("name"));
        Assert.Equal("__mod-prefabs__", (string)copy.Parent.Attribute("name"));
    }
}

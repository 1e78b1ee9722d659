/*
 * Checks what the mod builder writes for the game's own object kinds. This covers the save file
 * names, the layers, tags and levels set at start, part XML and stripped part prefabs, the
 * manifest entries for maps, map plugins, designer plugins and persistent objects, and the PC file
 * layout. The constructor touches ModBuilderWindowTests.Started so the one shared mod is started
 * before any test, then empties the scene. Section reloads the SimplePlanesMod section from the
 * manifest on disk each time it is called.
 */
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Dorteria.SimplePlanes.ModTools;
using Dorteria.SimplePlanes.ModTools.Parts;
using UnityEditor;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;

public class PluginTests
{
    public PluginTests()
    {
        Assert.NotNull(ModBuilderWindowTests.Started);
        TestProject.ClearScene();
    }

    static XElement Section() => ModBuilderWindowTests.Manifest().Element("Sections").Element("SimplePlanesMod");

    [Fact]
    public void SaveDialogsAskForTheGamesFileNames()
    {
        // No file step is given, so each save prints its panel, suggesting the mod name with the
        // platform's extension.
        Assert.Contains("File panel 'Save Mod' (My Mod.spmod)", TestProject.Run("click=Save Mod - PC"));
        Assert.Contains("File panel 'Save Mod' (My Mod.spmod-android)", TestProject.Run("click=Save Mod - Android"));
        // The mod tools assembly must not appear among the manifest's assemblies.
        Assert.DoesNotContain(ModBuilderWindowTests.Manifest().Element("Assemblies").Elements(), x => ((string)x.Attribute("name")).Contains("Dorteria.ModTools"));
    }

    [Fact]
    public void StartingAModSetsTheGamesLayersAndTagsAndListsTheLevels()
    {
        var tagManager = File.ReadAllText(TestProject.PathOf("ProjectSettings/TagManager.asset"));
        // Starting the mod wrote a Parts layer and a Mod Tag 1 tag into the project's tag manager.
        Assert.Contains("- Parts", tagManager);
        Assert.Contains("- Mod Tag 1", tagManager);

        var levels = Section().Element("Levels").Elements().ToList();
        // Exactly one level is listed, and its type name begins with the renamed levels assembly.
        Assert.Equal("Spinner Race", (string)levels.Single().Attribute("name"));
        Assert.StartsWith("SpinnerRace, MyMod-Example.Levels", (string)levels.Single().Attribute("levelTypeName"));
    }

    [Fact]
    public void SavingAPartWritesItsXmlAndStripsTheDesignerComponents()
    {
        // Makes the Wing root a part with an Engine modifier whose power is 2 and one attach
        // point.
        TestProject.Run("place=Assets/Prefabs/Wing.prefab", "inspect=Wing", "click=Create New Part", "type=Add Modifiers=Engine", "click=Add", "type=power=2", "click=Add Attach Point");
        // The extra box collider gives the part several colliders with none marked primary. The
        // save prints a warning about this but still writes the files.
        GameObject.SceneRoots[0].AddComponent<BoxCollider>();
        var output = TestProject.Run("select=Wing", "click=Save Selected Scene Objects");

        Assert.Contains("Part 'Wing' has more than one collider without any collider specified as primary", output);
        var xml = XDocument.Load(TestProject.PathOf("Assets/_ModAssets_/Parts/Wing.xml")).Root;
        Assert.Equal("0.5", (string)xml.Element("PartType").Attribute("mass"));
        Assert.Single(xml.Element("PartType").Element("AttachPoints").Elements());
        // The XML carries the mass, the single attach point and the modifier's values as
        // attributes under PartType.
        Assert.Equal("2", (string)xml.Element("PartType").Element("Modifiers").Element("Engine").Attribute("power"));
        // The part type is the mod name and the part name joined by a hyphen.
        Assert.Equal("My Mod-Wing", (string)xml.Descendants("Part").Single().Attribute("partType"));

        var prefab = File.ReadAllText(TestProject.PathOf("Assets/_ModAssets_/Parts/Wing.prefab"));
        // The saved prefab keeps ordinary Unity components but none from the Parts namespace.
        Assert.Contains("UnityEngine.BoxCollider", prefab);
        Assert.DoesNotContain("Dorteria.SimplePlanes.ModTools.Parts", prefab);
        Assert.Contains(Section().Element("Parts").Elements(), x => (string)x.Attribute("xmlPath") == "Assets/_ModAssets_/Parts/Wing.xml");
    }

    [Fact]
    public void APartWithoutNameIsNotSaved()
    {
        TestProject.Run("place=Assets/Prefabs/Wing.prefab");
        GameObject.SceneRoots[0].name = "Nameless";
        GameObject.SceneRoots[0].GetComponent<Part>().Name = string.Empty;

        // An empty part name stops the save with a dialog. No prefab is written, either under the
        // empty part name or under the object's name.
        Assert.Contains("Dialog 'Unable to Save Part'", TestProject.Run("select=Nameless", "click=Save Selected Scene Objects"));
        Assert.False(File.Exists(TestProject.PathOf("Assets/_ModAssets_/Parts/.prefab")));
        Assert.False(File.Exists(TestProject.PathOf("Assets/_ModAssets_/Nameless.prefab")));
    }

    [Fact]
    public void MapsPluginsAndPersistentObjectsAreListedSavedRemovedAndReadBack()
    {
        // Creates four roots in menu order: map, map plugin, designer plugin, persistent object.
        // The indexes below rely on that order.
        TestProject.Run("menu=SimplePlanes/Game Objects/Map", "menu=SimplePlanes/Game Objects/Map Plugin", "menu=SimplePlanes/Game Objects/Designer Plugin", "menu=SimplePlanes/Game Objects/Persistent Object");
        GameObject.SceneRoots[0].GetComponent<Map>().MapName = "Canyon";
        GameObject.SceneRoots[1].GetComponent<MapPlugin>().SupportedMapNames.Add("Canyon");
        // The EventSystem child must come out in the persistent object's file as a disabled
        // component, with no nested GameObject elements.
        new GameObject("Events", typeof(EventSystem)).transform.SetParent(GameObject.SceneRoots[3].transform);
        Selection.objects = GameObject.SceneRoots.ToArray();
        TestProject.Run("click=Save Selected Scene Objects");

        var section = Section();
        Assert.Equal("Canyon", (string)section.Element("Maps").Element("Map").Attribute("name"));
        Assert.Equal("Canyon", (string)section.Element("MapPlugins").Element("MapPlugin").Element("SupportedMapNames").Element("SupportedMapName"));
        Assert.Equal("Designer Plugin", (string)section.Element("DesignerPlugins").Element("DesignerPlugin").Attribute("objectName"));
        var persistent = XElement.Load(TestProject.PathOf("Assets/_ModAssets_/Persistent Object.prefab"));
        Assert.Equal("false", (string)persistent.Elements("Component").Single(x => (string)x.Attribute("type") == typeof(EventSystem).FullName).Attribute("enabled"));
        Assert.Empty(persistent.Elements("GameObject"));

        TestProject.Run("click=" + ModBuilderWindowTests.RemoveButtonOf("Map Plugins", "Map Plugin"));
        Assert.Empty(Section().Element("MapPlugins").Elements());

        // Closing and reopening the window makes it rebuild its lists from the saved manifest.
        // Each remaining entry's label sits two lines below its open foldout.
        EditorWindow.OpenWindows.Single(x => x is Dorteria.ModTools.Editor.ModBuilderWindow).Close();
        TestProject.Run("menu=SimplePlanes/Mod Builder Window");
        var lines = ModBuilderWindowTests.WindowGUI().Select(x => x.Trim()).ToList();
        Assert.Equal("[Label] Designer Plugin", lines[lines.IndexOf("[Foldout] Designer Plugins: open") + 2]);
        Assert.Equal("[Label] Persistent Object", lines[lines.IndexOf("[Foldout] Persistent Objects: open") + 2]);
    }

    [Fact]
    public void PcSaveIsTheHeaderFollowedByTheGzippedBundle()
    {
        var target = TestProject.PathOf("out/Pc/MyMod.spmod");
        Directory.CreateDirectory(Path.GetDirectoryName(target));
        TestProject.Run("file=" + target, "click=Save Mod - PC");

        // The PC file must decompress to exactly the asset bundle built for the mod name.
        var bundle = TestProject.PathOf("ModAssetBundles/My Mod");
        var file = File.ReadAllBytes(target);
        var header = Dorteria.SimplePlanes.ModTools.Core.ModManager.CompressedModByteHeader;
        Assert.Equal(header, file.Take(header.Length));
        var unzipped = new MemoryStream();
        new System.IO.Compression.GZipStream(new MemoryStream(file, header.Length, file.Length - header.Length), System.IO.Compression.CompressionMode.Decompress).CopyTo(unzipped);
        Assert.Equal(File.ReadAllBytes(bundle), unzipped.ToArray());
    }
}

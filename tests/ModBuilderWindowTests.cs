using System.IO;
using System.IO.Compression;
using System.Xml.Linq;
using Mono.Cecil;
using System.Linq;
using UnityEditor;
using Xunit;

public class ModBuilderWindowTests
{
    static readonly string Project = TestProject.Folder;

    [Fact]
    public void MenuItemOpensTheWindowWithItsGUI()
    {
        Assert.Equal("SP Mod Builder", Title);
        Assert.Contains("[TextField] Mod Name: ", FirstGUI);
        Assert.Contains("[Button] Start Creating Mod", FirstGUI);
    }

    static string Title;
    static System.Collections.Generic.List<string> FirstGUI;

    static readonly object Started = StartMod();

    public ModBuilderWindowTests()
    {
        Assert.NotNull(Started);
    }

    static object StartMod()
    {
        Assert.NotNull(Project);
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
        Host.Run("file=" + target);
        Host.Run("click=Save Mod - PC");

        var file = File.ReadAllBytes(target);
        var header = Dorteria.SimplePlanes.ModTools.Core.ModManager.CompressedModByteHeader;
        Assert.Equal(header, file.Take(header.Length).ToArray());
        using (var bundle = new ZipArchive(new GZipStream(new MemoryStream(file, header.Length, file.Length - header.Length), CompressionMode.Decompress)))
        {
            Assert.Contains(bundle.Entries, x => x.FullName == "Assets/_ModAssets_/ModManifest.xml");
            Assert.Contains(bundle.Entries, x => x.FullName == "Assets/_ModAssets_/MyMod-Example.Scripts.dll.bytes");
        }
        Assert.Equal("My Mod", File.ReadAllText(Path.Combine(Project, "out/MyMod.spmod-info")));
    }

    [Fact]
    public void SaveModAndroidExtractsAssembliesFromTheApkIntoTheBundle()
    {
        var target = Path.Combine(Project, "out/MyMod.spmod-android");
        Directory.CreateDirectory(Path.GetDirectoryName(target));
        File.Delete(Path.Combine(Project, "Assets/_ModAssets_/MyMod-Example.Scripts.dll.bytes"));
        Host.Run("file=" + target);
        Host.Run("click=Save Mod - Android");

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
}

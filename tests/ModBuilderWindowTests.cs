using System.IO;
using System.Linq;
using UnityEditor;
using Xunit;

public class ModBuilderWindowTests
{
    static readonly string Project = CopyProject();

    static string CopyProject()
    {
        var source = Path.Combine(System.AppContext.BaseDirectory, "../../../../example/Project");
        var target = Path.Combine(Path.GetTempPath(), "modtools-" + System.Guid.NewGuid());
        foreach (var file in Directory.GetFiles(source, "*", SearchOption.AllDirectories).Where(x => !x.Contains("Library")))
        {
            var copy = Path.Combine(target, Path.GetRelativePath(source, file));
            Directory.CreateDirectory(Path.GetDirectoryName(copy));
            File.Copy(file, copy);
        }
        Host.Open(target);
        return target;
    }

    [Fact]
    public void MenuItemOpensTheWindowWithItsGUI()
    {
        Assert.NotNull(Project);
        Host.RunMenu("SimplePlanes/Mod Builder Window");

        var window = EditorWindow.OpenWindows.Single(x => x is Dorteria.ModTools.Editor.ModBuilderWindow);
        var gui = window.DoGUI();

        Assert.Equal("SP Mod Builder", window.titleContent.text);
        Assert.Contains("[TextField] Mod Name: ", gui);
        Assert.Contains("[Button] Start Creating Mod", gui);
    }
}

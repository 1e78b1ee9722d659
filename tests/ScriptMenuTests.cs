/*
 * Runs the script creation menu items and checks that the files they write compile through the
 * project's compilation pipeline and derive from the expected mod tools base types. The level
 * dialog is filled one field at a time, and its window must close after Ok or Cancel. The service
 * provider item writes its script only once and reports an existing file with a dialog.
 */
using System.IO;
using UnityEditor;
using Xunit;

public class ScriptMenuTests
{
    [Fact]
    public void LevelScriptDialogWritesALevelThatCompiles()
    {
        // ClearScene also opens the shared project before the menu runs.
        TestProject.ClearScene();
        Host.RunMenu("SimplePlanes/Assets/Level Script");
        Host.Run("type=Script Name=CanyonRun");
        // The level name contains quotes, so the written script must escape them for it to compile
        // and for LevelName to read back unchanged.
        Host.Run("type=Name=Canyon \"Run\"");
        Host.Run("type=Map Name=Wright Isles");
        Host.Run("click=Ok");

        Assert.True(File.Exists(TestProject.PathOf("Assets/Scripts/Levels/CanyonRun.cs")));
        var level = (Dorteria.SimplePlanes.ModTools.Level)System.Activator.CreateInstance(TestProject.CompileAndFind("CanyonRun"));
        Assert.Equal("Canyon \"Run\"", level.LevelName);
        Assert.DoesNotContain(EditorWindow.OpenWindows, x => x.titleContent.text == "Create Level");
    }

    [Fact]
    public void LevelScriptDialogRefusesAnInvalidClassName()
    {
        Assert.NotNull(TestProject.Folder);
        // A name that starts with a digit and contains a space is refused, and the dialog stays
        // open until Cancel.
        var output = TestProject.Run("menu=SimplePlanes/Assets/Level Script", "type=Script Name=1 Bad Name", "click=Ok");

        Assert.Contains("Dialog 'Invalid Level Script Name'", output);
        Assert.False(File.Exists(TestProject.PathOf("Assets/Scripts/Levels/1 Bad Name.cs")));
        Host.Run("click=Cancel");
        Assert.DoesNotContain(EditorWindow.OpenWindows, x => x.titleContent.text == "Create Level");
    }

    [Fact]
    public void PartModifierScriptsWritesModifierScriptAndBehaviourThatCompile()
    {
        Assert.NotNull(TestProject.Folder);
        // The file and answer steps come before the menu, so the save panel returns Booster.cs and
        // the question it asks is answered yes.
        Host.Run("file=" + TestProject.PathOf("Assets/Scripts/Modifiers/Booster.cs"));
        Host.Run("answer=true");
        Host.RunMenu("SimplePlanes/Assets/Part Modifier Scripts");

        Assert.Equal(typeof(Dorteria.SimplePlanes.ModTools.Parts.PartModifier), TestProject.CompileAndFind("Booster").BaseType);
        Assert.Equal(typeof(Dorteria.SimplePlanes.ModTools.Parts.PartModifierBehaviour), TestProject.CompileAndFind("BoosterBehaviour").BaseType);
        // The modifier script derives from the generic PartModifierScript, so only its name with
        // the arity suffix is compared.
        Assert.Equal("PartModifierScript`1", TestProject.CompileAndFind("BoosterModifier").BaseType.Name);
    }

    [Fact]
    public void ServiceProviderScriptIsWrittenOnce()
    {
        Assert.NotNull(TestProject.Folder);
        Host.RunMenu("SimplePlanes/Assets/Service Provider Script");
        Assert.Equal(typeof(Dorteria.SimplePlanes.ModTools.SimplePlanesModServiceProvider), TestProject.CompileAndFind("ServiceProvider").BaseType);

        // A second run finds the existing file and refuses with a dialog.
        Assert.Contains("Dialog 'ServiceProvider.cs Already Exists'", TestProject.Run("menu=SimplePlanes/Assets/Service Provider Script"));
    }
}

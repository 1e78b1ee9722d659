/*
 * Drives the Part inspector through scripted host steps and checks the components that result:
 * cloning a catalogue part, the error path when no part id is found, adding modifiers and attach
 * points, switching modifier scripts, the reference property list and a field drawn without its
 * label. The constructor forces the shared project open and empties the scene, selection and
 * inspectors, so each test sees only the objects it creates. NewPart builds a Part through the
 * menu and opens its inspector before the test's own steps run, then returns the single scene
 * root.
 */
using System;
using System.Globalization;
using System.Linq;
using Dorteria.SimplePlanes.ModTools.Parts;
using UnityEditor;
using UnityEngine;
using Xunit;

public class InspectorTests
{
    public InspectorTests()
    {
        // Reading Folder starts the one-time copy and open of the project, so a failed open shows
        // up here and not in a later step.
        Assert.NotNull(TestProject.Folder);
        TestProject.ClearScene();
    }

    static Part NewPart(params string[] steps)
    {
        // The menu and inspect steps always come first, so the caller's steps act on a part that
        // is already inspected. Single fails if any other root is left in the scene.
        TestProject.Run(new[] { "menu=SimplePlanes/Game Objects/Part", "inspect=Part" }.Concat(steps).ToArray());
        return GameObject.SceneRoots.Single().GetComponent<Part>();
    }

    [Fact]
    public void CloneExistingPartFillsThePartFromBothCatalogues()
    {
        var culture = CultureInfo.CurrentCulture;
        // Switches to a culture that uses comma decimals and dot grouping, so the clone must parse
        // catalogue numbers the same way under any culture. The mass must still come out as 1.5
        // and not a misread value.
        var commaDecimals = (CultureInfo)CultureInfo.InvariantCulture.Clone();
        commaDecimals.NumberFormat.NumberDecimalSeparator = ",";
        commaDecimals.NumberFormat.NumberGroupSeparator = ".";
        CultureInfo.CurrentCulture = commaDecimals;
        Part part;
        try
        {
            part = NewPart("type=OR=Small Engine", "click=Clone Existing Part");
        }
        finally
        {
            // The culture belongs to the whole process, so it is restored even when the clone
            // throws. Otherwise later tests would run under comma decimals.
            CultureInfo.CurrentCulture = culture;
        }

        Assert.Equal("Engine", part.Name);
        Assert.Equal(1.5f, part.Mass);
        Assert.Equal(new short[] { 2, 3, 4, -1 }, new[] { part.PrimaryColorIndex, part.Trim1ColorIndex, part.Trim2ColorIndex, part.Trim3ColorIndex });
        Assert.Equal("Engine", part.GetComponent<PartPrefabLink>().PrefabId);
        Assert.Equal(0.6f, part.GetComponentsInChildren<PartAttachPoint>().Single().transform.localPosition.z);
        Assert.Equal("Small Engine (Clone)", part.DesignerInfo.DisplayName);
        var reference = part.GetComponent<PartModifierReferenceScript>();
        Assert.Equal("Engine", reference.PartModifierId);
        // The property names come from the catalogue in this order. The first one, power, keeps
        // its value as the text 0.8 and not as a number.
        Assert.Equal(new[] { "power", "reversible", "startOn", "throttleResponse" }, reference.Properties.Select(x => x.Name));
        Assert.Equal("0.8", reference.Properties[0].Value);
    }

    [Fact]
    public void CloneExistingPartWithoutPartIdThrowsAndLeavesThePartEmpty()
    {
        var part = NewPart("type=OR=Empty Assembly");
        // The exception text ends up in the printed output and does not fail the test. The part
        // must stay uninitialised, with no prefab link added.
        Assert.Contains("Unable to find part id for part: Empty Assembly", TestProject.Run("click=Clone Existing Part"));
        Assert.False(part.Initialized);
        Assert.Null(part.GetComponent<PartPrefabLink>());
    }

    [Fact]
    public void PartEditorAddsModifiersAndAttachPointsAndEditsFields()
    {
        // The steps run in order: create the part, type the mass, add two modifiers, then add an
        // attach point. That last step leaves the new point selected.
        var part = NewPart("click=Create New Part", "type=Mass=2", "type=Add Modifiers=Engine", "click=Add",
            "type=Add Modifiers=Thruster", "click=Add", "click=Add Attach Point");

        Assert.Equal(2f, part.Mass);
        var reference = part.GetComponent<PartModifierReferenceScript>();
        // The reference holds the Engine modifier's three properties, while the Thruster added
        // second shows up as the modifier script component.
        Assert.Equal(new[] { "power", "reversible", "throttleResponse" }, reference.Properties.Select(x => x.Name));
        Assert.All(reference.Properties, x => Assert.Contains("Example Values", x.Tooltip));
        Assert.Equal("ThrusterModifier", part.GetComponent<PartModifierScript>().GetType().Name);
        Assert.Equal("Attach Point 1", Selection.activeGameObject.name);
        Assert.Equal(part.transform, Selection.activeGameObject.transform.parent);
    }

    [Fact]
    public void PartModifierScriptEditorSwitchesToTheChosenModifiersScript()
    {
        var part = NewPart("click=Create New Part", "type=Add Modifiers=Thruster", "click=Add");
        Assert.Contains("[ObjectField] Part Modifier Script: Assets/Scripts/Thruster.cs", Host.Inspectors.Last().DoInspectorGUI());

        // Choosing None must not throw and must not remove the current script. Choosing a real
        // script afterwards replaces it, and no second component is added.
        Assert.DoesNotContain("Exception", TestProject.Run("type=Part Modifier Script=None"));
        Assert.Equal("ThrusterModifier", part.GetComponent<PartModifierScript>().GetType().Name);
        TestProject.Run("type=Part Modifier Script=Assets/Scripts/Flap.cs");

        Assert.Equal("FlapModifier", part.GetComponent<PartModifierScript>().GetType().Name);
        Assert.Single(part.GetComponents<PartModifierScript>());
    }

    [Fact]
    public void ReferenceEditorListsPropertiesThroughTheirDrawer()
    {
        // Types 0.7 into power, adds an empty row with +, then removes the second row with -#2.
        // The list power, reversible, throttleResponse, new row becomes power, throttleResponse,
        // new row.
        var part = NewPart("click=Create New Part", "type=Add Modifiers=Engine", "click=Add", "type=power=0.7", "click=+", "click=-#2");
        var reference = part.GetComponent<PartModifierReferenceScript>();

        Assert.Equal("0.7", reference.Properties[0].Value);
        Assert.Equal(new[] { "power", "throttleResponse", null }, reference.Properties.Select(x => x.Name));
        Assert.False(reference.Properties[2].IsReadOnlyName);
        var lines = Host.Inspectors.Last().DoInspectorGUI();
        Assert.Contains("[SelectableLabel] Part Modifier ID: Engine", lines);
        // Drawn lines can carry indentation, so the header label is compared after trimming.
        Assert.Contains(lines, x => x.Trim() == "[Label] Name/Value");
    }

    [Fact]
    public void HideInspectorLabelDrawsTheFieldWithoutItsLabel()
    {
        // The second assertion expects nothing before the colon, which is how a field drawn with
        // its label hidden appears in the GUI dump.
        TestProject.Run("place=Assets/Prefabs/Wing.prefab", "inspect=Wing/Body");

        var lines = Host.Inspectors.Last().DoInspectorGUI();
        Assert.Contains("[SingleField] Speed: 10", lines);
        Assert.Contains("[TextField] : Spins the part", lines);
    }
}

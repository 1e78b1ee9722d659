/*
 * Runs SimplePlanes menu items through the host and checks what they put in the scene. Component
 * items attach to the selected object. Items whose check fails print a disabled message and change
 * nothing. Game object items create new objects, select them, and parent them under the current
 * selection. The constructor opens the shared project and clears the scene before each test.
 */
using System.Linq;
using Dorteria.SimplePlanes.ModTools;
using Dorteria.SimplePlanes.ModTools.Parts;
using Dorteria.SimplePlanes.ModTools.PrefabProxies;
using UnityEditor;
using UnityEngine;
using Xunit;

public class MenuItemTests
{
    public MenuItemTests()
    {
        Assert.NotNull(TestProject.Folder);
        TestProject.ClearScene();
    }

    [Fact]
    public void ComponentItemsAddTheirComponentsToTheSelectedObject()
    {
        // Each component item acts on whatever is selected when it runs. Body gets the collider
        // configuration and the attach point, then the selection moves to the root for the prefab
        // link and the map plugin.
        TestProject.Run("place=Assets/Prefabs/Wing.prefab", "select=Wing/Body",
            "menu=SimplePlanes/Components/Part Collider Configuration", "menu=SimplePlanes/Components/Part Attach Point",
            "select=Wing", "menu=SimplePlanes/Components/Part Prefab Link", "menu=SimplePlanes/Components/Map Plugin");

        var wing = GameObject.SceneRoots.Single();
        Assert.NotNull(wing.GetComponent<PartPrefabLink>());
        Assert.NotNull(wing.GetComponent<MapPlugin>());
        Assert.NotNull(wing.transform.Find("Body").GetComponent<PartColliderConfiguration>());
        Assert.NotNull(wing.transform.Find("Body").GetComponent<PartAttachPoint>());
    }

    [Fact]
    public void DisabledComponentItemDoesNotRun()
    {
        // On the root the attach point item is refused. On Body the mesh configuration item runs
        // and the modifier reference item is refused. Both refusals are printed, and no attach
        // point exists anywhere afterwards.
        var output = TestProject.Run("place=Assets/Prefabs/Wing.prefab", "select=Wing", "menu=SimplePlanes/Components/Part Attach Point",
            "select=Wing/Body", "menu=SimplePlanes/Components/Part Mesh Configuration", "menu=SimplePlanes/Components/Part Modifier Reference");

        Assert.Contains("Menu item disabled: SimplePlanes/Components/Part Attach Point", output);
        Assert.Contains("Menu item disabled: SimplePlanes/Components/Part Modifier Reference", output);
        Assert.Empty(GameObject.SceneRoots.Single().GetComponentsInChildren<PartAttachPoint>(true));
        Assert.NotNull(GameObject.SceneRoots.Single().transform.Find("Body").GetComponent<PartMeshConfiguration>());
    }

    [Fact]
    public void GameObjectItemsCreateSelectAndParentTheirObjects()
    {
        // The destroyer item runs while the new map is still selected, so the destroyer becomes
        // the map's first child and is then selected itself.
        TestProject.Run("menu=SimplePlanes/Game Objects/Map", "menu=SimplePlanes/Game Objects/Map Objects/Ships/Destroyer");

        var map = GameObject.SceneRoots.Single();
        Assert.NotNull(map.GetComponent<Map>());
        var destroyer = map.transform.GetChild(0).gameObject;
        Assert.NotNull(destroyer.GetComponent<DestroyerProxy>());
        Assert.Equal(destroyer, Selection.activeGameObject);
    }

    [Fact]
    public void LaserDefenseTurretWarnsOutsideAMissileDefenseBase()
    {
        Assert.Contains("Laser Defense Turrets should have a 'Missile Defense Base'", TestProject.Run("menu=SimplePlanes/Game Objects/Map Objects/Base Defense/Laser Defense Turret"));

        // The turret from the first step is still selected, so the selection is emptied so that
        // the base is created at root and not under that turret. The second turret is then created
        // while the base is selected, which parents it under the base and avoids the warning.
        Selection.objects = new Object[0];
        var output = TestProject.Run("menu=SimplePlanes/Game Objects/Map Objects/Base Defense/Missile Defense Base", "menu=SimplePlanes/Game Objects/Map Objects/Base Defense/Laser Defense Turret");
        Assert.DoesNotContain("Laser Defense Turrets should have", output);
        Assert.NotNull(Selection.activeGameObject.transform.parent.GetComponent<MissileDefenseBaseProxy>());
    }
}

namespace Dorteria.SimplePlanes.ModTools.Editor
{
   using System;
   using System.IO;
   using System.Linq;
   using Dorteria.ModTools.Editor;
   using Dorteria.SimplePlanes.ModTools.AI;
   using Dorteria.SimplePlanes.ModTools.Parts;
   using Dorteria.SimplePlanes.ModTools.PrefabProxies;
   using UnityEditor;
   using UnityEngine;

   public static class MenuItems
   {
      private static string _projectDirectory = new DirectoryInfo(Application.dataPath).Parent.FullName;

      [MenuItem("SimplePlanes/Assets/Level Script", false, 1099)]
      public static void CreateLevelScript(MenuCommand menuCommand)
      {
         CreateLevelScriptDialog.ShowCreateLevelScriptDialog();
      }

      [MenuItem("SimplePlanes/Assets/Part Modifier Scripts", false, 1099)]
      public static void CreatePartModifierScripts(MenuCommand menuCommand)
      {
         PartModifierCreator.CreatePartModifier();
      }

      [MenuItem("SimplePlanes/Components/Map", true)]
      public static bool CreateMapComponentValidation(MenuCommand menuCommand)
      {
         if (Selection.activeGameObject == null)
         {
            return false;
         }

         return true;
      }

      [MenuItem("SimplePlanes/Components/Map", false, 1099)]
      public static void CreateMapComponent(MenuCommand menuCommand)
      {
         var objectToRegister = Selection.activeGameObject;
         if (objectToRegister != null)
         {
            if (objectToRegister.GetComponent<Map>() == null)
            {
               Undo.AddComponent<Map>(objectToRegister);
            }
         }
      }

      [MenuItem("SimplePlanes/Components/Part Collider Configuration", true)]
      public static bool CreatePartColliderConfigurationComponentValidation(MenuCommand menuCommand)
      {
         if (Selection.activeGameObject == null ||
             Selection.activeGameObject.GetComponent<PartColliderConfiguration>() != null ||
             Selection.activeGameObject.GetComponent<Collider>() == null ||
             Selection.activeGameObject.GetComponentsInParent<Part>().Length == 0)
         {
            return false;
         }

         return true;
      }

      [MenuItem("SimplePlanes/Components/Part Collider Configuration", false, 1099)]
      public static void CreatePartColliderConfigurationComponent(MenuCommand menuCommand)
      {
         var objectToRegister = Selection.activeGameObject;
         if (objectToRegister != null)
         {
            if (objectToRegister.GetComponent<PartColliderConfiguration>() == null)
            {
               Undo.AddComponent<PartColliderConfiguration>(objectToRegister);
            }
         }
      }

      [MenuItem("SimplePlanes/Components/Part Mesh Configuration", true)]
      public static bool CreatePartMeshConfigurationComponentValidation(MenuCommand menuCommand)
      {
         if (Selection.activeGameObject == null ||
             Selection.activeGameObject.GetComponent<PartMeshConfiguration>() != null ||
             Selection.activeGameObject.GetComponent<MeshRenderer>() == null ||
             Selection.activeGameObject.GetComponentsInParent<Part>().Length == 0)
         {
            return false;
         }

         return true;
      }

      [MenuItem("SimplePlanes/Components/Part Mesh Configuration", false, 1099)]
      public static void CreatePartMeshConfigurationComponent(MenuCommand menuCommand)
      {
         var objectToRegister = Selection.activeGameObject;
         if (objectToRegister != null)
         {
            if (objectToRegister.GetComponent<PartMeshConfiguration>() == null)
            {
               Undo.AddComponent<PartMeshConfiguration>(objectToRegister);
            }
         }
      }

      [MenuItem("SimplePlanes/Components/Part Prefab Link", true)]
      public static bool CreatePartPrefabLinkComponentValidation(MenuCommand menuCommand)
      {
         if (Selection.activeGameObject == null ||
            Selection.activeGameObject.GetComponent<PartPrefabLink>() != null ||
            Selection.activeGameObject.GetComponent<Part>() == null)
         {
            return false;
         }

         return true;
      }

      [MenuItem("SimplePlanes/Components/Part Prefab Link", false, 1099)]
      public static void CreatePartPrefabLinkComponent(MenuCommand menuCommand)
      {
         var objectToRegister = Selection.activeGameObject;
         if (objectToRegister != null)
         {
            if (objectToRegister.GetComponent<PartPrefabLink>() == null)
            {
               Undo.AddComponent<PartPrefabLink>(objectToRegister);
            }
         }
      }

      [MenuItem("SimplePlanes/Components/Part Modifier Reference", true)]
      public static bool CreatePartModifierReferenceComponentValidation(MenuCommand menuCommand)
      {
         if (Selection.activeGameObject == null ||
            Selection.activeGameObject.GetComponent<Part>() == null)
         {
            return false;
         }

         return true;
      }

      [MenuItem("SimplePlanes/Components/Part Modifier Reference", false, 1099)]
      public static void CreatePartModifierReferenceComponent(MenuCommand menuCommand)
      {
         var objectToRegister = Selection.activeGameObject;
         if (objectToRegister != null)
         {
            Undo.AddComponent<PartModifierReferenceScript>(objectToRegister);
         }
      }

      [MenuItem("SimplePlanes/Components/Part Attach Point", true)]
      public static bool CreatePartAttachPointComponentValidation(MenuCommand menuCommand)
      {
         if (Selection.activeGameObject == null ||
             Selection.activeGameObject.GetComponent<PartAttachPoint>() != null ||
             Selection.activeGameObject.GetComponent<Part>() != null ||
             Selection.activeGameObject.GetComponentsInParent<Part>().Length == 0)
         {
            return false;
         }

         return true;
      }

      [MenuItem("SimplePlanes/Components/Part Attach Point", false, 1099)]
      public static void CreatePartAttachPointComponent(MenuCommand menuCommand)
      {
         var objectToRegister = Selection.activeGameObject;
         if (objectToRegister != null)
         {
            if (objectToRegister.GetComponent<PartAttachPoint>() == null)
            {
               Undo.AddComponent<PartAttachPoint>(objectToRegister);
            }
         }
      }

      [MenuItem("SimplePlanes/Game Objects/Map Objects/Aircraft/AI Aircraft", false, 1099)]
      public static void CreateMapObjectAIAircraft(MenuCommand menuCommand)
      {
         GameObject go = new GameObject("AI AircraftSpawner");
         go.AddComponent<AIAircraftSpawner>();
         GameObjectUtility.SetParentAndAlign(go, Selection.activeGameObject);
         Undo.RegisterCreatedObjectUndo(go, "Create " + go.name);
         Selection.activeObject = go;
      }

      [MenuItem("SimplePlanes/Game Objects/Map Objects/Base Defense/Missile Defense Base", false, 1099)]
      public static void CreateMapObjectMissileDefenseBase(MenuCommand menuCommand)
      {
         GameObject go = new GameObject("Missile Defense Base");
         go.AddComponent<MissileDefenseBaseProxy>();
         GameObjectUtility.SetParentAndAlign(go, Selection.activeGameObject);
         Undo.RegisterCreatedObjectUndo(go, "Create " + go.name);
         Selection.activeObject = go;
      }

      [MenuItem("SimplePlanes/Game Objects/Map Objects/Base Defense/Laser Defense Turret", false, 1099)]
      public static void CreateMapObjectLaserDefenseTurret(MenuCommand menuCommand)
      {
         GameObject go = new GameObject("Laser Defense Turret");
         go.AddComponent<RotatingLaserDefenseProxy>();
         GameObjectUtility.SetParentAndAlign(go, Selection.activeGameObject);
         Undo.RegisterCreatedObjectUndo(go, "Create " + go.name);
         Selection.activeObject = go;

         var parentBase = go.GetComponentInParent<MissileDefenseBaseProxy>();
         if (parentBase == null)
         {
            Debug.LogWarning("Laser Defense Turrets should have a 'Missile Defense Base' game object somewhere in their parent hierarchy.");
         }
      }

      [MenuItem("SimplePlanes/Game Objects/Map Objects/Base Defense/Missile Launcher", false, 1099)]
      public static void CreateMapObjectMissileLauncher(MenuCommand menuCommand)
      {
         GameObject go = new GameObject("Missile Launcher");
         go.AddComponent<RotatingMissileLauncherProxy>();
         GameObjectUtility.SetParentAndAlign(go, Selection.activeGameObject);
         Undo.RegisterCreatedObjectUndo(go, "Create " + go.name);
         Selection.activeObject = go;

         var parentBase = go.GetComponentInParent<MissileDefenseBaseProxy>();
         if (parentBase == null)
         {
            Debug.LogWarning("Missile launchers should have a 'Missile Defense Base' game object somewhere in their parent hierarchy.");
         }
      }

      [MenuItem("SimplePlanes/Game Objects/Map Objects/Ground Vehicles/Anti-Aircraft Tank", false, 1099)]
      public static void CreateMapObjectAATank(MenuCommand menuCommand)
      {
         GameObject go = new GameObject("AA Tank");
         go.AddComponent<AntiAircraftTankProxy>();
         GameObjectUtility.SetParentAndAlign(go, Selection.activeGameObject);
         Undo.RegisterCreatedObjectUndo(go, "Create " + go.name);
         Selection.activeObject = go;
      }

      [MenuItem("SimplePlanes/Game Objects/Map Objects/Ground Vehicles/Convoy", false, 1099)]
      public static void CreateMapObjectConvoy(MenuCommand menuCommand)
      {
         GameObject go = new GameObject("Convoy");
         go.AddComponent<ConvoySpawner>();
         GameObjectUtility.SetParentAndAlign(go, Selection.activeGameObject);
         Undo.RegisterCreatedObjectUndo(go, "Create " + go.name);
         Selection.activeObject = go;
      }

      [MenuItem("SimplePlanes/Game Objects/Map Objects/Ships/Destroyer", false, 1099)]
      public static void CreateMapObjectDestroyer(MenuCommand menuCommand)
      {
         GameObject go = new GameObject("Destroyer");
         go.AddComponent<DestroyerProxy>();
         GameObjectUtility.SetParentAndAlign(go, Selection.activeGameObject);
         Undo.RegisterCreatedObjectUndo(go, "Create " + go.name);
         Selection.activeObject = go;
      }

      [MenuItem("SimplePlanes/Game Objects/Map Objects/Ships/USS Beast", false, 1099)]
      public static void CreateMapObjectUssBeast(MenuCommand menuCommand)
      {
         GameObject go = new GameObject("USS Beast");
         go.AddComponent<UssBeastProxy>();
         GameObjectUtility.SetParentAndAlign(go, Selection.activeGameObject);
         Undo.RegisterCreatedObjectUndo(go, "Create " + go.name);
         Selection.activeObject = go;
      }

      [MenuItem("SimplePlanes/Game Objects/Map Objects/Ships/USS Tiny", false, 1099)]
      public static void CreateMapObjectUssTiny(MenuCommand menuCommand)
      {
         GameObject go = new GameObject("USS Tiny");
         go.AddComponent<UssTinyProxy>();
         GameObjectUtility.SetParentAndAlign(go, Selection.activeGameObject);
         Undo.RegisterCreatedObjectUndo(go, "Create " + go.name);
         Selection.activeObject = go;
      }

      [MenuItem("SimplePlanes/Game Objects/Map Objects/Misc/Bridge", false, 1099)]
      public static void CreateMapObjectBridge(MenuCommand menuCommand)
      {
         GameObject go = new GameObject("Bridge");
         go.AddComponent<BridgeProxy>();
         GameObjectUtility.SetParentAndAlign(go, Selection.activeGameObject);
         Undo.RegisterCreatedObjectUndo(go, "Create " + go.name);
         Selection.activeObject = go;
      }

      [MenuItem("SimplePlanes/Game Objects/Map", false, 1099)]
      public static void CreateMapObject(MenuCommand menuCommand)
      {
         GameObject go = new GameObject("Simple Planes Map");
         go.AddComponent<Map>();
         GameObjectUtility.SetParentAndAlign(go, menuCommand.context as GameObject);
         Undo.RegisterCreatedObjectUndo(go, "Create " + go.name);
         Selection.activeObject = go;
      }

      [MenuItem("SimplePlanes/Game Objects/Part", false, 1099)]
      public static void CreatePartObject(MenuCommand menuCommand)
      {
         GameObject go = new GameObject("Part");
         go.AddComponent<Part>();
         GameObjectUtility.SetParentAndAlign(go, menuCommand.context as GameObject);
         Undo.RegisterCreatedObjectUndo(go, "Create " + go.name);
         Selection.activeObject = go;
      }

      [MenuItem("SimplePlanes/Game Objects/Map Start Location", false, 1099)]
      public static void CreateMapStartLocationObject(MenuCommand menuCommand)
      {
         GameObject go = new GameObject("MapStartLocation");
         go.AddComponent<MapStartLocation>();
         GameObjectUtility.SetParentAndAlign(go, Selection.activeGameObject);
         Undo.RegisterCreatedObjectUndo(go, "Create " + go.name);
         Selection.activeObject = go;
      }

      [MenuItem("SimplePlanes/Components/Map Start Location", true)]
      public static bool CreateMapStartLocationComponentValidation(MenuCommand menuCommand)
      {
         if (Selection.activeGameObject == null)
         {
            return false;
         }

         return true;
      }

      [MenuItem("SimplePlanes/Components/Map Start Location", false, 1099)]
      public static void CreateMapStartLocationComponent(MenuCommand menuCommand)
      {
         var objectToRegister = Selection.activeGameObject;
         if (objectToRegister != null)
         {
            if (objectToRegister.GetComponent<MapStartLocation>() == null)
            {
               Undo.AddComponent<MapStartLocation>(objectToRegister);
            }
         }
      }

      [MenuItem("SimplePlanes/Game Objects/Designer Plugin", false, 1099)]
      public static void CreateDesignerPlugin(MenuCommand menuCommand)
      {
         GameObject go = new GameObject("Designer Plugin");
         go.AddComponent<DesignerPlugin>();
         GameObjectUtility.SetParentAndAlign(go, menuCommand.context as GameObject);
         Undo.RegisterCreatedObjectUndo(go, "Create " + go.name);
         Selection.activeObject = go;
      }

      [MenuItem("SimplePlanes/Components/Designer Plugin", true)]
      public static bool CreateDesignerPluginComponentValidation(MenuCommand menuCommand)
      {
         if (Selection.activeGameObject == null)
         {
            return false;
         }

         return true;
      }

      [MenuItem("SimplePlanes/Components/Designer Plugin", false, 1099)]
      public static void CreateDesignerPluginComponent(MenuCommand menuCommand)
      {
         var objectToRegister = Selection.activeGameObject;
         if (objectToRegister != null)
         {
            if (objectToRegister.GetComponent<DesignerPlugin>() == null)
            {
               Undo.AddComponent<DesignerPlugin>(objectToRegister);
            }
         }
      }

      [MenuItem("SimplePlanes/Game Objects/Map Plugin", false, 1099)]
      public static void CreateMapPlugin(MenuCommand menuCommand)
      {
         GameObject go = new GameObject("Map Plugin");
         go.AddComponent<MapPlugin>();
         GameObjectUtility.SetParentAndAlign(go, menuCommand.context as GameObject);
         Undo.RegisterCreatedObjectUndo(go, "Create " + go.name);
         Selection.activeObject = go;
      }

      [MenuItem("SimplePlanes/Components/Map Plugin", true)]
      public static bool CreateMapPluginComponentValidation(MenuCommand menuCommand)
      {
         if (Selection.activeGameObject == null)
         {
            return false;
         }

         return true;
      }

      [MenuItem("SimplePlanes/Components/Map Plugin", false, 1099)]
      public static void CreateMapPluginComponent(MenuCommand menuCommand)
      {
         var objectToRegister = Selection.activeGameObject;
         if (objectToRegister != null)
         {
            if (objectToRegister.GetComponent<MapPlugin>() == null)
            {
               Undo.AddComponent<MapPlugin>(objectToRegister);
            }
         }
      }

      [MenuItem("SimplePlanes/Game Objects/Persistent Object", false, 1099)]
      public static void CreatePersistentObject(MenuCommand menuCommand)
      {
         GameObject go = new GameObject("Persistent Object");
         go.AddComponent<PersistentObject>();
         GameObjectUtility.SetParentAndAlign(go, menuCommand.context as GameObject);
         Undo.RegisterCreatedObjectUndo(go, "Create " + go.name);
         Selection.activeObject = go;
      }

      [MenuItem("SimplePlanes/Components/Persistent Object", true)]
      public static bool CreatePersistentObjectComponentValidation(MenuCommand menuCommand)
      {
         if (Selection.activeGameObject == null)
         {
            return false;
         }

         return true;
      }

      [MenuItem("SimplePlanes/Components/Persistent Object", false, 1099)]
      public static void CreatePersistentObjectComponent(MenuCommand menuCommand)
      {
         var objectToRegister = Selection.activeGameObject;
         if (objectToRegister != null)
         {
            if (objectToRegister.GetComponent<PersistentObject>() == null)
            {
               Undo.AddComponent<PersistentObject>(objectToRegister);
            }
         }
      }

      [MenuItem("SimplePlanes/Assets/Service Provider Script", false, 1099)]
      public static void CreateServiceProviderScript(MenuCommand menuCommand)
      {
         var directory = Selection.assetGUIDs.Length == 1 ? AssetDatabase.GUIDToAssetPath(Selection.assetGUIDs[0]) : null;
         if (string.IsNullOrEmpty(directory) || !AssetDatabase.IsValidFolder(directory))
         {
            directory = "Assets/Scripts";
         }

         directory = Path.Combine(directory, "ServiceProvider.cs");

         var fileInfo = new FileInfo(Path.Combine(_projectDirectory, directory));
         if (!fileInfo.Directory.Exists)
         {
            fileInfo.Directory.Create();
         }

         if (fileInfo.Exists)
         {
            EditorUtility.DisplayDialog("ServiceProvider.cs Already Exists", "A 'ServiceProvider.cs' script already exists at path: " + fileInfo.FullName, "Ok");
            return;
         }

         var servicesContent =
@"/// <summary>
/// The service provider through which to interact with SimplePlanes
/// </summary>
public class ServiceProvider : Dorteria.SimplePlanes.ModTools.SimplePlanesModServiceProvider
{
   /// <summary>
   /// The singleton instance.
   /// </summary>
   private static readonly ServiceProvider _instance = new ServiceProvider();

   /// <summary>
   /// Prevents a default instance of the <see cref=""ServiceProvider""/> class from being created.
   /// </summary>
   private ServiceProvider()
   {
#if UNITY_EDITOR
      if (UnityEngine.Application.isPlaying)
      {
         this.RegisterMockServices();
      }
#endif
   }

   /// <summary>
   /// Gets the singleton instance of the service provider.
   /// </summary>
   /// <value>The singleton instance of the service provider.</value>
   public static ServiceProvider Instance
   {
      get
      {
         return _instance;
      }
   }
}";

         File.WriteAllText(fileInfo.FullName, servicesContent);

         AssetDatabase.ImportAsset(directory, ImportAssetOptions.ForceUpdate);
      }

      [MenuItem("SimplePlanes/Mod Builder Window", false, 1000)]
      public static void ShowModBuilderWindow()
      {
         ModBuilderWindow.ShowWindow();
      }
   }
}

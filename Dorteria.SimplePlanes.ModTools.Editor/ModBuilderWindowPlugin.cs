/*
 * Tracks which maps, levels, parts, plugins and persistent objects belong to a mod, writes them
 * into the mod manifest, and packages the built bundle into a compressed mod file. Saved prefabs
 * reach the per-kind lists through the save callbacks. Levels reach their list only through
 * reflection over the mod's assemblies, and the user can remove other entries with the window's X
 * buttons. Every change to a list calls UpdateManifest, and SaveManifestData turns the lists into
 * XML elements that LoadManifestData reads back. Parts also get an XML definition file next to
 * their prefab, and starting a mod rewrites the project's layers and tags.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Dorteria.ModTools.Core;
using Dorteria.ModTools.Editor;
using Dorteria.SimplePlanes.ModTools.Core;
using Dorteria.SimplePlanes.ModTools.Parts;
using UnityEditor;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Dorteria.SimplePlanes.ModTools.Editor
{
    /// <summary>
    /// The Simple Planes mod framework plugin for use in the Mod Builder window.
    /// </summary>
    public class ModBuilderWindowPlugin : Dorteria.ModTools.Editor.ModBuilderWindowPlugin
    {
        #region Private Members

        /// <summary>
        /// Each manifest section here has three fields: the entry list, the scroll position of its
        /// list in the window, and whether its foldout is open. Initialize resets all three for
        /// every section.
        /// </summary>
        private List<DesignerPluginInfo> _designerPlugins;
        private Vector2 _designerPluginsScrollPosition;
        private bool _designerPluginsVisible;
        /// <summary>
        /// Levels are filled only by ScanAssemblyForLevels. LoadManifestData never reads them and
        /// the window offers no delete button for them, so they leave this list only when
        /// Initialize clears it.
        /// </summary>
        private List<ModLevelInfo> _levels;
        private Vector2 _levelsScrollPosition;
        private bool _levelsVisible;
        private List<MapPluginInfo> _mapPlugins;
        private Vector2 _mapPluginsScrollPosition;
        private bool _mapPluginsVisible;
        private List<MapInfo> _maps;
        private Vector2 _mapsScrollPosition;
        private bool _mapsVisible;
        /// <summary>
        /// Parts are keyed by part name in SavePart. Their XML paths also feed AdditionalAssets.
        /// </summary>
        private List<ModPartInfo> _parts;
        private Vector2 _partsScrollPosition;
        private bool _partsVisible;
        private List<PersistentObjectInfo> _persistentObjects;
        private Vector2 _persistentObjectsScrollPosition;
        private bool _persistentObjectsVisible;

        #endregion

        #region Constructor

        /// <summary>
        /// Creates a new instance of the Simple Planes Mod Framework plugin for the Mod Builder.
        /// </summary>
        public ModBuilderWindowPlugin()
        {
            // The lists are created here so that the getters and callbacks can use them even
            // before Initialize runs.
            _maps = new List<MapInfo>();
            _levels = new List<ModLevelInfo>();
            _parts = new List<ModPartInfo>();
            _designerPlugins = new List<DesignerPluginInfo>();
            _mapPlugins = new List<MapPluginInfo>();
            _persistentObjects = new List<PersistentObjectInfo>();
        }

        #endregion

        #region Public Properties

        /// <inheritdoc />
        public override List<string> AdditionalAssets
        {
            // Reports the XML definition path of each recorded part, for example
            // "Assets/_ModAssets_/Parts/Wing.xml" for a part named Wing.
            get { return _parts.Select(x => x.XmlPath).ToList(); }
        }

        /// <inheritdoc />
        public override IEnumerable<Assembly> AssembliesToIgnore
        {
            get
            {
                var list = new List<Assembly>();
                // The Simple Planes ModTools API assembly is required for all mods and should not be included.
                list.Add(typeof(ISimplePlanesModServiceProvider).Assembly);
                return list;
            }
        }

        /// <inheritdoc />
        public override string ManifestSectionName
        {
            get { return "SimplePlanesMod"; }
        }

        /// <inheritdoc />
        public override string ModFileExtensionAndroid
        {
            // An Android extension is reported, but SaveMod returns false for Android without
            // writing a file.
            get { return "spmod-android"; }
        }

        /// <inheritdoc />
        public override string ModFileExtensionStandalone
        {
            get { return "spmod"; }
        }

        /// <inheritdoc />
        public override string WindowTitle
        {
            get { return "SP Mod Builder"; }
        }

        #endregion

        #region Public Methods

        /// <inheritdoc />
        public override GameObjectSaveOptions GetSaveOptions(GameObject gameObject)
        {
            // If this is a part, save it to the _ModAssets_/Parts folder, using the part name for the game object.
            var part = gameObject.GetComponent<Part>();
            // Only objects carrying a Part component take this branch. A part named "Wing" is
            // saved as Assets/_ModAssets_/Parts/Wing.prefab, and its game object is renamed to
            // "Wing".
            if (part != null)
            {
                // Ensure the part name does not contain invalid characters.
                if (string.IsNullOrEmpty(part.Name))
                {
                    // The message shows the game object's name (part.name) because the Part's own
                    // Name property is empty here.
                    EditorUtility.DisplayDialog("Unable to Save Part", string.Format(
                        "The part associated with game object '{0}' can not be saved because the part 'Name' has not been set",
                        part.name), "Ok");

                    // DoNotSave stops the prefab from being written. The caller is told nothing
                    // beyond this returned option.
                    return new GameObjectSaveOptions() { DoNotSave = true };
                }

                // The part name becomes a file name for both the prefab and the XML, so a name
                // such as "Wing/Left" is rejected here.
                var invalidCharacters = Path.GetInvalidFileNameChars();

                if (part.Name.Any(x => invalidCharacters.Contains(x)))
                {
                    EditorUtility.DisplayDialog("Unable to Save Part", string.Format(
                        "The part associated with game object '{0}' can not be saved because the part 'Name' contains invalid file path characters", 
                        part.name), "Ok");

                    return new GameObjectSaveOptions() { DoNotSave = true };
                }

                // There is no need to save separate prefabs because the part name will be used instead.
                return new GameObjectSaveOptions()
                {
                    AllowLinkedPrefabs = false,
                    GameObjectName = part.Name,
                    SavePath = Path.Combine("Assets/_ModAssets_/", string.Format("Parts/{0}.prefab", part.Name))
                };
            }

            // Objects without a Part use the base class's default options.
            return base.GetSaveOptions(gameObject);
        }

        /// <inheritdoc />
        public override void Initialize()
        {
            // Initialize the properties used to track warnings.
            _maps.Clear();
            // A true visibility flag means the foldout is drawn expanded. A zero scroll position
            // starts the list at its top.
            _mapsScrollPosition = Vector2.zero;
            _mapsVisible = true;

            _levels.Clear();
            _levelsScrollPosition = Vector2.zero;
            _levelsVisible = true;

            _parts.Clear();
            _partsScrollPosition = Vector2.zero;
            _partsVisible = true;

            _designerPlugins.Clear();
            _designerPluginsScrollPosition = Vector2.zero;
            _designerPluginsVisible = true;

            _mapPlugins.Clear();
            _mapPluginsScrollPosition = Vector2.zero;
            _mapPluginsVisible = true;

            _persistentObjects.Clear();
            _persistentObjectsScrollPosition = Vector2.zero;
            _persistentObjectsVisible = true;
        }

        /// <inheritdoc />
        public override void LoadManifestData(XElement manifestSection)
        {
            // Read the simple planes mod manifest data.
            foreach (var map in manifestSection.Elements("Maps").Elements("Map"))
            {
                // A cast from XAttribute to string gives null when the attribute is missing. The
                // cast to bool throws when allowSandbox is missing, so each Map element needs that
                // attribute. These loops append to the lists, so they end up holding only manifest
                // entries only if Initialize cleared them first.
                _maps.Add(new MapInfo(
                    (string)map.Attribute("name"),
                    (string)map.Attribute("description"),
                    (string)map.Attribute("path"),
                    (bool)map.Attribute("allowSandbox")));
            }

            foreach (var part in manifestSection.Elements("Parts").Elements("Part"))
            {
                // prefabPath is absent for parts saved without a prefab (see SaveManifestData), so
                // it loads as null.
                _parts.Add(new ModPartInfo(
                    (string)part.Attribute("name"),
                    (string)part.Attribute("prefabPath"),
                    (string)part.Attribute("xmlPath")));
            }

            foreach (var designerPlugin in manifestSection.Elements("DesignerPlugins").Elements("DesignerPlugin"))
            {
                _designerPlugins.Add(new DesignerPluginInfo(
                    (string)designerPlugin.Attribute("objectName")));
            }

            foreach (var mapPlugin in manifestSection.Elements("MapPlugins").Elements("MapPlugin"))
            {
                // When SupportedMapNames is missing, the nested Elements calls produce an empty
                // sequence, so the plugin gets an empty list rather than null.
                _mapPlugins.Add(new MapPluginInfo(
                    (string)mapPlugin.Attribute("objectName"),
                    mapPlugin.Elements("SupportedMapNames").Elements("SupportedMapName").Select(x => (string)x).ToList()));
            }

            foreach (var persistentObject in manifestSection.Elements("PersistentObjects").Elements("PersistentObject"))
            {
                _persistentObjects.Add(new PersistentObjectInfo(
                    (string)persistentObject.Attribute("objectName")));
            }
        }

        /// <inheritdoc />
        public override void OnBeforeGameObjectSaved(GameObject prefabToSave)
        {
            // Parts are handed to SavePart together with the prefab about to be saved. SavePart
            // writes the XML and strips the designer-only components before the prefab is written.
            var part = prefabToSave.GetComponent<Part>();
            if (part != null)
            {
                SavePart(prefabToSave, part);
            }
        }

        /// <inheritdoc />
        public override void OnCompleteAndSaveStarted()
        {
            ScanModAssemblies();
        }

        /// <inheritdoc />
        public override void OnGameObjectRemoved(ModGameObject gameObject)
        {
            // Maps and parts are matched by prefab path, while plugins and persistent objects are
            // matched by object name. Levels are left untouched.
            _maps.RemoveAll(x => x.PrefabPath == gameObject.Path);

            _parts.RemoveAll(x => x.PrefabPath == gameObject.Path);

            _designerPlugins.RemoveAll(x => x.Name == gameObject.Name);

            _mapPlugins.RemoveAll(x => x.Name == gameObject.Name);

            _persistentObjects.RemoveAll(x => x.Name == gameObject.Name);
        }

        /// <inheritdoc />
        public override void OnGameObjectSaved(GameObject savedPrefab)
        {
            // Add maps.
            var map = savedPrefab.GetComponent<Map>();
            if (map != null)
            {
                // Removing by name before adding keeps one entry per map name. If "Desert" is
                // saved again from a new path, the old entry is replaced.
                _maps.RemoveAll(x => x.Name == map.MapName);
                _maps.Add(new MapInfo(map.MapName, map.Description,
                    AssetDatabase.GetAssetPath(map.gameObject), map.AllowSandbox));
                // The list is re-sorted by name so the window and the manifest stay alphabetical.
                _maps = _maps.OrderBy(x => x.Name).ToList();
                // UpdateManifest runs once per matching component kind. A prefab carrying both a
                // Map and a MapPlugin updates the manifest twice.
                UpdateManifest();
            }

            // Add designer plugins.
            var designerPlugin = savedPrefab.GetComponent<DesignerPlugin>();
            if (designerPlugin != null)
            {
                // Plugins and persistent objects are keyed by the game object's name, not by any
                // property of the component.
                _designerPlugins.RemoveAll(x => x.Name == designerPlugin.name);
                _designerPlugins.Add(new DesignerPluginInfo(designerPlugin.name));
                _designerPlugins = _designerPlugins.OrderBy(x => x.Name).ToList();
                UpdateManifest();
            }

            // Add map plugins.
            var mapPlugin = savedPrefab.GetComponent<MapPlugin>();
            if (mapPlugin != null)
            {
                _mapPlugins.RemoveAll(x => x.Name == mapPlugin.name);
                _mapPlugins.Add(new MapPluginInfo(mapPlugin.name, mapPlugin.SupportedMapNames));
                _mapPlugins = _mapPlugins.OrderBy(x => x.Name).ToList();
                UpdateManifest();
            }

            // Add persistent objects.
            var persistentObject = savedPrefab.GetComponent<PersistentObject>();
            if (persistentObject != null)
            {
                _persistentObjects.RemoveAll(x => x.Name == persistentObject.name);
                _persistentObjects.Add(new PersistentObjectInfo(persistentObject.name));
                _persistentObjects = _persistentObjects.OrderBy(x => x.Name).ToList();
                UpdateManifest();
            }

            // Strip out event systems from the prefab, as there should traditionally only be one event system scene object at a time.
            var eventSystems = savedPrefab.GetComponentsInChildren<EventSystem>(true);
            // The prefab asset cannot be edited directly here, so a scene instance is edited and
            // written back over the asset.
            if (eventSystems.Length > 0)
            {
                // Create an instance of the prefab in the scene and destroy the existing event systems.
                var tempInstance =
                    (GameObject) PrefabUtility.InstantiatePrefab(savedPrefab);

                try
                {
                    // The components are looked up again on the instance, because the array found
                    // earlier belongs to the prefab asset.
                    eventSystems = tempInstance.GetComponentsInChildren<EventSystem>(true);
                    // Each object holding an EventSystem is destroyed together with its children,
                    // not just the component. ToList takes a copy so the loop does not depend on
                    // the array while objects are destroyed.
                    eventSystems.ToList().ForEach(x => UnityEngine.Object.DestroyImmediate(x.gameObject, true));

                    // Add back in a single new event system that is disabled.
                    var newEventSystem = tempInstance.AddComponent<EventSystem>();
                    // The prefab ends up holding exactly one EventSystem, on its root, and that
                    // EventSystem is disabled.
                    newEventSystem.enabled = false;

                    // Save the prefab again, destroying the instance.
                    savedPrefab = PrefabUtility.CreatePrefab(AssetDatabase.GetAssetPath(savedPrefab), tempInstance);
                }
                finally
                {
                    // Destroy the instance in the scene if it was not destroyed by the create prefab method.
                    if (tempInstance != null)
                    {
                        // The finally block removes the instance from the scene even when the
                        // edits throw.
                        UnityEngine.Object.DestroyImmediate(tempInstance);
                    }
                }

                // Flushes the rewritten prefab to disk.
                AssetDatabase.SaveAssets();
            }
        }

        /// <inheritdoc />
        public override void OnGUI_BeforeGameObjectList()
        {
            // Each list is given a maximum height of min(200, count × lineHeight). With
            // singleLineHeight 16 and spacing 2, a row is 20, so 3 maps take 60 and 15 maps are
            // capped at 200 and scroll.
            var lineHeight = EditorGUIUtility.singleLineHeight + EditorGUIUtility.standardVerticalSpacing * 2;

            // A clicked X only records its entry here. Removal happens after the loop, because
            // removing from a list while a foreach runs over it throws InvalidOperationException.
            MapInfo? mapToDelete = null;
            ModPartInfo? partToDelete = null;
            MapPluginInfo? mapPluginToDelete = null;
            DesignerPluginInfo? designerPluginToDelete = null;
            PersistentObjectInfo? persistentObjectToDelete = null;

            // Allow the user to delete maps.
            if (_mapsVisible = EditorGUILayout.Foldout(_mapsVisible,
                new GUIContent("Simple Planes Maps", "The list of maps included in the mod.")))
            {
                var heightOption = GUILayout.MaxHeight(Math.Min(200, _maps.Count*lineHeight));
                _mapsScrollPosition = EditorGUILayout.BeginScrollView(_mapsScrollPosition, heightOption);
                foreach (var mapInfo in _maps)
                {
                    EditorGUILayout.BeginHorizontal();
                    if (GUILayout.Button("X", EditorStyles.miniButton, GUILayout.Width(25)))
                    {
                        mapToDelete = mapInfo;
                    }

                    EditorGUILayout.LabelField(mapInfo.Name);

                    EditorGUILayout.EndHorizontal();
                }

                EditorGUILayout.EndScrollView();
            }

            // Handle map deletions.
            if (mapToDelete.HasValue)
            {
                // Remove matches the recorded value with Equals and deletes the first equal entry.
                _maps.Remove(mapToDelete.Value);
                UpdateManifest();
            }

            EditorGUILayout.Separator();

            // Allow the user to view levels.
            if (_levelsVisible = EditorGUILayout.Foldout(_levelsVisible,
                new GUIContent("Simple Planes Levels", "The list of levels included in the mod.")))
            {
                var heightOption = GUILayout.MaxHeight(Math.Min(200, _levels.Count*lineHeight));
                _levelsScrollPosition = EditorGUILayout.BeginScrollView(_levelsScrollPosition, heightOption);
                foreach (var levelInfo in _levels)
                {
                    EditorGUILayout.BeginHorizontal();

                    // An empty label the width of the X button keeps level names aligned with the
                    // other lists, which have a delete button in that column.
                    EditorGUILayout.LabelField(string.Empty, GUILayout.Width(25));
                    EditorGUILayout.LabelField(levelInfo.Name);

                    EditorGUILayout.EndHorizontal();
                }

                EditorGUILayout.EndScrollView();
            }

            EditorGUILayout.Separator();

            // Allow the user to delete parts.
            if (_partsVisible = EditorGUILayout.Foldout(_partsVisible,
                new GUIContent("Parts", "The list of parts included in the mod.")))
            {
                var heightOption = GUILayout.MaxHeight(Math.Min(200, _parts.Count*lineHeight));
                _partsScrollPosition = EditorGUILayout.BeginScrollView(_partsScrollPosition, heightOption);
                foreach (var partInfo in _parts)
                {
                    EditorGUILayout.BeginHorizontal();
                    if (GUILayout.Button("X", EditorStyles.miniButton, GUILayout.Width(25)))
                    {
                        partToDelete = partInfo;
                    }

                    EditorGUILayout.LabelField(partInfo.Name);

                    EditorGUILayout.EndHorizontal();
                }

                EditorGUILayout.EndScrollView();
            }

            // Handle parts deletions.
            if (partToDelete.HasValue)
            {
                _parts.Remove(partToDelete.Value);
                UpdateManifest();
            }

            EditorGUILayout.Separator();

            // Allow the user to delete map plugins.
            if (_mapPluginsVisible = EditorGUILayout.Foldout(_mapPluginsVisible,
                new GUIContent("Map Plugins", "The list of map plugins included in the mod.")))
            {
                var heightOption = GUILayout.MaxHeight(Math.Min(200, _mapPlugins.Count*lineHeight));
                _mapPluginsScrollPosition = EditorGUILayout.BeginScrollView(_mapPluginsScrollPosition, heightOption);
                foreach (var mapPluginInfo in _mapPlugins)
                {
                    EditorGUILayout.BeginHorizontal();
                    if (GUILayout.Button("X", EditorStyles.miniButton, GUILayout.Width(25)))
                    {
                        mapPluginToDelete = mapPluginInfo;
                    }

                    EditorGUILayout.LabelField(mapPluginInfo.Name);

                    EditorGUILayout.EndHorizontal();
                }

                EditorGUILayout.EndScrollView();
            }

            // Handle map plugins deletions.
            if (mapPluginToDelete.HasValue)
            {
                _mapPlugins.Remove(mapPluginToDelete.Value);
                UpdateManifest();
            }

            EditorGUILayout.Separator();

            // Allow the user to delete designer plugins.
            if (_designerPluginsVisible = EditorGUILayout.Foldout(_designerPluginsVisible,
                new GUIContent("Designer Plugins", "The list of designer plugins included in the mod.")))
            {
                var heightOption = GUILayout.MaxHeight(Math.Min(200, _designerPlugins.Count * lineHeight));
                _designerPluginsScrollPosition =
                    EditorGUILayout.BeginScrollView(_designerPluginsScrollPosition, heightOption);
                foreach (var designerPluginInfo in _designerPlugins)
                {
                    EditorGUILayout.BeginHorizontal();
                    if (GUILayout.Button("X", EditorStyles.miniButton, GUILayout.Width(25)))
                    {
                        designerPluginToDelete = designerPluginInfo;
                    }

                    EditorGUILayout.LabelField(designerPluginInfo.Name);

                    EditorGUILayout.EndHorizontal();
                }

                EditorGUILayout.EndScrollView();
            }

            // Handle designer plugins deletions.
            if (designerPluginToDelete.HasValue)
            {
                _designerPlugins.Remove(designerPluginToDelete.Value);
                UpdateManifest();
            }

            EditorGUILayout.Separator();

            // Allow the user to delete persistent objects.
            if (_persistentObjectsVisible = EditorGUILayout.Foldout(_persistentObjectsVisible,
                new GUIContent("Persistent Objects", "The list of persistent objects included in the mod.")))
            {
                var heightOption = GUILayout.MaxHeight(Math.Min(200, _persistentObjects.Count * lineHeight));
                _persistentObjectsScrollPosition =
                    EditorGUILayout.BeginScrollView(_persistentObjectsScrollPosition, heightOption);
                foreach (var persistentObjectInfo in _persistentObjects)
                {
                    EditorGUILayout.BeginHorizontal();
                    if (GUILayout.Button("X", EditorStyles.miniButton, GUILayout.Width(25)))
                    {
                        persistentObjectToDelete = persistentObjectInfo;
                    }

                    EditorGUILayout.LabelField(persistentObjectInfo.Name);

                    EditorGUILayout.EndHorizontal();
                }

                EditorGUILayout.EndScrollView();
            }

            // Handle persistent object deletions.
            if (persistentObjectToDelete.HasValue)
            {
                _persistentObjects.Remove(persistentObjectToDelete.Value);
                UpdateManifest();
            }

            EditorGUILayout.Separator();
        }

        /// <inheritdoc />
        public override void OnInitializeComplete()
        {
            // Levels are rescanned once initialization finishes. Duplicate level types are
            // skipped, so a repeated scan adds nothing already listed.
            ScanModAssemblies();
        }

        /// <inheritdoc />
        public override void OnModStarted(string modName, string modAuthor, int modVersionMajor, int modVersionMinor)
        {
            // Ensure that the game has the expected layers and tags enabled. Unity doesn't allow modification of layers and
            // tags via code in builds, so the configuration as at least copied in the mod.
            UpdateLayers();
            // Layers and tags are written into the project's TagManager before the assemblies are
            // scanned.
            UpdateTags();
            ScanModAssemblies();
        }

        /// <inheritdoc />
        public override void SaveManifestData(XElement manifestSection)
        {
            // A null map description is written as an empty string. The other values are written
            // as they are.
            manifestSection.Add(new XElement("Maps",
                _maps.Select(x => new XElement("Map",
                    new XAttribute("name", x.Name),
                    new XAttribute("description", x.Description ?? string.Empty),
                    new XAttribute("path", x.PrefabPath),
                    new XAttribute("allowSandbox", x.AllowSandbox)))));

            // Levels are written, but LoadManifestData never reads them back; they are rebuilt by
            // scanning assemblies. The platform is stored as its integer enum value.
            manifestSection.Add(new XElement("Levels",
                _levels.Select(x => new XElement("Level",
                    new XAttribute("name", x.Name),
                    new XAttribute("description", x.Description),
                    new XAttribute("mapName", x.MapName),
                    new XAttribute("levelTypeName", x.LevelTypeName),
                    new XAttribute("supportedPlatform", (int)x.SupportedPlatform)))));

            manifestSection.Add(new XElement("Parts",
                _parts.Select(x => new XElement("Part",
                    new XAttribute("name", x.Name),
                    string.IsNullOrEmpty(x.PrefabPath) ? null : new XAttribute("prefabPath", x.PrefabPath),
                    new XAttribute("xmlPath", x.XmlPath)))));

            manifestSection.Add(new XElement("DesignerPlugins",
                _designerPlugins.Select(x => new XElement("DesignerPlugin",
                    new XAttribute("objectName", x.Name)))));

            manifestSection.Add(new XElement("MapPlugins",
                _mapPlugins.Select(x =>
                {
                    var element = new XElement("MapPlugin", new XAttribute("objectName", x.Name));
                    // SupportedMapNames is written only when the list has entries. After a reload,
                    // a null or empty list comes back as an empty list.
                    if (x.SupportedMapNames != null && x.SupportedMapNames.Count > 0)
                    {
                        var supportedMapNames = new XElement("SupportedMapNames");
                        x.SupportedMapNames.ForEach(y => supportedMapNames.Add(new XElement("SupportedMapName", y)));
                        element.Add(supportedMapNames);
                    }
                    return element;
                })));

            manifestSection.Add(new XElement("PersistentObjects",
                _persistentObjects.Select(x => new XElement("PersistentObject",
                    new XAttribute("objectName", x.Name)))));
        }

        /// <inheritdoc />
        public override bool SaveMod(string assetBundlePath, string targetPath, ModTargetPlatform targetPlatform)
        {
            // Android targets are not packaged here: false is returned and nothing is written.
            if (targetPlatform == ModTargetPlatform.Android)
            {
                return false;
            }

            // Write the file to be a compressed mod with the mod tools binary appended to the front of the stream.
            using (var outFileStream = new FileStream(targetPath, FileMode.Create, FileAccess.Write))
            {
                // The header bytes are written uncompressed, ahead of the gzip data.
                var magicBinaryStart = ModManager.CompressedModByteHeader;
                outFileStream.Write(magicBinaryStart, 0, magicBinaryStart.Length);

                using (var zip =
                    new Unity.IO.Compression.GZipStream(outFileStream, Unity.IO.Compression.CompressionMode.Compress))
                using (var inFileStream = new FileStream(assetBundlePath, FileMode.Open, FileAccess.Read))
                {
                    // The bundle is copied in chunks. A 20000-byte bundle is written as 8096, 8096
                    // and 3808 bytes.
                    const int BUFFER_SIZE = 8096;
                    var data = new byte[BUFFER_SIZE];
                    int bytesRead;

                    while ((bytesRead = inFileStream.Read(data, 0, data.Length)) > 0)
                    {
                        zip.Write(data, 0, bytesRead);
                    }
                }
            }

            // True is returned once the streams are disposed, which flushes the compressed data to
            // the target file.
            return true;
        }

        /// <inheritdoc />
        public override bool ShouldSaveGameObject(GameObject gameObject)
        {
            // A Part that also has a PartPrefabLink is not saved as a prefab. Only its XML
            // definition is written, through SavePart with no prefab.
            var part = gameObject.GetComponent<Part>();
            if (part != null && part.GetComponent<PartPrefabLink>())
            {
                // This part should be packaged up as is and will be loaded by the game.
                if (_parts.Any(x => x.Name == part.Name) && !EditorUtility.DisplayDialog("Overwrite Existing Part?",
                        "A part with the same name has already been saved. If you continue, the existing part will be overwritten.",
                        "Overwrite and Continue", "Cancel"))
                {
                    return false;
                }

                Debug.LogFormat("Saving Part: {0}", part.Name);
                // With a null prefab, SavePart skips collider checks and component stripping, and
                // the manifest entry gets no prefab path.
                SavePart(null, part);
                Debug.LogFormat("Part Saved: {0}", part.Name);

                // False is returned so the object itself is never saved as a prefab.
                return false;
            }

            return true;
        }

        #endregion

        #region Private Methods

        private static void ValidatePartColliders(Part part, GameObject prefab)
        {
            // Counts only primary-flagged configurations that have a Collider on the same game
            // object.
            var numberOfPrimaryColliders =
                prefab.GetComponentsInChildren<PartColliderConfiguration>(true)
                    .Where(x => x.IsPrimaryCollider && x.GetComponent<Collider>() != null).Count();

            // Exactly one primary collider, or no primary collider and exactly one collider,
            // produces no warning. Every case only logs a warning and saving continues.
            if (numberOfPrimaryColliders > 1)
            {
                Debug.LogWarningFormat(
                    "Part '{0}' has more than one collider specified as primary. Check its associated 'PartColliderConfiguration' scripts to ensure only one collider is marked as primary.",
                    part.Name);
            }
            else if (numberOfPrimaryColliders == 0)
            {
                var numberOfColliders = prefab.GetComponentsInChildren<Collider>(true).Length;
                if (numberOfColliders > 1)
                {
                    Debug.LogWarningFormat(
                        "Part '{0}' has more than one collider without any collider specified as primary. Ensure that the object with the primary collider has a 'PartColliderConfiguration' component and that it specifies that the collider is the primary one for the part.",
                        part.Name);
                }
                else if (numberOfColliders == 0)
                {
                    Debug.LogWarningFormat("Part '{0}' has no colliders. ", part.Name);
                }
            }
        }

        /// <summary>
        /// Saves the specified part, optionally saving XML definitions for the part and its designer part.
        /// </summary>
        /// <param name="prefab">The part prefab, if any, being saved.</param>
        /// <param name="part">The part being saved.</param>
        private void SavePart(GameObject prefab, Part part)
        {
            // Verify the part has a single collider component marked as primary before saving.
            if (prefab != null)
            {
                ValidatePartColliders(part, prefab);
            }

            // Create the part XML definition.
            var partXmlPath = Path.Combine("Assets/_ModAssets_/", string.Format("Parts/{0}.xml", part.Name));
            // The prefab's asset path, or null when no prefab is given. It is passed to the
            // part-type XML and stored as the manifest's prefabPath.
            var prefabPath = prefab != null ? AssetDatabase.GetAssetPath(prefab) : null;
            var fileInfo = new FileInfo(partXmlPath);
            var directoryInfo = fileInfo.Directory;
            // Creates the Parts folder on first use so that Save does not fail.
            if (!directoryInfo.Exists)
            {
                directoryInfo.Create();
            }

            // The XML is built while the Part and its child components still exist, because the
            // Part component is destroyed at the end of this method. AssetDatabase.GetAssetPath is
            // passed as a delegate for the designer XML to resolve asset paths.
            var partXml = new XDocument(
                new XElement("Part",
                    new XAttribute("name", part.Name),
                    part.GeneratePartTypeXml(ModName, prefabPath),
                    part.GenerateDesignerPartXml(ModName, AssetDatabase.GetAssetPath)));

            partXml.Save(partXmlPath);

            // Update the manifest with the new part.
            _parts.RemoveAll(x => x.Name == part.Name);
            // The arguments are the name, then the prefab path (null without a prefab), then the
            // XML file path.
            _parts.Add(new ModPartInfo(part.Name, prefabPath, partXmlPath));
            _parts = _parts.OrderBy(x => x.Name).ToList();
            UpdateManifest();

            if(prefab != null)
            { 
                // Remove simple planes mod designer scripts from the part hierarchy.
                foreach (var attachPoint in part.GetComponentsInChildren<PartAttachPoint>(true))
                {
                    // Attach points lose their whole game object, children included. The modifier
                    // scripts below lose only the component. Destroying assets is allowed because
                    // the prefab is an asset.
                    UnityEngine.Object.DestroyImmediate(attachPoint.gameObject, true);
                }

                foreach (var modifierComponent in part.GetComponentsInChildren<PartModifierScript>(true))
                {
                    UnityEngine.Object.DestroyImmediate(modifierComponent, true);
                }

                foreach(var modifierReferenceComponent in part.GetComponentsInChildren<PartModifierReferenceScript>(true))
                {
                    UnityEngine.Object.DestroyImmediate(modifierReferenceComponent, true);
                }

                // Modifier behaviours are left in place and only trigger a warning.
                if(part.GetComponentsInChildren<PartModifierBehaviour>(true).Length > 0)
                {
                    Debug.LogWarning("Part modifier behaviors should not typically be added to an exported part. If possible, try adding part modifiers to the object, which in turn should add the behaviors to the part when the modifier is initialized.");
                }

                // The Part component itself is removed from the prefab, so the saved prefab keeps
                // only the remaining components.
                UnityEngine.Object.DestroyImmediate(part, true);
            }
        }

        /// <summary>
        /// Scans the specified assembly for levels.
        /// </summary>
        /// <param name="assembly">The assembly to scan for levels.</param>
        private void ScanAssemblyForLevels(Assembly assembly)
        {
            // Every non-abstract type assignable to Level is a candidate. If the assembly's types
            // cannot be loaded, the exception reaches the caller's catch.
            var types = assembly.GetTypes().Where(
                x => !x.IsAbstract && typeof (Level).IsAssignableFrom(x)).ToList();

            foreach (var type in types)
            {
                Level level = null;
                try
                {
                    // Types without a usable public parameterless constructor are logged and
                    // skipped, and the loop continues.
                    level = (Level) Activator.CreateInstance(type);
                }
                catch (Exception e)
                {
                    Debug.LogError(string.Format(
                        "Unable to create an instance of level '{0}'. Make sure the level has a public constructor with no parameters. Error: {1}", type.FullName, e));
                    continue;
                }

                // Check for duplicates.
                var levelInfo = new ModLevelInfo(level.LevelName, level.Description, level.MapName, type.AssemblyQualifiedName, level.SupportedPlatform);
                // Duplicates are detected by assembly-qualified type name. A rescan therefore
                // never adds a level twice, and a level whose name changed keeps its old entry.
                if (_levels.Any(x => x.LevelTypeName == levelInfo.LevelTypeName))
                {
                    continue;
                }

                _levels.Add(levelInfo);
                // The manifest update and window refresh happen once for each newly added level.
                UpdateManifest();
                SetWindowDirty();
            }
        }

        /// <summary>
        /// Scans the mod assemblies for objects in the mod and updates the mod manifest.
        /// </summary>
        private void ScanModAssemblies()
        {
            foreach (var assemblyInfo in GetModAssemblies())
            {
                Assembly assembly = null;

                // Load the assembly using a copy of the bytes in the assembly to avoid Unity locking the file.
                try
                {
                    // Read the assembly file bytes.
                    byte[] data = null;
                    // A file shorter than the skipped prefix gives a negative array length, and
                    // the catch below logs that failure.
                    using (var fileStream = new FileStream(assemblyInfo.Path, FileMode.Open, FileAccess.Read))
                    {
                        // Strip the first 132 bytes off. The Mod DLL creator app embeds a fixed starter at the start of the file which will cause the assembly load to fail.
                        data = new byte[fileStream.Length - 132];
                        fileStream.Seek(132, SeekOrigin.Begin);
                        fileStream.Read(data, 0, data.Length);
                    }

                    // Load the assembly from the data.
                    assembly = Assembly.Load(data);
                }
                catch (Exception e)
                {
                    Debug.LogError(string.Format("Unable to scan assembly '{0}' because it can not be loaded: {1}",
                        assemblyInfo.Name, e));
                    continue;
                }

                // Scanning has its own try, so an error in one assembly is logged and the loop
                // moves on to the next.
                try
                {
                    ScanAssemblyForLevels(assembly);
                }
                catch (Exception e)
                {
                    Debug.LogError(string.Format("An error occurred while trying to scan assembly '{0}': {1}",
                        assemblyInfo.Name, e));
                }
            }
        }

        /// <summary>
        /// Updates the layers configured in the Unity project to match those of the original game.
        /// </summary>
        private void UpdateLayers()
        {
            // The first object in the TagManager asset is wrapped so its layer and tag arrays can
            // be edited as serialized properties.
            var tagManager =
                new SerializedObject(
                    AssetDatabase.LoadAllAssetsAtPath("ProjectSettings/TagManager.asset")[0]);

            var layers = tagManager.FindProperty("layers");

            var layersModified = false;
            // Each LayerNames entry maps a layer slot index to its name. Only slots whose text
            // differs are changed and logged.
            foreach (var layer in Layers.LayerNames)
            {
                var layerSlot = layers.GetArrayElementAtIndex(layer.Key);

                if (layerSlot.stringValue != layer.Value)
                {
                    Debug.LogFormat("Updating Layer {0}: '{1}' -> '{2}'", layer.Key, layerSlot.stringValue, layer.Value);
                    layerSlot.stringValue = layer.Value;
                    layersModified = true;
                }
            }

            if (layersModified)
            {
                // Modified properties are applied only when something changed, leaving the asset
                // untouched otherwise.
                tagManager.ApplyModifiedProperties();
            }
        }

        private void UpdateTags()
        {
            var tagManager =
                new SerializedObject(
                    AssetDatabase.LoadAllAssetsAtPath("ProjectSettings/TagManager.asset")[0]);

            var tags = tagManager.FindProperty("tags");

            // The game's 4 tags are retained, and 20 extra slots are reserved for mod tags.
            var requiredTags = new Dictionary<int, string>()
            {
                {0, "dirt"},
                {1, "MainLights"},
                {2, "OrthoLights"},
                {3, "DynamicObject"},
                {4, "Mod Tag 1"},
                {5, "Mod Tag 2"},
                {6, "Mod Tag 3"},
                {7, "Mod Tag 4"},
                {8, "Mod Tag 5"},
                {9, "Mod Tag 6"},
                {10, "Mod Tag 7"},
                {11, "Mod Tag 8"},
                {12, "Mod Tag 9"},
                {13, "Mod Tag 10"},
                {14, "Mod Tag 11"},
                {15, "Mod Tag 12"},
                {16, "Mod Tag 13"},
                {17, "Mod Tag 14"},
                {18, "Mod Tag 15"},
                {19, "Mod Tag 16"},
                {20, "Mod Tag 17"},  
                {21, "Mod Tag 18"},
                {22, "Mod Tag 19"},
                {23, "Mod Tag 20"}
            };

            // The tag array is grown to 24 slots before indexing. A project with 5 tags gets 19
            // new elements appended at the end.
            while (tags.arraySize < requiredTags.Count)
            {
                tags.InsertArrayElementAtIndex(tags.arraySize);
            }

            var tagsModified = false;
            foreach (var tag in requiredTags)
            {
                var tagSlot = tags.GetArrayElementAtIndex(tag.Key);

                // Existing tags in slots 0 to 23 are overwritten when they differ. Slots beyond 23
                // are left as they are.
                if (tagSlot.stringValue != tag.Value)
                {
                    Debug.LogFormat("Updating Tag {0}: '{1}' -> '{2}'", tag.Key, tagSlot.stringValue, tag.Value);
                    tagSlot.stringValue = tag.Value;
                    tagsModified = true;
                }
            }

            if (tagsModified)
            {
                tagManager.ApplyModifiedProperties();
            }
        }

        #endregion
    }
}

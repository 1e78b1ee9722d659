/*
 * Collects the pieces of a mod in the Unity editor (scene objects saved as prefabs, referenced
 * assets and renamed copies of the project's compiled assemblies), keeps them in an XML manifest
 * inside the project, and packs them into a single asset bundle file for PC, Steam Workshop or
 * Android. The window state is rebuilt from that manifest in Initialize each time the window is
 * enabled. StartCreatingMod switches the window into its "in work" mode, the save buttons add
 * entries, and CompleteAndSaveMod builds a throwaway player to obtain freshly compiled assemblies
 * before bundling. Plugin objects found by reflection are called at almost every step and can add
 * manifest sections, save options, extra assets or take over writing the final file.
 */
using Dorteria.ModTools.Core;
using Dorteria.ModTools.Serialization;
using Mono.Cecil;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Unity.IO.Compression;
using UnityEditor;
using UnityEngine;

namespace Dorteria.ModTools.Editor
{
    /// <summary>
    /// Editor window that owns the mod's lists and manifest. The constructor must run GetPlugins
    /// before OnEnable, because Initialize and most other methods dereference the static plugin
    /// list without checking it for null.
    /// </summary>
    public class ModBuilderWindow : EditorWindow
    {
        /// <summary>
        /// Cecil resolver that can also find the UnityEngine assembly, which project assemblies
        /// reference, while they are read and rewritten in SaveProjectAssembly.
        /// </summary>
        private class CustomAssemblyResolver : DefaultAssemblyResolver
        {
            /// <summary>
            /// Reads the loaded UnityEngine assembly from disk by turning its CodeBase URI into a
            /// local file path, then registers it so later resolutions return this definition
            /// instead of searching directories.
            /// </summary>
            public CustomAssemblyResolver()
            {
                //Add any references to other directories where we have assemblies we may need to find
                AssemblyDefinition assembly = AssemblyDefinition.ReadAssembly(new Uri(typeof(UnityEngine.Vector3).Assembly.CodeBase).LocalPath);
                this.RegisterAssembly(assembly);
            }
        }

        /// <summary>
        /// Relative folder name used both as the BuildAssetBundles output directory and, combined
        /// with the project directory, as the place the built bundle file is read back from.
        /// </summary>
        public const string AssetBundlesDirectory = "ModAssetBundles";

        /// <summary>
        /// Height of one list row including spacing above and below; for example a 16-unit line
        /// with 2-unit spacing gives 20. It sizes the description text areas and the scroll views.
        /// </summary>
        static float _labelHeightWithSpacing = EditorGUIUtility.singleLineHeight + EditorGUIUtility.standardVerticalSpacing * 2;
        /// <summary>
        /// Shared by every window instance and filled once by GetPlugins; the order of this list
        /// decides which plugin wins wherever the code takes the first non-empty value or the first
        /// successful save.
        /// </summary>
        static List<ModBuilderWindowPlugin> _plugins;
        /// <summary>
        /// Parent of the Assets folder, so project-relative paths such as "Assets/x.png" combine
        /// with it into absolute file paths.
        /// </summary>
        static string _projectDirectory = new DirectoryInfo(Application.dataPath).Parent.FullName;

        /// <summary>
        /// Foldout state for the basic info section; collapsed automatically once a mod is in work.
        /// </summary>
        bool _basicInfoSectionVisible = true;
        /// <summary>
        /// Assemblies included in the mod, holding both renamed project assemblies and extra DLLs
        /// the user saved; kept sorted by SortModAssemblies.
        /// </summary>
        List<ModAssembly> _assemblies;
        Vector2 _assembliesScrollPosition;
        bool _assembliesVisible;
        /// <summary>
        /// Project-relative paths of plain assets in the mod, kept free of duplicates and sorted
        /// alphabetically after each bulk save.
        /// </summary>
        List<string> _assets;

        Vector2 _assetsScrollPosition;

        bool _assetsVisible;
        /// <summary>
        /// Identifier written to the manifest and the Steam support file; replaced with a new value
        /// on each CompleteAndSaveMod and restored from the manifest when one is read.
        /// </summary>
        Guid _buildId = Guid.NewGuid();
        /// <summary>
        /// Folder offered by the save dialog; set to the folder of the last saved mod and defaulted
        /// on Windows to the game's Mods folder under the user profile when that folder exists.
        /// </summary>
        string _currentSaveDirectory;
        /// <summary>
        /// Saved scene objects, each with a display name and the prefab path it was written to.
        /// </summary>
        List<ModGameObject> _gameObjects;
        Vector2 _gameObjectsScrollPosition;
        bool _gameObjectsVisible;
        /// <summary>
        /// File names with a ".dll" suffix that SaveAssetAssembly refuses to add; filled in the
        /// constructor from the core library and plugin lists.
        /// </summary>
        List<string> _ignoredAssemblyNames = new List<string>();
        /// <summary>
        /// Set by SetWindowDirty and consumed by OnInspectorUpdate, which clears it and repaints
        /// once.
        /// </summary>
        bool _isWindowDirty;
        string _modAuthor;
        string _modDescription;
        /// <summary>
        /// True once the mod has been started or a readable manifest exists; it locks the name
        /// field and switches the lower part of the window from the start button to the save
        /// buttons and lists.
        /// </summary>
        bool _modInWork;
        /// <summary>
        /// Used as the bundle name, the default file name, the Android identifier part and the
        /// prefix of renamed assemblies, so it is validated against path-unsafe characters before
        /// those uses.
        /// </summary>
        string _modName;
        int _modVersionMajor;
        int _modVersionMinor;
        string _steamDescription;
        string _steamLanguage = "English";
        string _steamPreviewPath;
        bool _steamSectionVisible = true;
        string _steamTags;
        string _steamTitle;
        /// <summary>
        /// Written to and read back from the manifest by its enum name through Enum.Parse.
        /// </summary>
        SteamVisibility _steamVisibility;

        /// <summary>
        /// Runs GetPlugins first so the static list exists before OnEnable calls Initialize.
        /// </summary>
        public ModBuilderWindow()
        {
            var plugins = GetPlugins();

            // The first plugin with a non-empty WindowTitle names the window; with no plugins or
            // only empty titles the fallback title is used.
            titleContent = new GUIContent(plugins.Select(x => x.WindowTitle).Where(x => !string.IsNullOrEmpty(x)).FirstOrDefault() ?? "Mod Builder");

            // The core library is never bundled as a mod assembly, even if the user selects its
            // DLL.
            AddIgnoredAssembly(typeof(IModResourceLoader).Assembly);

            // Distinct removes assemblies listed by several plugins, and AddIgnoredAssembly itself
            // skips names already present.
            plugins.SelectMany(x => x.AssembliesToIgnore).Distinct().ToList().ForEach(x => AddIgnoredAssembly(x));
        }

        /// <summary>
        /// Read-only view of the current mod name for callers outside the window.
        /// </summary>
        public string ModName
        {
            get { return _modName; }
        }

        /// <summary>
        /// GetWindow returns the already open window of this type or creates one; Show makes it
        /// visible.
        /// </summary>
        public static void ShowWindow()
        {
            var window = GetWindow(typeof(ModBuilderWindow));
            window.Show();
        }

        /// <summary>
        /// Returns a new list, so callers can change the result without touching the window's own
        /// list; the three getters need Initialize to have run, otherwise the field is null.
        /// </summary>
        public List<ModAssembly> GetModAssemblies()
        {
            return _assemblies.ToList();
        }

        public List<string> GetModAssets()
        {
            return _assets.ToList();
        }

        public List<ModGameObject> GetModGameObjects()
        {
            return _gameObjects.ToList();
        }

        /// <summary>
        /// Routes a project-relative path: DLLs become wrapped assembly assets through
        /// SaveAssetAssembly, anything else is appended to the asset list once. It neither sorts
        /// the list nor writes the manifest; callers do that.
        /// </summary>
        public void SaveAsset(string assetPath)
        {
            // The extension test is case-insensitive, so "Lib.DLL" is treated as an assembly too.
            if (assetPath.ToLower().EndsWith(".dll"))
            {
                SaveAssetAssembly(assetPath);
            }
            else
            {
                if (!_assets.Contains(assetPath))
                {
                    _assets.Add(assetPath);
                }
            }
        }

        /// <summary>
        /// Indicates that the window has changes that require it to be repainted
        /// </summary>
        public void SetWindowDirty()
        {
            // OnInspectorUpdate polls this flag, so a repaint happens on the next inspector tick
            // rather than immediately.
            _isWindowDirty = true;
        }

        /// <summary>
        /// Stores the name as the file name Unity shows for the DLL, for example an assembly named
        /// "Foo" becomes "Foo.dll", to match FileInfo.Name in SaveAssetAssembly.
        /// </summary>
        protected void AddIgnoredAssembly(Assembly assembly)
        {
            var assemblyName = assembly.GetName().Name + ".dll";

            if (!_ignoredAssemblyNames.Contains(assemblyName))
            {
                _ignoredAssemblyNames.Add(assemblyName);
            }
        }

        /// <summary>
        /// Builds the plugin list once per domain load by scanning every loaded assembly for
        /// concrete subclasses of ModBuilderWindowPlugin and creating each one with its
        /// parameterless constructor; later calls return the cached list.
        /// </summary>
        private static List<ModBuilderWindowPlugin> GetPlugins()
        {
            if (_plugins == null)
            {
                _plugins = new List<ModBuilderWindowPlugin>();

                //Find all types that inherit from ModBuilderWindowPlugin and instantiate them
                foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies())
                {
                    // Lowercased full names are compared by prefix; entries ending in "," match
                    // one exact assembly name while entries ending in "." match a whole family
                    // such as every "system.*" assembly.
                    var assemblyFullName = assembly.FullName.ToLower();

                    //Skip exploring some assemblies
                    if (assemblyFullName.StartsWith("mscorlib,")
                        || assemblyFullName.StartsWith("boo.")
                        || assemblyFullName.StartsWith("fastjson,")
                        || assemblyFullName.StartsWith("i18n,")
                        || assemblyFullName.StartsWith("i18n.")
                        || assemblyFullName.StartsWith("icsharpcode.")
                        || assemblyFullName.StartsWith("dorteria.modtools,")
                        || assemblyFullName.StartsWith("dorteria.modtools.core,")
                        || assemblyFullName.StartsWith("dorteria.modtools.editor,")
                        || assemblyFullName.StartsWith("htmlagilitypack,")
                        || assemblyFullName.StartsWith("mono.")
                        || assemblyFullName.StartsWith("unity.")
                        || assemblyFullName.StartsWith("unityeditor,")
                        || assemblyFullName.StartsWith("unityeditor.")
                        || assemblyFullName.StartsWith("unityengine,")
                        || assemblyFullName.StartsWith("unityengine.")
                        || assemblyFullName.StartsWith("unityscript,")
                        || assemblyFullName.StartsWith("unityscript.")
                        || assemblyFullName.StartsWith("unityvs.")
                        || assemblyFullName.StartsWith("syntaxtree.visualstudio.")
                        || assemblyFullName.StartsWith("system,")
                        || assemblyFullName.StartsWith("system.")
                        || assemblyFullName.StartsWith("assembly-csharp,")
                        || assemblyFullName.StartsWith("assembly-csharp-firstpass,")
                        || assemblyFullName.StartsWith("assembly-csharp-editor,")
                        || assemblyFullName.StartsWith("assembly-csharp-editor-firstpass,")
                        || assemblyFullName.StartsWith("assembly-unityscript,")
                        || assemblyFullName.StartsWith("assembly-unityscript-firstpass,")
                        || assemblyFullName.StartsWith("assembly-unityscript-editor,")
                        || assemblyFullName.StartsWith("assembly-unityscript-editor-firstpass,")
                        )
                    {
                        // Assemblies on this list are never scanned, so a plugin class placed in
                        // one of them, including the default script assemblies, is not found.
                        continue;
                    }

                    // Interfaces and abstract classes are excluded because
                    // Activator.CreateInstance cannot create them.
                    var types = assembly.GetTypes().Where(x => !x.IsInterface && !x.IsAbstract && typeof(ModBuilderWindowPlugin).IsAssignableFrom(x)).ToList();

                    types.ForEach(x => _plugins.Add((ModBuilderWindowPlugin)Activator.CreateInstance(x)));
                }
            }

            // Plugins appear in the order the domain lists its assemblies and the order each
            // assembly lists its types.
            return _plugins;
        }

        /// <summary>
        /// Returns every prefab asset the object depends on, directly or through other prefabs,
        /// each path once, in discovery order.
        /// </summary>
        private static List<string> GetPrefabDependencies(GameObject obj)
        {
            var prefabPaths = new List<string>();

            GetPrefabDependencies(obj, prefabPaths);

            return prefabPaths;
        }

        /// <summary>
        /// Depth-first walk: each newly found prefab path is recorded before recursing into it, so
        /// a prefab already in the list is not visited again and cycles end.
        /// </summary>
        private static void GetPrefabDependencies(GameObject obj, List<string> prefabPaths)
        {
            // Keeps only dependencies that resolve to existing ".prefab" files in the project;
            // built-in or scene-only objects have empty asset paths and drop out here.
            var dependencyPaths = EditorUtility.CollectDependencies(new GameObject[] { obj }).Select(x => AssetDatabase.GetAssetPath(x)).Distinct().Where(x => !string.IsNullOrEmpty(x) && x.EndsWith(".prefab", StringComparison.OrdinalIgnoreCase)).Where(x => File.Exists(Path.Combine(_projectDirectory, x))).ToList();

            foreach (var dependencyPath in dependencyPaths)
            {
                if (!prefabPaths.Contains(dependencyPath))
                {
                    prefabPaths.Add(dependencyPath);

                    // The prefab is loaded as a GameObject so its own dependencies can be
                    // collected in the recursive call.
                    var dependencyPrefab = (GameObject)AssetDatabase.LoadAssetAtPath(dependencyPath, typeof(GameObject));
                    GetPrefabDependencies(dependencyPrefab, prefabPaths);
                }
            }
        }

        /// <summary>
        /// Deletes through the AssetDatabase every file directly inside the temporary mod assets
        /// folder; subfolders are not visited.
        /// </summary>
        private void CleanModAssetsFolder()
        {
            // Throws if the folder is missing; Initialize creates it before this method can run.
            var files = Directory.GetFiles(Path.Combine(_projectDirectory, "Assets/_ModAssets_/"));

            foreach (var file in files)
            {
                // Turns an absolute file path into a project-relative one by lowercasing it and
                // stripping the project directory, for example
                // "C:/Proj/Assets/_ModAssets_/a.prefab" becomes "assets/_modassets_/a.prefab".
                var path = file.ToLower().Replace(_projectDirectory.ToLower(), string.Empty).Trim('/', '\\');

                // Meta files are skipped here; deleting the asset itself through the AssetDatabase
                // also handles its meta file.
                if (!path.EndsWith(".meta"))
                {
                    AssetDatabase.DeleteAsset(path);
                }
            }
        }

        /// <summary>
        /// Performs the full save: validation, build target setup, a temporary player build to
        /// harvest compiled assemblies, manifest update, one asset bundle build, and then writing
        /// the mod file plus any Steam and info side files. Each failed validation, a cancelled
        /// dialog or a player build error stops before the bundle is built.
        /// </summary>
        private void CompleteAndSaveMod(ModTargetPlatform targetPlatform)
        {
            // The author is only checked here and not when the mod is started, so an empty author
            // can exist until the first save.
            if (!ValidateModName() || !ValidateAuthorName())
            {
                return;
            }

            if (!ValidateVersionNumber())
            {
                return;
            }

            // Steam metadata is checked only for the Steam target.
            if (targetPlatform == ModTargetPlatform.Steam && !ValidateSteamInfo())
            {
                return;
            }

            // Plugins are told the save started before any build settings are changed.
            _plugins.ForEach(x => x.OnCompleteAndSaveStarted());

            // A new identifier per save, later written into the manifest and the Steam support
            // file.
            _buildId = Guid.NewGuid();

            // Standalone builds target the editor's own desktop platform: the macOS editor builds
            // for OSX, every other editor for Windows.
            var buildTarget = Application.platform == RuntimePlatform.OSXEditor ? BuildTarget.StandaloneOSXIntel : BuildTarget.StandaloneWindows;

            if (targetPlatform == ModTargetPlatform.Android)
            {
                buildTarget = BuildTarget.Android;
            }

            // The Android identifier is only replaced while it still equals this value; spaces and
            // dots are stripped from author and name, so author "My Studio" and mod "Cool Mod"
            // give "com.MyStudio.CoolMod".
            if (buildTarget == BuildTarget.Android && PlayerSettings.bundleIdentifier == "com.Company.ProductName")
            {
                //Set a default bundle identifier because we know we're building for android
                PlayerSettings.bundleIdentifier = "com." + _modAuthor.Replace(" ", string.Empty).Replace(".", string.Empty) + "." + _modName.Replace(" ", string.Empty).Replace(".", string.Empty);
            }

            // For non-Android targets the Windows standalone graphics API list is fixed to these
            // four, with automatic selection turned off, before the player build.
            if (buildTarget != BuildTarget.Android)
            {
                var newGraphicsApis = new UnityEngine.Rendering.GraphicsDeviceType[]{
                    UnityEngine.Rendering.GraphicsDeviceType.Direct3D11,
                    UnityEngine.Rendering.GraphicsDeviceType.Direct3D9,
                    UnityEngine.Rendering.GraphicsDeviceType.OpenGLCore,
                    UnityEngine.Rendering.GraphicsDeviceType.OpenGL2
                };

                //Make sure the player setting to use default graphics APIs is false
                // We want to use the specific graphic APIs set in our graphics settings so those settings are used by the player build
                PlayerSettings.SetUseDefaultGraphicsAPIs(BuildTarget.StandaloneWindows, false);
                PlayerSettings.SetGraphicsAPIs(BuildTarget.StandaloneWindows, newGraphicsApis);
            }

            // The default folder is looked up only for a Windows build when no folder has been
            // remembered yet.
            if (string.IsNullOrEmpty(_currentSaveDirectory) && buildTarget == BuildTarget.StandaloneWindows)
            {
                //On Windows, default to the SimplePlanes Mods directory in AppData for the current user
                var dir = new DirectoryInfo(Environment.ExpandEnvironmentVariables(@"%userprofile%\appdata\locallow\Dorteria\SimplePlanes\Mods"));

                if (dir.Exists)
                {
                    _currentSaveDirectory = dir.FullName;
                }
            }

            // The first plugin supplying a non-empty extension for the target wins; otherwise
            // ".mod" is used.
            var fileExtension = _plugins.Select(x => buildTarget == BuildTarget.Android ? x.ModFileExtensionAndroid : x.ModFileExtensionStandalone).FirstOrDefault(x => !string.IsNullOrEmpty(x)) ?? "mod";

            // The default file name is the mod name plus extension, for example "Cool Mod.mod".
            string modLocation = EditorUtility.SaveFilePanel("Save Mod", _currentSaveDirectory, _modName + "." + fileExtension, fileExtension);

            // An empty path means the dialog was dismissed.
            if (string.IsNullOrEmpty(modLocation))
            {
                //User cancelled
                return;
            }

            // The remembered folder is updated only after a path was chosen, and a fresh
            // GUID-named temp folder keeps concurrent or earlier builds from sharing files.
            Debug.LogFormat("Saving mod({0}): {1}", DateTime.Now.ToLongTimeString(), modLocation);

            //Remember for next time
            _currentSaveDirectory = new FileInfo(modLocation).Directory.FullName;

            //Create a temporary directory to build the player into
            var playerOutputTempDirectoryPath = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + "/");

            // The try block builds a player with no scenes purely to get compiled assemblies out
            // of it; the finally block removes the temp folder even when the build fails or
            // returns early.
            try
            {
                Directory.CreateDirectory(playerOutputTempDirectoryPath);

                // BuildPlayer returns an empty string on success and an error text otherwise; for
                // Android the file named "Mod.exe" is the APK package.
                var buildResult = BuildPipeline.BuildPlayer(new string[] { }, Path.Combine(playerOutputTempDirectoryPath, "Mod.exe"), buildTarget, BuildOptions.None);

                if (!string.IsNullOrEmpty(buildResult))
                {
                    Debug.LogErrorFormat("An error occurred building the mod: ({0}): {1}", DateTime.Now.ToLongTimeString(), buildResult);
                    return;
                }

                // An APK is a ZIP archive, so the wanted assemblies are unpacked into the same
                // Managed folder path a standalone build produces, letting the next line handle
                // both targets alike.
                if (buildTarget == BuildTarget.Android)
                {
                    //Unpack the necessary files from the APK file that Unity creates
                    ExtractAssembliesFromApk(Path.Combine(playerOutputTempDirectoryPath, "Mod.exe"), Path.Combine(playerOutputTempDirectoryPath, "Mod_Data/Managed/"));
                }

                // Rewrites the project assemblies from the build output, replacing the copies
                // taken earlier from Library/ScriptAssemblies.
                SaveProjectAssemblies(Path.Combine(playerOutputTempDirectoryPath, "Mod_Data/Managed/"));
            }
            finally
            {
                // A failure to delete the temp folder is logged and does not stop the save.
                try
                {
                    if (Directory.Exists(playerOutputTempDirectoryPath))
                    {
                        //Clean up
                        Directory.Delete(playerOutputTempDirectoryPath, true);
                    }
                }
                catch (Exception ex)
                {
                    Debug.LogException(ex);
                }
            }

            // The manifest is rewritten after the assemblies were refreshed and the build id
            // changed, and before bundling, so the bundle carries the current manifest.
            WriteManifestFile();

            // Bundle output path: the AssetBundlesDirectory folder in the project, with the bundle
            // named after the mod.
            var bundleFile = new FileInfo(Path.Combine(Path.Combine(_projectDirectory, AssetBundlesDirectory), _modName));

            if (!bundleFile.Directory.Exists)
            {
                bundleFile.Directory.Create();
            }

            // One list of every asset path that goes into the bundle: prefabs, plain assets and
            // wrapped assemblies, with duplicates removed.
            var assetBundlePaths = _gameObjects.Select(x => x.Path).Concat(_assets).Concat(_assemblies.Select(x => x.Path)).Distinct().ToList();

            // Plugin extras and the manifest file are appended only when not already present,
            // keeping the names unique.
            foreach (var additionalAsset in _plugins.SelectMany(x => x.AdditionalAssets))
            {
                if (!assetBundlePaths.Contains(additionalAsset))
                {
                    assetBundlePaths.Add(additionalAsset);
                }
            }

            if (!assetBundlePaths.Contains(AssetPaths.ModManifestFile))
            {
                assetBundlePaths.Add(AssetPaths.ModManifestFile);
            }

            // Exactly one bundle is built, named after the mod and containing all collected paths.
            var assetBundleBuild = new AssetBundleBuild[]{
                new AssetBundleBuild {
                    assetBundleName = _modName,
                    assetNames = assetBundlePaths.ToArray()
                }
            };

            // Uncompressed output, and a forced rebuild so an unchanged bundle from an earlier
            // save is never reused.
            var buildAssetBundleOptions = BuildAssetBundleOptions.UncompressedAssetBundle | BuildAssetBundleOptions.ForceRebuildAssetBundle;

            BuildPipeline.BuildAssetBundles(AssetBundlesDirectory, assetBundleBuild, buildAssetBundleOptions, buildTarget);

            bool wasModSaved = false;

            // The first plugin whose SaveMod returns true takes over writing the final file and
            // later plugins are not asked.
            foreach (var plugin in _plugins)
            {
                if (wasModSaved = plugin.SaveMod(bundleFile.FullName, modLocation, targetPlatform))
                {
                    break;
                }
            }

            // Without a plugin taking over, the mod file is a plain copy of the bundle,
            // overwriting any existing file.
            if (!wasModSaved)
            {
                File.Copy(bundleFile.FullName, modLocation, true);
            }

            // Steam saves add two side files next to the mod: one holding the build id and a copy
            // of the preview image.
            if (targetPlatform == ModTargetPlatform.Steam)
            {
                File.WriteAllText(modLocation + ".SteamWorkshop", _buildId.ToString());

                var previewFile = new FileInfo(Path.Combine(_projectDirectory, _steamPreviewPath));
                var copiedPreviewFile = new FileInfo(modLocation + ".PreviewImage");

                // A missing preview only shows a dialog and writes an empty placeholder file, so
                // the save still finishes.
                if (!previewFile.Exists)
                {
                    EditorUtility.DisplayDialog("File Not Found", "The Steam Workshop preview image file could not be found at path: " + previewFile.FullName, "OK");
                    File.Create(copiedPreviewFile.FullName).Dispose();
                }
                else
                {
                    previewFile.CopyTo(copiedPreviewFile.FullName, true);
                }
            }

            // Replaces the extension after the last dot, for example "C:/Mods/Cool Mod.mod"
            // becomes "C:/Mods/Cool Mod.spmod-info"; the file contains only the mod name.
            var modInfoFilename = modLocation.Remove(modLocation.LastIndexOf('.')) + ".spmod-info"; // Remove file extension
            File.WriteAllText(modInfoFilename, _modName);

            Debug.LogFormat("Mod Saved ({0}): {1}", DateTime.Now.ToLongTimeString(), modLocation);
        }

        /// <summary>
        /// Walks the APK as a sequence of ZIP local file entries from the start of the file,
        /// inflates each entry whose file name matches a project assembly file name into
        /// targetDirectory, and seeks past all other entries. The central directory is never read.
        /// </summary>
        private void ExtractAssembliesFromApk(string apkPath, string targetDirectory)
        {
            // The target folder is created first because File.OpenWrite below does not create
            // folders.
            var targetDir = new DirectoryInfo(targetDirectory);

            if(!targetDir.Exists)
            {
                targetDir.Create();
            }

            using (var fs = File.OpenRead(apkPath))
            {
                // Reusable buffers for the fixed-size header fields; all values are read with
                // BitConverter in the machine's byte order, while ZIP fields are little-endian.
                byte[] signatureBytes = new byte[4];
                byte[] compressedSizeBytes = new byte[4];
                byte[] uncompressedSizeBytes = new byte[4];
                byte[] filenameLengthBytes = new byte[2];
                byte[] extraLengthBytes = new byte[2];

                int bytesRead = 0;

                // The loop ends at end of file or at the first record that is neither an entry nor
                // a data descriptor, typically the central directory.
                while((bytesRead = fs.Read(signatureBytes, 0, signatureBytes.Length)) > 0)
                {
                    var signature = BitConverter.ToInt32(signatureBytes, 0);

                    // ZIP signatures: 0x08074b50 marks a data descriptor, whose remaining 12 bytes
                    // (CRC, compressed and uncompressed size) are skipped; 0x04034b50 marks a
                    // local file header.
                    if(signature == 0x08074b50)
                    {
                        //Beginning of data descriptor - skip it
                        fs.Position += 12;

                        continue;
                    }
                    else if (signature != 0x04034b50)//Not an entry
                    {
                        break;
                    }

                    //Skip necessary bytes
                    fs.Position += 14;

                    // The 14 skipped bytes are version, flags, compression method, time, date and
                    // CRC, leaving the compressed size as the next field.
                    fs.Read(compressedSizeBytes, 0, compressedSizeBytes.Length);

                    var compressedSize = BitConverter.ToInt32(compressedSizeBytes, 0);

                    fs.Read(uncompressedSizeBytes, 0, uncompressedSizeBytes.Length);

                    fs.Read(filenameLengthBytes, 0, filenameLengthBytes.Length);

                    // Name and extra field lengths are 16-bit fields, so the file name follows
                    // directly and the extra field is skipped after it.
                    var filenameLength = BitConverter.ToInt16(filenameLengthBytes, 0);

                    fs.Read(extraLengthBytes, 0, extraLengthBytes.Length);

                    var extraLength = BitConverter.ToInt16(extraLengthBytes, 0);

                    var filenameBytes = new byte[filenameLength];

                    fs.Read(filenameBytes, 0, filenameBytes.Length);

                    // Names are decoded as ASCII.
                    var filename = System.Text.Encoding.ASCII.GetString(filenameBytes);

                    //Skip to beginning of file data
                    fs.Position += extraLength;

                    // Only the last path segment is kept, so "a/b/Foo.dll" becomes "Foo.dll";
                    // entries in different folders with the same name would write to the same
                    // target file.
                    var lastDirSep = filename.LastIndexOf('/');
                    if(lastDirSep >= 0)
                    {
                        filename = filename.Substring(lastDirSep + 1);
                    }

                    //remove project assemblies, Unity & System assemblies, Mono.CompilerServices.SymbolWriter.dll
                    if (ProjectAssemblies.ProjectAssemblyFileNames.Any(x => filename.ToLower() == x.ToLower()))
                    {
                        //read the file
                        var fileData = new byte[compressedSize];

                        // The whole compressed entry is read into memory and then inflated as a
                        // raw deflate stream.
                        fs.Read(fileData, 0, fileData.Length);

                        //decompress the file to the target directory
                        using (var ms = new MemoryStream(fileData))
                        {
                            using (DeflateStream decompressionStream = new DeflateStream(ms, CompressionMode.Decompress))
                            {
                                // OpenWrite does not truncate an existing file, so an older longer
                                // file would keep its trailing bytes.
                                using (var writeStream = File.OpenWrite(Path.Combine(targetDir.FullName, filename)))
                                {
                                    var fileReadBuffer = new byte[4096];

                                    int decompressedBytes = 0;

                                    // Copies the inflated data in 4096-byte chunks until the
                                    // decompressor returns zero.
                                    while ((decompressedBytes = decompressionStream.Read(fileReadBuffer, 0, fileReadBuffer.Length)) > 0)
                                    {
                                        writeStream.Write(fileReadBuffer, 0, decompressedBytes);
                                    }
                                }
                            }
                        }

                        Debug.LogFormat("Extracted assembly '{0}' to '{1}' from APK '{2}'", filename, Path.Combine(targetDir.FullName, filename), apkPath);
                    }
                    else
                    {
                        // Entries that are not wanted are skipped by seeking over their compressed
                        // data.
                        fs.Position += compressedSize;
                    }
                }
            }
        }

        /// <summary>
        /// Resets all fields to defaults, then rebuilds state from the manifest if one exists.
        /// Plugins get Initialize before the manifest is read, so their sections can be loaded into
        /// them, and OnInitializeComplete only after everything else, including the assembly
        /// refresh or the folder cleanup.
        /// </summary>
        private void Initialize()
        {
            // Defaults for a new mod are version 1.0 and empty text fields; the Steam visibility
            // starts as Invisible.
            _modName = string.Empty;
            _modAuthor = string.Empty;
            _modDescription = string.Empty;
            _modVersionMajor = 1;
            _modVersionMinor = 0;

            _steamTitle = string.Empty;
            _steamVisibility = SteamVisibility.Invisible;
            _steamPreviewPath = string.Empty;
            _steamLanguage = "English";
            _steamTags = string.Empty;
            _steamDescription = string.Empty;

            //Create directory for temp mod assets
            var tempModAssetsDirectory = new DirectoryInfo(Path.Combine(_projectDirectory, "Assets/_ModAssets_/"));

            if (!tempModAssetsDirectory.Exists)
            {
                tempModAssetsDirectory.Create();
                AssetDatabase.Refresh();
            }

            // The lists are replaced with empty ones before ReadManifestFile adds to them.
            _assets = new List<string>();
            _gameObjects = new List<ModGameObject>();
            _assemblies = new List<ModAssembly>();

            _assetsVisible = true;
            _gameObjectsVisible = true;
            _assembliesVisible = true;
            _assetsScrollPosition = Vector2.zero;
            _gameObjectsScrollPosition = Vector2.zero;
            _assembliesScrollPosition = Vector2.zero;

            _modInWork = false;

            _plugins.ForEach(x => x.Initialize(this));

            //Detect manifest to determine if we're already in work
            var manifestFile = new FileInfo(Path.Combine(_projectDirectory, AssetPaths.ModManifestFile));

            // A manifest in the project means a mod was already started in this project.
            if (manifestFile.Exists)
            {
                // A manifest that fails to load or parse is logged, and the window then behaves as
                // if no mod had been started.
                try
                {
                    ReadManifestFile();

                    _modInWork = true;
                }
                catch (Exception ex)
                {
                    Debug.LogException(ex);
                }
            }

            // For a mod in work the project assemblies are copied fresh from
            // Library/ScriptAssemblies, because the manifest never restores them; otherwise
            // leftover temp files are removed.
            if (_modInWork)
            {
                SaveProjectAssemblies(null);
            }
            else
            {
                //Remove temp mod assets if they're all that's left
                CleanModAssetsFolder();
            }

            //Auto collapse Basic and Steam info sections after starting user saved manifest data
            _basicInfoSectionVisible = !_modInWork;
            _steamSectionVisible = !_modInWork;

            _plugins.ForEach(x => x.OnInitializeComplete());
        }

        /// <summary>
        /// The asset button needs at least one asset selected in the Project view.
        /// </summary>
        private bool IsSaveSelectedAssetsEnabled()
        {
            return Selection.assetGUIDs.Length > 0;
        }

        /// <summary>
        /// The scene objects button needs at least one selected scene transform.
        /// </summary>
        private bool IsSaveSelectedSceneObjectsEnabled()
        {
            return Selection.transforms.Length > 0;
        }

        /// <summary>
        /// Unity calls this when the window opens and after script reloads, so state is rebuilt
        /// from the manifest each time.
        /// </summary>
        private void OnEnable()
        {
            Initialize();
        }

        /// <summary>
        /// Draws the whole window each GUI event: the name field, the two info foldouts, then
        /// either the start button or the save buttons, plugin hooks and the three removable lists.
        /// Removals are recorded during drawing and applied at the end, and the manifest is written
        /// when a list changed or any plugin asked for it.
        /// </summary>
        private void OnGUI()
        {
            // Set by the removal steps at the end and checked before the manifest write.
            var didListChange = false;

            // The name is fixed once the mod is in work, because the bundle, default file name and
            // renamed assemblies depend on it.
            EditorGUI.BeginDisabledGroup(_modInWork);//Can only change name before saving

            EditorGUILayout.BeginHorizontal();
            EditorGUILayout.LabelField(new GUIContent("Mod Name", "The name of the mod."), GUILayout.Width(120));
            // Trimming on every GUI pass means leading and trailing spaces can never be typed in.
            _modName = EditorGUILayout.TextField(_modName).Trim();

            EditorGUILayout.EndHorizontal();

            EditorGUI.EndDisabledGroup();

            if (_basicInfoSectionVisible = EditorGUILayout.Foldout(_basicInfoSectionVisible, new GUIContent("Basic Mod Info", "Some basic information about the mod.")))
            {
                EditorGUILayout.BeginHorizontal();

                EditorGUILayout.LabelField(new GUIContent("Mod Author", "The name of the mod's author."), GUILayout.Width(120));

                _modAuthor = EditorGUILayout.TextField(_modAuthor);

                EditorGUILayout.EndHorizontal();

                EditorGUILayout.BeginHorizontal();

                EditorGUILayout.LabelField(new GUIContent("Version Number", "The version number for the mod."), GUILayout.Width(120));

                // No range is enforced here; ValidateVersionNumber rejects negatives only when
                // saving.
                _modVersionMajor = EditorGUILayout.IntField(_modVersionMajor, GUILayout.Width(45));

                EditorGUILayout.LabelField(".", GUILayout.Width(10));

                _modVersionMinor = EditorGUILayout.IntField(_modVersionMinor, GUILayout.Width(45));

                EditorGUILayout.EndHorizontal();

                EditorGUILayout.BeginHorizontal();

                EditorGUILayout.LabelField(new GUIContent("Description", "A short description of the mod."), GUILayout.Width(120));

                _modDescription = EditorGUILayout.TextArea(_modDescription, EditorStyles.textArea, GUILayout.Height(_labelHeightWithSpacing * 3));

                EditorGUILayout.EndHorizontal();
            }

            //Steam Info
            if (_steamSectionVisible = EditorGUILayout.Foldout(_steamSectionVisible, new GUIContent("Steam Workshop Info", "Information required for publishing the mod to the Steam workshop.")))
            {
                EditorGUILayout.BeginHorizontal();

                EditorGUILayout.LabelField(new GUIContent("Title", "The title of the mod on the Steam Workshop. (limited to 128 ASCII characters)"), GUILayout.Width(120));

                _steamTitle = EditorGUILayout.TextField(_steamTitle).Trim();

                // Truncates to 128 characters, so typing or pasting longer text silently keeps the
                // first 128.
                _steamTitle = _steamTitle.Substring(0, Mathf.Min(128, _steamTitle.Length)); // limited to 128 ASCII characters

                EditorGUILayout.EndHorizontal();

                EditorGUILayout.BeginHorizontal();

                EditorGUILayout.LabelField(new GUIContent("Visibility", "The visibility of the mod on the Steam Workshop."), GUILayout.Width(120));

                _steamVisibility = (SteamVisibility)EditorGUILayout.EnumPopup(_steamVisibility);

                EditorGUILayout.EndHorizontal();

                EditorGUILayout.BeginHorizontal();

                EditorGUILayout.LabelField(new GUIContent("Preview Image", "The preview image for the mod on the Steam Workshop. This must be a full path relative to the project (such as 'Assets/SteamWorkshop/ModPreview.png'). A square image works best and it must be under 1MB in size."), GUILayout.Width(120));

                // A project-relative path; it is combined with the project directory in
                // ValidateSteamInfo and CompleteAndSaveMod.
                _steamPreviewPath = EditorGUILayout.TextField(_steamPreviewPath).Trim();

                EditorGUILayout.EndHorizontal();

                EditorGUILayout.BeginHorizontal();

                EditorGUILayout.LabelField(new GUIContent("Language", "The language of the title and description."), GUILayout.Width(120));

                _steamLanguage = EditorGUILayout.TextField(_steamLanguage).Trim();

                EditorGUILayout.EndHorizontal();

                EditorGUILayout.BeginHorizontal();

                EditorGUILayout.LabelField(new GUIContent("Tags", "The comma separated list of tags associated with this mod in the Steam Workshop."), GUILayout.Width(120));

                _steamTags = EditorGUILayout.TextField(_steamTags).Trim();

                EditorGUILayout.EndHorizontal();

                EditorGUILayout.BeginHorizontal();

                EditorGUILayout.LabelField(new GUIContent("Description", "The description of the mod in the Steam Workshop. (limited to 8000 ASCII characters)"), GUILayout.Width(120));

                // Truncated to 8000 characters the same way as the title.
                _steamDescription = EditorGUILayout.TextArea(_steamDescription, EditorStyles.textArea, GUILayout.Height(_labelHeightWithSpacing * 6));

                _steamDescription = _steamDescription.Substring(0, Mathf.Min(8000, _steamDescription.Length));// limited to 8000 ASCII characters

                EditorGUILayout.EndHorizontal();
            }

            EditorGUILayout.Separator();

            // Before a mod is started only the start button is shown; the lists and save buttons
            // appear afterwards.
            if (!_modInWork)
            {
                EditorGUILayout.Separator();

                GUILayout.BeginHorizontal();
                GUILayout.FlexibleSpace();
                //Start Modding
                if (GUILayout.Button("Start Creating Mod", GUILayout.Width(230)))
                {
                    StartCreatingMod();
                }
                GUILayout.FlexibleSpace();
                GUILayout.EndHorizontal();

                EditorGUILayout.Separator();
            }
            else
            {
                EditorGUILayout.Separator();

                // Each save button is disabled while there is nothing of its kind selected.
                EditorGUI.BeginDisabledGroup(!IsSaveSelectedSceneObjectsEnabled());

                GUILayout.BeginHorizontal();
                GUILayout.FlexibleSpace();

                var tooltip = "Saves the selected scene objects for use in the mod. This will create prefabs out of the objects that will be included in the mod. Asset dependencies for the saved objects will automatically be included in the mod when the objects are saved. If an object or its children change after the object is saved, it must be saved again for the new changes to be included in the mod.";

                //Save Selected Scene GameObject
                if (GUILayout.Button(new GUIContent("Save Selected Scene Objects", tooltip), GUILayout.Width(230)))
                {
                    SaveSelectedSceneObjects();
                }

                GUILayout.FlexibleSpace();
                GUILayout.EndHorizontal();

                EditorGUI.EndDisabledGroup();

                EditorGUI.BeginDisabledGroup(!IsSaveSelectedAssetsEnabled());
                EditorGUILayout.BeginHorizontal();

                GUILayout.FlexibleSpace();

                //Save Selected Assets
                tooltip = "Saves the selected assets for use in the mod. Saving game objects will automatically save asset dependencies. Manually saving assets via this button is primarily used for assets that are only accessed in scripts via the mod resource loader.";

                if (GUILayout.Button(new GUIContent("Save Selected Assets", tooltip), GUILayout.Width(230)))
                {
                    SaveSelectedAssets();
                }
                GUILayout.FlexibleSpace();

                GUILayout.EndHorizontal();
                EditorGUI.EndDisabledGroup();

                EditorGUILayout.BeginHorizontal();
                GUILayout.FlexibleSpace();

                //Reset
                tooltip = "Resets everything and starts over. All work on the mod will be lost.";

                if (GUILayout.Button(new GUIContent("Reset All", tooltip), GUILayout.Width(230)))
                {
                    ResetAll();
                }
                GUILayout.FlexibleSpace();
                GUILayout.EndHorizontal();

                EditorGUILayout.Separator();

                EditorGUILayout.BeginHorizontal();
                GUILayout.FlexibleSpace();

                //Save Workshop Mod
                tooltip = "Completes the mod by creating a directory containing a mod file that can be loaded by the game along with support files that allow the mod to be uploaded to the Steam Workshop.";

                // The three save buttons are nested: when one is clicked the save runs and the
                // rest of the window, including the lists and the pending removals, is not drawn
                // for that event.
                if (GUILayout.Button(new GUIContent("Save Mod - Steam Workshop", tooltip), GUILayout.Width(230)))
                {
                    CompleteAndSaveMod(ModTargetPlatform.Steam);
                }
                else
                {
                    GUILayout.FlexibleSpace();
                    GUILayout.EndHorizontal();

                    EditorGUILayout.BeginHorizontal();
                    GUILayout.FlexibleSpace();

                    //Save PC Mod
                    tooltip = "Completes the mod by creating a mod file that is loadable by the game.";

                    if (GUILayout.Button(new GUIContent("Save Mod - PC", tooltip), GUILayout.Width(230)))
                    {
                        CompleteAndSaveMod(ModTargetPlatform.Pc);
                    }
                    else
                    {
                        GUILayout.FlexibleSpace();
                        GUILayout.EndHorizontal();

                        EditorGUILayout.BeginHorizontal();
                        GUILayout.FlexibleSpace();

                        //Save Android Mod
                        tooltip = "Completes the mod by creating a mod file that is loadable by the game running on android.";

                        if (GUILayout.Button(new GUIContent("Save Mod - Android", tooltip), GUILayout.Width(230)))
                        {
                            CompleteAndSaveMod(ModTargetPlatform.Android);
                        }
                        else
                        {
                            GUILayout.FlexibleSpace();
                            GUILayout.EndHorizontal();

                            EditorGUILayout.Separator();

                            // Plugins can draw their own controls before each list and at the end
                            // of the window.
                            _plugins.ForEach(x => x.OnGUI_BeforeGameObjectList());

                            //Objects section
                            ModGameObject? gameObjectToRemove = null;

                            if (_gameObjectsVisible = EditorGUILayout.Foldout(_gameObjectsVisible, new GUIContent("Game Objects", "The game objects included in the mod.")))
                            {
                                // Scroll height grows with the entries and stops at 200, for
                                // example 5 objects with a 20-unit row give 100 and 15 objects
                                // give 200.
                                var gameObjectsScrollHeightLimit = GUILayout.MaxHeight(Math.Min(200f, _gameObjects.Count * _labelHeightWithSpacing));
                                _gameObjectsScrollPosition = EditorGUILayout.BeginScrollView(_gameObjectsScrollPosition, gameObjectsScrollHeightLimit);

                                // Removal is only recorded here, because changing the list while
                                // enumerating it would throw.
                                foreach (var gameObject in _gameObjects)
                                {
                                    EditorGUILayout.BeginHorizontal();

                                    if (GUILayout.Button("X", EditorStyles.miniButton, GUILayout.Width(25)))
                                    {
                                        gameObjectToRemove = gameObject;
                                    }

                                    EditorGUILayout.LabelField(gameObject.Name);

                                    EditorGUILayout.EndHorizontal();
                                }

                                EditorGUILayout.EndScrollView();
                            }

                            EditorGUILayout.Separator();

                            _plugins.ForEach(x => x.OnGUI_BeforeAssetsList());

                            //Assets section
                            string assetToRemove = null;

                            if (_assetsVisible = EditorGUILayout.Foldout(_assetsVisible, new GUIContent("Assets", "The assets included in the mod.")))
                            {
                                var assetsScrollHeightLimit = GUILayout.MaxHeight(Math.Min(200f, _assets.Count * _labelHeightWithSpacing));
                                _assetsScrollPosition = EditorGUILayout.BeginScrollView(_assetsScrollPosition, assetsScrollHeightLimit);

                                foreach (var asset in _assets)
                                {
                                    EditorGUILayout.BeginHorizontal();

                                    if (GUILayout.Button("X", EditorStyles.miniButton, GUILayout.Width(25)))
                                    {
                                        assetToRemove = asset;
                                    }

                                    EditorGUILayout.LabelField(asset);

                                    EditorGUILayout.EndHorizontal();
                                }

                                EditorGUILayout.EndScrollView();
                            }

                            EditorGUILayout.Separator();

                            _plugins.ForEach(x => x.OnGUI_BeforeAssembliesList());

                            //Assemblies section
                            ModAssembly? assemblyToRemove = null;

                            if (_assembliesVisible = EditorGUILayout.Foldout(_assembliesVisible, new GUIContent("Assemblies", "The assemblies included in the mod.")))
                            {
                                // One extra row is added to the height, so for example 2
                                // assemblies with a 20-unit row give 60.
                                var assembliesScrollHeightLimit = GUILayout.MaxHeight(Math.Min(200f, (_assemblies.Count + 1) * _labelHeightWithSpacing));
                                _assembliesScrollPosition = EditorGUILayout.BeginScrollView(_assembliesScrollPosition, assembliesScrollHeightLimit);

                                foreach (var assembly in _assemblies)
                                {
                                    EditorGUILayout.BeginHorizontal();

                                    // Project assemblies get an empty cell instead of a remove
                                    // button because they are regenerated from the compiled
                                    // scripts.
                                    if (assembly.IsProjectAssembly)
                                    {
                                        EditorGUILayout.LabelField(string.Empty, GUILayout.Width(25));
                                    }
                                    else
                                    {
                                        if (GUILayout.Button("X", EditorStyles.miniButton, GUILayout.Width(25)))
                                        {
                                            assemblyToRemove = assembly;
                                        }
                                    }

                                    EditorGUILayout.LabelField(assembly.Name);

                                    EditorGUILayout.EndHorizontal();
                                }

                                EditorGUILayout.EndScrollView();
                            }

                            _plugins.ForEach(x => x.OnGUI_End());

                            // Each removal result is assigned to the same flag, so the last
                            // removal performed decides its value; plugins are told about removed
                            // game objects.
                            if (gameObjectToRemove != null)
                            {
                                didListChange = _gameObjects.Remove(gameObjectToRemove.Value);

                                _plugins.ForEach(x => x.OnGameObjectRemoved(gameObjectToRemove.Value));
                            }

                            if (assetToRemove != null)
                            {
                                didListChange = _assets.Remove(assetToRemove);
                            }

                            if (assemblyToRemove != null)
                            {
                                didListChange = _assemblies.Remove(assemblyToRemove.Value);
                            }

                            // Plugins that set ManifestNeedsUpdated trigger a write, and
                            // WriteManifestFile clears that flag again.
                            if (didListChange || _plugins.Any(x => x.ManifestNeedsUpdated))
                            {
                                WriteManifestFile();
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Called by Unity at a regular rate, which gives SetWindowDirty a repaint without
        /// redrawing every frame.
        /// </summary>
        private void OnInspectorUpdate()
        {
            if (_isWindowDirty)
            {
                _isWindowDirty = false;
                Repaint();
            }
        }

        /// <summary>
        /// Repainting on selection changes updates the enabled state of the two save-selection
        /// buttons.
        /// </summary>
        private void OnSelectionChange()
        {
            if (_modInWork)
            {
                Repaint();
            }
        }

        /// <summary>
        /// Loads the manifest into the window fields and lists. Cast conversions return null for
        /// missing string attributes, but throw for missing int and bool attributes, which
        /// Initialize catches. Project assemblies are skipped since they are rebuilt separately,
        /// and plugin sections are handed to the plugin whose ManifestSectionName equals the
        /// element name.
        /// </summary>
        private void ReadManifestFile()
        {
            var doc = XDocument.Load(Path.Combine(_projectDirectory, AssetPaths.ModManifestFile));

            var root = doc.Element("ModManifest");
            var mod = root.Element("Mod");

            // A manifest without a build id gets a new one.
            _buildId = (Guid?)root.Attribute("buildID") ?? Guid.NewGuid();

            _modName = (string)mod.Attribute("name");
            _modAuthor = (string)mod.Attribute("author");
            _modDescription = (string)mod.Attribute("description");
            _modVersionMajor = (int)mod.Attribute("versionMajor");
            _modVersionMinor = (int)mod.Attribute("versionMinor");

            var steam = mod.Element("Steam");

            if (steam != null)
            {
                _steamTitle = (string)steam.Attribute("title");
                // Enum.Parse throws on an unknown or missing visibility name.
                _steamVisibility = (SteamVisibility)Enum.Parse(typeof(SteamVisibility), (string)steam.Attribute("visibility"));
                _steamPreviewPath = (string)steam.Attribute("previewPath");
                _steamLanguage = (string)steam.Attribute("language");
                _steamTags = (string)steam.Attribute("tags");
                _steamDescription = (string)steam.Element("description");
            }

            // Entries with an empty name or path, and duplicates, are skipped; the same holds for
            // assets and assemblies below.
            foreach (var gameObject in mod.Elements("GameObjects").Elements("GameObject"))
            {
                var name = (string)gameObject.Attribute("name");
                var path = (string)gameObject.Attribute("path");
                var modGameObject = new ModGameObject(name, path);

                if (!string.IsNullOrEmpty(name) && !string.IsNullOrEmpty(path) && !_gameObjects.Contains(modGameObject))
                {
                    _gameObjects.Add(modGameObject);
                }
            }

            foreach (var asset in mod.Elements("Assets").Elements("Asset"))
            {
                var path = (string)asset.Attribute("path");

                if (!string.IsNullOrEmpty(path) && !_assets.Contains(path))
                {
                    _assets.Add(path);
                }
            }

            foreach (var assembly in mod.Elements("Assemblies").Elements("Assembly"))
            {
                // Every assembly element needs this attribute, since the bool cast throws when it
                // is absent.
                var isProjectAssembly = (bool)assembly.Attribute("isProjectAssembly");

                if (!isProjectAssembly)
                {
                    var name = (string)assembly.Attribute("name");
                    var path = (string)assembly.Attribute("path");
                    var modAssembly = new ModAssembly(name, path, isProjectAssembly);

                    if (!string.IsNullOrEmpty(name) && !string.IsNullOrEmpty(path) && !_assemblies.Contains(modAssembly))
                    {
                        _assemblies.Add(modAssembly);
                    }
                }
            }

            foreach (var section in mod.Elements("Sections").Elements())
            {
                var sectionName = section.Name.LocalName;
                // SingleOrDefault throws if two plugins declare the same section name; sections
                // without a matching plugin are ignored.
                var plugin = _plugins.Where(x => x.ManifestSectionName == sectionName).SingleOrDefault();

                if (plugin != null)
                {
                    plugin.LoadManifestData(section);
                }
            }
        }

        /// <summary>
        /// After confirmation deletes the manifest, the saved prefabs and the wrapped assemblies,
        /// then reinitializes. With the manifest gone Initialize treats the mod as not started and
        /// clears the temp folder. Plain assets are only removed from the list, not from disk.
        /// </summary>
        private void ResetAll()
        {
            if (EditorUtility.DisplayDialog("Reset Mod?", "Delete saved objects, assets, and start over?", "Reset All", "Cancel"))
            {
                // The manifest goes first so that Initialize cannot reload the old mod.
                AssetDatabase.DeleteAsset(AssetPaths.ModManifestFile);

                // Plugins are notified before the window deletes its own files.
                _plugins.ForEach(x => x.OnRestAll());

                _gameObjects.ForEach(x => AssetDatabase.DeleteAsset(x.Path));
                _assemblies.ForEach(x => AssetDatabase.DeleteAsset(x.Path));

                Initialize();
            }
        }

        /// <summary>
        /// Writes an assembly wrapped for storage as a project asset: the AssemblyHeader bytes,
        /// then the assembly length as 4 bytes in big-endian order, then the raw assembly. A
        /// 1000-byte assembly gets the length bytes 00 00 03 E8. An existing file is overwritten.
        /// </summary>
        private void SaveAssembly(string targetPath, byte[] assemblyBytes)
        {
            using (var fs = new FileStream(targetPath, FileMode.Create, FileAccess.Write))
            {
                var headerBytes = AssetHeaders.AssemblyHeader;

                fs.Write(headerBytes, 0, headerBytes.Length);

                var lengthBytes = BitConverter.GetBytes(assemblyBytes.Length);

                // BitConverter uses machine order, so on little-endian machines the bytes are
                // reversed to get big-endian.
                if (BitConverter.IsLittleEndian)
                {
                    Array.Reverse(lengthBytes);
                }

                fs.Write(lengthBytes, 0, lengthBytes.Length);

                fs.Write(assemblyBytes, 0, assemblyBytes.Length);
            }

            // Refresh makes Unity import the new ".bytes" file so it can be added to the bundle.
            AssetDatabase.Refresh();
        }

        /// <summary>
        /// Adds a DLL from the project as a wrapped assembly without renaming it, unless its file
        /// name is on the ignore list; a missing file is logged and ignored.
        /// </summary>
        private void SaveAssetAssembly(string assemblyAssetPath)
        {
            var assemblyFile = new FileInfo(Path.Combine(_projectDirectory, assemblyAssetPath));

            if (!assemblyFile.Exists)
            {
                Debug.LogError("Assembly asset not found: " + assemblyAssetPath);
                return;
            }

            // The comparison is case-sensitive on the file name, including the ".dll" suffix.
            if (_ignoredAssemblyNames.Contains(assemblyFile.Name))
            {
                return;
            }

            // The copy gets a ".bytes" suffix, for example "Lib.dll" becomes
            // "Assets/_ModAssets_/Lib.dll.bytes".
            var tempTargetPath = Path.Combine("Assets/_ModAssets_/", assemblyFile.Name + ".bytes");
            var tempTargetFile = new FileInfo(Path.Combine(_projectDirectory, tempTargetPath));

            if (!tempTargetFile.Directory.Exists)
            {
                tempTargetFile.Directory.Create();
            }

            // The full path is used here, so the write does not depend on the process working
            // directory.
            SaveAssembly(tempTargetFile.FullName, File.ReadAllBytes(assemblyFile.FullName));

            //Add to list
            var modAssembly = new ModAssembly(assemblyFile.Name, tempTargetPath, false);

            // The list is re-sorted only when a new entry was actually added.
            if (!_assemblies.Contains(modAssembly))
            {
                _assemblies.Add(modAssembly);
                SortModAssemblies();
            }
        }

        /// <summary>
        /// Adds every project asset the given objects depend on, except scripts, prefabs and
        /// anything outside the Assets folder or missing on disk, then sorts the asset list; the
        /// manifest is written by the caller.
        /// </summary>
        private void SaveAssets(IEnumerable<GameObject> gameObjects)
        {
            // Scripts are excluded because code travels as assemblies, and prefabs because saved
            // objects are handled as prefabs of their own.
            var dependencyPaths = EditorUtility.CollectDependencies(gameObjects.ToArray()).Select(x => AssetDatabase.GetAssetPath(x)).Distinct().Where(x => !string.IsNullOrEmpty(x) && !x.EndsWith(".cs", StringComparison.OrdinalIgnoreCase) && !x.EndsWith(".js", StringComparison.OrdinalIgnoreCase) && !x.EndsWith(".prefab", StringComparison.OrdinalIgnoreCase) && x.StartsWith("Assets", StringComparison.OrdinalIgnoreCase)).Where(x => File.Exists(Path.Combine(_projectDirectory, x))).ToList();

            foreach (var dependency in dependencyPaths)
            {
                SaveAsset(dependency);
            }

            _assets = _assets.OrderBy(x => x).ToList();
        }

        /// <summary>
        /// Creates a prefab of a scene object at the given path, optionally embedding its dependent
        /// prefabs through a helper child, then lets plugins and ObjectExportHelper process it. If
        /// processing fails the new prefab asset is deleted and the exception rethrown.
        /// </summary>
        private void SaveGameObject(GameObject gameObject, string path, bool allowLinkedPrefabs)
        {
            Debug.LogFormat("Saving Game Object: {0}", gameObject.name);

            var fileInfo = new FileInfo(Path.Combine(_projectDirectory, path));

            if (!fileInfo.Directory.Exists)
            {
                fileInfo.Directory.Create();
            }

            //Create a prefab in the assets folder to set options for serialization without modifying the source asset in the Unity inspector
            GameObject prefabHelper = null;
            // Maps each dependent prefab path to the name its instance received, so the names can
            // be restored inside the created prefab.
            var prefabNameMap = new Dictionary<string, string>();

            if (allowLinkedPrefabs)
            {
                // Dependent prefabs are instanced under an inactive helper so they are stored
                // inside the saved prefab without becoming active parts of it.
                var dependentPrefabs = GetPrefabDependencies(gameObject);

                if (dependentPrefabs.Count > 0)
                {
                    prefabHelper = new GameObject("__mod-prefabs__");
                    prefabHelper.SetActive(false);

                    foreach (var dependentPrefab in dependentPrefabs)
                    {
                        var dependentPrefabAsset = (GameObject)AssetDatabase.LoadAssetAtPath(dependentPrefab, typeof(GameObject));
                        var instantiatedPrefab = (GameObject)PrefabUtility.InstantiatePrefab(dependentPrefabAsset);

                        // Each instance is renamed to its asset path after being parented, so the
                        // copy inside the created prefab can be looked up by that path.
                        instantiatedPrefab.transform.parent = prefabHelper.transform;
                        prefabNameMap.Add(dependentPrefab, instantiatedPrefab.name);

                        instantiatedPrefab.name = dependentPrefab;//Save dependent prefab path as object name so it can be maped back to the original prefab asset
                    }
                }
            }

            GameObject prefab;

            try
            {
                // The helper is attached to the object only for the duration of CreatePrefab, and
                // the finally block destroys it so the scene object is left as it was even if
                // prefab creation throws.
                if (prefabHelper != null)
                {
                    prefabHelper.transform.parent = gameObject.transform;
                }

                // Default replace options create the prefab asset or replace one already at that
                // path.
                prefab = PrefabUtility.CreatePrefab(path, gameObject, ReplacePrefabOptions.Default);
            }
            finally
            {
                if (prefabHelper != null)
                {
                    GameObject.DestroyImmediate(prefabHelper);
                }
            }

            //Cleanup helper prefab
            var linkedPrefabs = new Dictionary<string, GameObject>();
            // The helper copy survives inside the prefab asset; its children are collected by
            // path-name and then given back their original instance names.
            var linkedPrefabObject = prefab.transform.Find("__mod-prefabs__");

            if (linkedPrefabObject != null)
            {
                // Names are collected in a first pass and changed in a second, so the enumeration
                // does not run while objects are being renamed.
                foreach (Transform linkedPrefab in linkedPrefabObject.transform)
                {
                    linkedPrefabs.Add(linkedPrefab.gameObject.name, linkedPrefab.gameObject);
                }

                foreach (var linkedPrefab in linkedPrefabs)
                {
                    linkedPrefab.Value.name = prefabNameMap[linkedPrefab.Key];
                }
            }

            try
            {
                // Plugins see the prefab before and after the export preprocessing, with the asset
                // database saved in between.
                _plugins.ForEach(x => x.OnBeforeGameObjectSaved(prefab));

                // The linked prefab copies are passed keyed by their original asset paths.
                ObjectExportHelper.PreprocessForExport(_modName, prefab, go => AssetDatabase.GetAssetPath(go), linkedPrefabs);

                AssetDatabase.SaveAssets();

                _plugins.ForEach(x => x.OnGameObjectSaved(prefab));
            }
            catch
            {
                // The partly processed prefab is removed so a broken object is not left in the mod
                // folder.
                if (prefab != null)
                {
                    AssetDatabase.DeleteAsset(path);
                }

                throw;
            }

            Debug.LogFormat("Game Object Saved: {0}", gameObject.name);
        }

        /// <summary>
        /// Rewraps every project assembly file found, either from Library/ScriptAssemblies when
        /// directory is null or empty, or from a built player's Managed folder. Missing or empty
        /// assemblies are skipped, and the list is sorted once if anything was produced.
        /// </summary>
        private void SaveProjectAssemblies(string directory)
        {
            var wasAdded = false;

            foreach (var assemblyName in ProjectAssemblies.ProjectAssemblyFileNames)
            {
                // With a directory given, file names are looked up directly in it, such as the
                // Managed folder filled by the player build or APK extraction.
                var assemblyFile = string.IsNullOrEmpty(directory) ? new FileInfo(Path.Combine(_projectDirectory, Path.Combine("Library/ScriptAssemblies/", assemblyName))) : new FileInfo(Path.Combine(directory, assemblyName));

                var modAssembly = SaveProjectAssembly(assemblyFile);

                if (modAssembly != null)
                {
                    wasAdded = true;

                    // An existing equal entry is kept, while the wrapped file on disk has already
                    // been overwritten.
                    if (!_assemblies.Contains(modAssembly.Value))
                    {
                        _assemblies.Add(modAssembly.Value);
                    }
                }
            }

            // Sorting is triggered even when every produced entry was already in the list.
            if (wasAdded)
            {
                SortModAssemblies();
            }
        }

        /// <summary>
        /// Reads a compiled project assembly with Cecil, renames it and its project references for
        /// this mod, and stores the result as a wrapped ".bytes" asset. Returns null when the file
        /// is missing or has no types, otherwise the entry for the new asset marked as a project
        /// assembly.
        /// </summary>
        private ModAssembly? SaveProjectAssembly(FileInfo assemblyFile)
        {
            if (!assemblyFile.Exists)
            {
                return null;
            }

            // The new name prefixes the file name with the friendly mod name and a dash; with a
            // friendly name "CoolMod", "Foo.dll" becomes "CoolMod-Foo.dll" and then "CoolMod-Foo"
            // without the extension.
            var newAssemblyName = Utilities.GetAssemblyFriendlyModName(_modName) + "-" + assemblyFile.Name;
            var newAssemblyNameWithoutExtension = newAssemblyName.Remove(newAssemblyName.Length - 4); //Assumes .dll extension on fileName

            // A new resolver per read gives Cecil access to UnityEngine while the assembly is
            // processed.
            var parameters = new ReaderParameters();
            parameters.AssemblyResolver = new CustomAssemblyResolver();

            var assemblyDef = AssemblyDefinition.ReadAssembly(assemblyFile.FullName, parameters);

            // Cecil lists the module's "<Module>" type, so this check depends on how
            // MainModule.Types is filled for the file.
            if (!assemblyDef.MainModule.Types.Any())
            {
                //Do not save empty assemblies
                return null;
            }

            //Rename assembly
            assemblyDef.Name.Name = newAssemblyNameWithoutExtension;
            // Both the assembly identity and the module name are set to the new name without
            // extension.
            assemblyDef.MainModule.Name = newAssemblyNameWithoutExtension;

            // References that IsProjectAssembly accepts are rewritten with GetModAssemblyName for
            // this mod.
            foreach (var reference in assemblyDef.MainModule.AssemblyReferences)
            {
                if (reference.Name.IsProjectAssembly())
                {
                    reference.Name = reference.Name.GetModAssemblyName(_modName);
                }
            }

            byte[] outAssemblyData;

            using (var ms = new MemoryStream())
            {
                // Symbols are written only when the module was read with them.
                assemblyDef.Write(ms, new WriterParameters { WriteSymbols = assemblyDef.MainModule.HasSymbols });
                outAssemblyData = ms.ToArray();
            }

            // This path is relative, so the write in SaveAssembly resolves it against the process
            // working directory.
            var tempTargetPath = Path.Combine("Assets/_ModAssets_/", newAssemblyName + ".bytes");
            SaveAssembly(tempTargetPath, outAssemblyData);

            return new ModAssembly(newAssemblyName, tempTargetPath, true);
        }

        /// <summary>
        /// Adds the selected assets, including the contents of selected folders, except scripts,
        /// prefabs and missing files; DLLs become wrapped assemblies. The asset list is then sorted
        /// and the manifest written.
        /// </summary>
        private void SaveSelectedAssets()
        {
            // DeepAssets expands folders to the assets they contain.
            var assetsToSave = Selection.GetFiltered(typeof(UnityEngine.Object), SelectionMode.DeepAssets).Select(x => AssetDatabase.GetAssetPath(x)).Distinct().Where(x => !string.IsNullOrEmpty(x) && !x.EndsWith(".cs", StringComparison.OrdinalIgnoreCase) && !x.EndsWith(".js", StringComparison.OrdinalIgnoreCase) && !x.EndsWith(".prefab", StringComparison.OrdinalIgnoreCase)).Where(x => File.Exists(Path.Combine(_projectDirectory, x))).ToList();

            foreach(var asset in assetsToSave)
            {
                // Same routing as SaveAsset: DLLs go through SaveAssetAssembly and other paths are
                // added once.
                if(asset.ToLower().EndsWith(".dll"))
                {
                    SaveAssetAssembly(asset);
                }
                else
                {
                    if(!_assets.Contains(asset))
                    {
                        _assets.Add(asset);
                    }
                }
            }

            // Sorting is by ordinal-insensitive default string order of the paths.
            _assets = _assets.OrderBy(x => x).ToList();

            WriteManifestFile();
        }

        /// <summary>
        /// Saves each selected scene object as a prefab and records it, then adds the assets all
        /// selected objects depend on and writes the manifest. Plugins can veto objects, rename
        /// them, change the save path or disable linked prefabs. Any exception is logged rather
        /// than thrown to the GUI.
        /// </summary>
        private void SaveSelectedSceneObjects()
        {
            try
            {
                var selectedObjects = Selection.transforms.Select(x => x.gameObject).ToList();

                if (selectedObjects.Count == 0)
                {
                    EditorUtility.DisplayDialog("No Objects Selected", "No objects were selected. Please select the scene objects to be saved and try again", "OK");
                    return;
                }

                // For each object, the first non-empty plugin name and path win over the object's
                // name and "Assets/_ModAssets_/<name>.prefab"; one DoNotSave drops the object, and
                // linked prefabs stay allowed only when every plugin option allows them, which is
                // also the case with no options.
                var gameObjectsToSave = selectedObjects.Select(x => new { gameObject = x, saveOptions = _plugins.Select(y => y.GetSaveOptions(x)).Where(y => y != null).ToList(), defaultName = x.name, defaultPath = "Assets/_ModAssets_/" + x.name + ".prefab" }).Where(x => !x.saveOptions.Any(y => y.DoNotSave)).Select(x => new
                {
                    OriginalObject = x.gameObject,
                    ModGameObject = new ModGameObject(
                        name: x.saveOptions.Select(y => y.GameObjectName).Where(y => !string.IsNullOrEmpty(y)).FirstOrDefault() ?? x.defaultName,
                        path: x.saveOptions.Select(y => y.SavePath).Where(y => !string.IsNullOrEmpty(y)).FirstOrDefault() ?? x.defaultPath
                        ),
                    AllowLinkedPrefabs = x.saveOptions.All(y => y.AllowLinkedPrefabs)
                }).ToList();

                // Names must be unique because they decide the default prefab paths and the
                // displayed entries; for example two objects named "Wing" would write the same
                // prefab.
                if (gameObjectsToSave.Count != gameObjectsToSave.Select(x => x.ModGameObject.Name).Distinct().Count())//Duplicates by name
                {
                    EditorUtility.DisplayDialog("Duplicate Object Names", "Some of the objects to save have duplicate names. Objects being saved must have unique names.", "OK");
                    return;
                }

                // Existing entries equal to a new one need confirmation before their prefabs are
                // replaced.
                if (gameObjectsToSave.Select(x => x.ModGameObject).Any(x => _gameObjects.Contains(x)))
                {
                    if (!EditorUtility.DisplayDialog("Overwrite Existing Objects?", "One or more game objects of the same name have already been saved. If you continue, these existing game objects will be overwritten.", "Overwrite and Continue", "Cancel"))
                    {
                        return;
                    }
                }

                foreach (var objectToSave in gameObjectsToSave)
                {
                    // Any plugin returning false skips the object, after the duplicate and
                    // overwrite checks already counted it.
                    if (_plugins.Any(x => !x.ShouldSaveGameObject(objectToSave.OriginalObject)))
                    {
                        continue;
                    }

                    SaveGameObject(objectToSave.OriginalObject, objectToSave.ModGameObject.Path, objectToSave.AllowLinkedPrefabs);

                    if(!_gameObjects.Contains(objectToSave.ModGameObject))
                    {
                        _gameObjects.Add(objectToSave.ModGameObject);
                    }
                }

                // The object list is kept sorted by name.
                _gameObjects = _gameObjects.OrderBy(x => x.Name).ToList();

                // Dependencies are collected from all selected objects, including those skipped
                // above.
                SaveAssets(selectedObjects);

                WriteManifestFile();
            }
            catch (Exception ex)
            {
                Debug.LogException(ex);
            }
        }

        /// <summary>
        /// Orders assemblies by where their name's ending matches in
        /// ProjectAssemblies.ProjectAssemblyNames, then by name. Names matching no entry get 0, the
        /// same rank as the first entry, so they sort among those alphabetically.
        /// </summary>
        private void SortModAssemblies()
        {
            // For example with project names [A, B], "Mod-B" ranks 1 and "Mod-A" and "Extra" both
            // rank 0, giving "Extra", "Mod-A", "Mod-B".
            _assemblies.Sort((x, y) =>
                        {
                            var xSortValue = 0;
                            var ySortValue = 0;

                            // When a name ends with several entries, the later index wins because
                            // the loop keeps overwriting the value.
                            for (var i = 0; i < ProjectAssemblies.ProjectAssemblyNames.Count; i++)
                            {
                                var assemblyName = ProjectAssemblies.ProjectAssemblyNames[i];

                                if (x.Name.EndsWith(assemblyName, StringComparison.OrdinalIgnoreCase))
                                {
                                    xSortValue = i;
                                }

                                if (y.Name.EndsWith(assemblyName, StringComparison.OrdinalIgnoreCase))
                                {
                                    ySortValue = i;
                                }
                            }

                            // Equal ranks fall back to culture-sensitive comparison of the names.
                            if(xSortValue == ySortValue)
                            {
                                return x.Name.CompareTo(y.Name);
                            }

                            return xSortValue.CompareTo(ySortValue);
                        });
        }

        /// <summary>
        /// Starts the mod: validates the name only, wraps the current compiled assemblies, notifies
        /// plugins and writes the first manifest, then switches to the in-work layout with the info
        /// sections collapsed.
        /// </summary>
        private void StartCreatingMod()
        {
            if (!ValidateModName())
            {
                return;
            }

            // Assemblies are added before the manifest write so the first manifest lists them.
            SaveProjectAssemblies(null);

            // Plugins receive the start event before the manifest is written, so their first
            // sections can include what they set up.
            _plugins.ForEach(x => x.OnModStarted(_modName, _modAuthor, _modVersionMajor, _modVersionMinor));

            // From here on a manifest exists, so reopening the window restores the mod in work.
            WriteManifestFile();

            _modInWork = true;

            _basicInfoSectionVisible = false;
            _steamSectionVisible = false;
        }

        /// <summary>
        /// Trims the author in place and rejects an empty value or any listed character; it also
        /// feeds the Android identifier.
        /// </summary>
        private bool ValidateAuthorName()
        {
            // A null author is treated as empty.
            _modAuthor = (_modAuthor ?? string.Empty).Trim();

            if (string.IsNullOrEmpty(_modAuthor))
            {
                EditorUtility.DisplayDialog("Invalid Author Name", "Please enter an author name before continuing", "OK");
                return false;
            }

            // These characters are refused in both author and mod names, since the names end up in
            // file and bundle paths.
            var invalidCharacters = new List<char> { '/', '\\', '?', ':', '&', '*', '"', '<', '>', '|', '#', '%' };
            if (_modAuthor.Any(c => invalidCharacters.Contains(c)))
            {
                EditorUtility.DisplayDialog("Invalid Author Name", "Author names must not contain any of the following characters: " + string.Join(", ", invalidCharacters.Select(x => x.ToString()).ToArray()), "OK");
                return false;
            }

            return true;
        }

        /// <summary>
        /// Trims the mod name in place and rejects an empty value or a listed character, showing a
        /// dialog and returning false.
        /// </summary>
        private bool ValidateModName()
        {
            _modName = (_modName ?? string.Empty).Trim();

            if (string.IsNullOrEmpty(_modName))
            {
                EditorUtility.DisplayDialog("Invalid Mod Name", "Please enter a mod name before continuing", "OK");
                return false;
            }

            var invalidCharacters = new List<char> { '/', '\\', '?', ':', '&', '*', '"', '<', '>', '|', '#', '%' };
            if (_modName.Any(c => invalidCharacters.Contains(c)))
            {
                EditorUtility.DisplayDialog("Invalid Mod Name", "Mod names must not contain any of the following characters: " + string.Join(", ", invalidCharacters.Select(x => x.ToString()).ToArray()), "OK");
                return false;
            }

            return true;
        }

        /// <summary>
        /// Checks the Steam title, description and preview image in that order and stops at the
        /// first problem with a dialog; each text is checked trimmed, but the fields themselves are
        /// not changed.
        /// </summary>
        private bool ValidateSteamInfo()
        {
            var titleString = (_steamTitle ?? string.Empty).Trim();

            if (string.IsNullOrEmpty(titleString))
            {
                EditorUtility.DisplayDialog("Invalid Steam Workshop Title", "Please enter the title of the mod on the Steam Workshop.", "OK");
                return false;
            }

            if (titleString.Length > 128) // limited to 128 ASCII characters
            {
                EditorUtility.DisplayDialog("Invalid Steam Workshop Title", "The title of the mod on the Steam Workshop cannot be more than 128 characters in length.", "OK");
                return false;
            }

            var descriptionString = (_steamDescription ?? string.Empty).Trim();

            if (string.IsNullOrEmpty(descriptionString))
            {
                EditorUtility.DisplayDialog("Invalid Steam Workshop Description", "Please enter the description of the mod on the Steam Workshop.", "OK");
                return false;
            }

            if (descriptionString.Length > 8000) // limited to 8000 ASCII characters
            {
                EditorUtility.DisplayDialog("Invalid Steam Workshop Description", "The description of the mod on the Steam Workshop cannot be more than 8000 characters in length.", "OK");
                return false;
            }

            var previewPathString = (_steamPreviewPath ?? string.Empty).Trim();

            if (string.IsNullOrEmpty(previewPathString))
            {
                EditorUtility.DisplayDialog("Invalid Steam Workshop Preview Image", "Please enter the path to an image to use for the preview/thumbnail image for the mod on the Steam Workshop.", "OK");
                return false;
            }

            // The existence and size checks use the untrimmed stored path combined with the
            // project directory.
            var fileInfo = new FileInfo(Path.Combine(_projectDirectory, _steamPreviewPath));

            if (!fileInfo.Exists)
            {
                EditorUtility.DisplayDialog("Invalid Steam Workshop Preview Image", string.Format("The preview image for the mod on the Steam Workshop could not be found at path: {0}", fileInfo.FullName), "OK");
                return false;
            }

            // 1048576 is 1024 × 1024 bytes; a file of exactly that size passes.
            if (fileInfo.Length > 1048576) //1MB - Steam upload limit
            {
                EditorUtility.DisplayDialog("Invalid Steam Workshop Preview Image", "The Steam Workshop preview image must be smaller than 1MB in size", "OK");
                return false;
            }

            return true;
        }

        /// <summary>
        /// Rejects negative major or minor numbers; zero is allowed, so 0.0 is a valid version.
        /// </summary>
        private bool ValidateVersionNumber()
        {
            if (_modVersionMajor < 0 || _modVersionMinor < 0)
            {
                EditorUtility.DisplayDialog("Invalid Mod Version", "The mod version major and minor components must each be an integer value greater than or equal to zero.", "OK");
                return false;
            }

            return true;
        }

        /// <summary>
        /// Writes the complete manifest from the current fields and lists, adds one section per
        /// plugin, saves it into the project and refreshes the asset database. Plugin update flags
        /// are cleared at the end so OnGUI does not write again on the next pass.
        /// </summary>
        private void WriteManifestFile()
        {
            // Null lists give empty GameObjects, Assets or Assemblies elements; lastUpdated holds
            // the current UTC time and apiVersion the core library's version.
            var manifestDocument = new XDocument(
                new XElement("ModManifest",
                    new XAttribute("buildID", _buildId),
                    new XElement("Mod",
                        new XAttribute("name", _modName),
                        new XAttribute("author", _modAuthor),
                        new XAttribute("versionMajor", _modVersionMajor),
                        new XAttribute("versionMinor", _modVersionMinor),
                        new XAttribute("lastUpdated", DateTime.UtcNow.ToString()),
                        new XAttribute("apiVersion", typeof(IModServiceProvider).Assembly.GetName().Version.ToString()),
                        new XAttribute("description", _modDescription),
                        new XElement("Steam",
                            new XAttribute("title", _steamTitle),
                            new XAttribute("visibility", _steamVisibility),
                            new XAttribute("previewPath", _steamPreviewPath),
                            new XAttribute("language", _steamLanguage),
                            new XAttribute("tags", _steamTags),
                            new XElement("description", _steamDescription)
                        ),
                        new XElement("GameObjects",
                            _gameObjects != null ? from x in _gameObjects
                                                   select new XElement("GameObject", new XAttribute("name", x.Name), new XAttribute("path", x.Path)) : null
                        ),
                        new XElement("Assets",
                            _assets != null ? from x in _assets
                                              select new XElement("Asset", new XAttribute("path", x)) : null
                        ),
                        new XElement("Assemblies",
                            _assemblies != null ? from x in _assemblies
                                                  select new XElement("Assembly", new XAttribute("name", x.Name), new XAttribute("path", x.Path), new XAttribute("isProjectAssembly", x.IsProjectAssembly)) : null
                        )
                    )
                )
            );

            //Allow plugins to write to manifest file
            var sections = new List<XElement>();

            // Every plugin gets its own section named by ManifestSectionName, stamped with the
            // plugin's API version before the plugin fills it in.
            foreach (var plugin in _plugins)
            {
                var section = new XElement(plugin.ManifestSectionName, new XAttribute("apiVersion", plugin.GetApiVersion().ToString()));

                plugin.SaveManifestData(section);

                sections.Add(section);
            }

            // The Sections element is only added when at least one plugin exists.
            if (sections.Count > 0)
            {
                var sectionsElement = new XElement("Sections", sections);
                manifestDocument.Element("ModManifest").Element("Mod").Add(sectionsElement);
            }

            // The manifest is saved at its fixed project path, which ReadManifestFile and ResetAll
            // use as well.
            manifestDocument.Save(Path.Combine(_projectDirectory, AssetPaths.ModManifestFile));

            // Refresh lets Unity import the changed manifest so it can be added to the bundle.
            AssetDatabase.Refresh();

            // Cleared after the write so the flag only reflects changes made since this save.
            _plugins.ForEach(x => x.ManifestNeedsUpdated = false);
        }
    }
}

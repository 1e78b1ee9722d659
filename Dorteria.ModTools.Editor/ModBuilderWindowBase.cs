/*
 * An editor window that collects a mod's metadata, assets and script assemblies into a
 * `ModDataBase` asset and builds them into a single mod file. The window starts in a naming state.
 * `StartCreatingMod` then switches it to an asset-collection state, where the selection, reset and
 * save buttons appear. Each button defers its work through `EditorApplication.delayCall`. A save
 * validates the data and asks for a target file. It then builds scripts and one asset bundle per
 * build target, with assembly copies and a manifest staged under `Assets/_ModAssets_/`. Last, it
 * concatenates the bundles behind a `ModHeader` and writes side files next to the result.
 * Subclasses supply the file extensions, API version and asset-list UI, and can hook into
 * initialization, reset, assembly scanning, manifest contents and the final copy.
 */
using System;
using System.Collections.Generic;
using Dorteria.ModTools.Core;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using Mono.Cecil;
using UnityEditor;
using UnityEditor.Compilation;
using UnityEditor.SceneManagement;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Dorteria.ModTools.Editor
{
    /// <summary>
    /// Generic over the concrete mod data type so each game-specific builder gets strongly typed
    /// access to its own fields through `Data`, while this base drives the shared build flow.
    /// </summary>
    public abstract class ModBuilderWindowBase<T> : EditorWindow
        where T : ModDataBase
    {
        /// <summary>
        /// Root folder for build output, relative to the project. Per-target bundles go in a
        /// subfolder named after the `BuildTarget`, and the combined mod file is written directly
        /// inside it.
        /// </summary>
        public const string AssetBundlesDirectory = "ModAssetBundles";
        private const string EditorScriptAssembliesDirectory = "Library/ScriptAssemblies/";
        /// <summary>
        /// Compared with `Application.unityVersion` by exact string equality, so any other patch or
        /// suffix sets `_wrongUnityVersion`.
        /// </summary>
        private const string RequiredUnityVersion = "2019.2.3f1";
        /// <summary>
        /// Output folder passed to the script build; project assemblies are looked up here by file
        /// name after each build.
        /// </summary>
        private const string ScriptBuildDirectory = "Temp/ModAssemblies";

        /// <summary>
        /// Static, so `RepaintWindow` needs no window instance. Being a static field of a generic
        /// class, each closed type `T` has its own flag.
        /// </summary>
        private static bool _windowNeedsRepainted;

        private string _currentSaveDirectory;
        private bool _basicInfoSectionVisible = true;
        private Vector2 _mainWindowScrollPosition;
        /// <summary>
        /// Regenerated at the start of every save, then written into the manifest's `buildID`
        /// attribute and, for the Steam target, into the `.SteamWorkshop` side file, so both carry
        /// the same id.
        /// </summary>
        private Guid _buildId = Guid.NewGuid();

        /// <summary>
        /// False while the window only shows name and basic info; true once the mod name validates,
        /// which unlocks the asset lists and save buttons and locks the name field.
        /// </summary>
        private bool _modInWork;
        private bool _steamSectionVisible = true;
        private bool _wrongUnityVersion;

        protected ModBuilderWindowBase()
        {
            titleContent = new GUIContent("Mod Builder");
        }

        /// <summary>
        /// Reads through `Data`, which is only assigned by `Initialize`, so this is usable only
        /// after the window has been enabled.
        /// </summary>
        public string ModName => Data.Name;

        protected T Data { get; private set; }

        protected ModDataBase.SerializedPropertiesBase DataProps { get; private set; }

        protected SerializedObject SerializedData { get; private set; }

        protected abstract string ModFileExtensionAndroid { get; }

        protected abstract string ModFileExtensionStandalone { get; }

        protected abstract Version GetApiVersion();

        protected abstract void OnGUIAssetLists();

        public static void RepaintWindow()
        {
            _windowNeedsRepainted = true;
        }

        /// <summary>
        /// Builds the asset list for the bundle. Prefabs and other assets that are null (for
        /// example deleted) are skipped, and each assembly name is mapped to its staged copy, e.g.
        /// `Foo.dll` becomes `Assets/_ModAssets_/Foo.dll.bytes`, matching the path `SaveAssembly`
        /// writes.
        /// </summary>
        protected virtual List<string> GetModAssetPaths()
        {
            var modAssetPaths = new List<string>();

            modAssetPaths.AddRange(Data.Prefabs.Where(x => x != null).Select(AssetDatabase.GetAssetPath));

            modAssetPaths.AddRange(Data.OtherAssets.Where(x => x != null).Select(AssetDatabase.GetAssetPath));

            modAssetPaths.AddRange(Data.Assemblies.Select(x => Path.Combine("Assets/_ModAssets_/", x + ".bytes")));

            return modAssetPaths;
        }

        /// <summary>
        /// Collects DLLs that the player assemblies reference from inside `Assets/`, excluding
        /// anything under `Assets/ModTools`.
        /// </summary>
        protected List<string> GetPrecompiledAssemblies()
        {
            var assemblies = CompilationPipeline.GetAssemblies(AssembliesType.Player);
            var assemblyNames = new HashSet<string>();
            var assemblyFilePaths = new List<string>();

            foreach (var assembly in assemblies)
            {
                // only take the project's precompiled assemblies and ignore the mod tools assemblies
                foreach (var precompiledAssemblyPath in assembly.compiledAssemblyReferences)
                {
                    // Ordinal prefix checks on the Unity-style relative path. Engine and package
                    // references do not start with `Assets/` and are left out.
                    if (precompiledAssemblyPath.StartsWith("Assets/", StringComparison.Ordinal) &&
                        !precompiledAssemblyPath.StartsWith("Assets/ModTools", StringComparison.Ordinal))
                    {
                        // The key keeps the leading slash, e.g. `Assets/Plugins/Foo.dll` gives
                        // `/Foo.dll`, so two DLLs with the same file name in different folders
                        // count as duplicates and only the first path seen is kept.
                        var assemblyName = precompiledAssemblyPath.Substring(precompiledAssemblyPath.LastIndexOf('/'));
                        if (!assemblyNames.Contains(assemblyName))
                        {
                            assemblyNames.Add(assemblyName);
                            assemblyFilePaths.Add(precompiledAssemblyPath);
                        }
                    }
                }
            }
            
            // The collected paths are passed through `MonoCecilTools.DetermineLoadOrder` and its
            // result is returned, so callers get that helper's ordering rather than the discovery
            // order above.
            var sortedAssemblies = MonoCecilTools.DetermineLoadOrder(assemblyFilePaths);

            return sortedAssemblies;
        }

        /// <summary>
        /// Returns bare file names, not paths. Callers combine them with whichever directory holds
        /// the built assemblies (the editor script folder or the temp build folder).
        /// </summary>
        protected List<string> GetProjectAssemblies() => ProjectAssemblies.ProjectAssemblyFileNames.ToList();

        /// <summary>
        /// Called once per save after validation, the file dialog and the version warning, just
        /// before the build id is renewed and bundles are built.
        /// </summary>
        protected virtual void OnCompleteAndSaveStarted()
        {
        }

        protected virtual void OnGUI()
        {
            // Pulls the asset's current values into the serialized copy so edits made elsewhere
            // show up. The matching `ApplyModifiedProperties` at the end writes field changes
            // back.
            SerializedData.Update();

            EditorGUILayout.Separator();
            _mainWindowScrollPosition =
                EditorGUILayout.BeginScrollView(_mainWindowScrollPosition);

            // The name is locked while a mod is in work because it also drives the root assembly
            // name, the bundle name and the output file names.
            EditorGUI.BeginDisabledGroup(_modInWork);
            
            EditorGUILayout.PropertyField(DataProps.Name);
            
            EditorGUI.EndDisabledGroup();

            var basicInfoContent = new GUIContent("Basic Mod Info",
                "Some basic information about the mod.");
            // The assignment inside the condition stores the foldout state so it persists across
            // repaints.
            if (_basicInfoSectionVisible = EditorGUILayout.Foldout(_basicInfoSectionVisible, basicInfoContent))
            {
                EditorGUILayout.PropertyField(DataProps.Author);

                EditorGUILayout.BeginHorizontal();
                EditorGUILayout.PrefixLabel(new GUIContent("Version Number", "The version number for the mod."));
                EditorGUILayout.PropertyField(DataProps.VersionMajor, GUIContent.none);
                EditorGUILayout.LabelField(".", GUILayout.Width(10));
                EditorGUILayout.PropertyField(DataProps.VersionMinor, GUIContent.none);
                EditorGUILayout.EndHorizontal();

                EditorGUILayout.PropertyField(DataProps.LoadPriority);

                EditorGUILayout.PropertyField(DataProps.Description);
            }

            EditorGUILayout.Separator();

            // Two layouts: before the mod is started only the start button shows; afterwards the
            // subclass asset lists and all build controls are drawn.
            if (!_modInWork)
            {
                EditorGUILayout.Separator();
                
                GUILayout.BeginHorizontal();
                GUILayout.FlexibleSpace();
                if (GUILayout.Button("Start Creating Mod", GUILayout.Width(230)))
                {
                    // The action runs through `delayCall` so that dialogs, asset database changes
                    // and builds happen after this GUI pass instead of in the middle of its layout
                    // groups. The other buttons follow the same pattern.
                    EditorApplication.delayCall += StartCreatingMod;
                }

                GUILayout.FlexibleSpace();
                GUILayout.EndHorizontal();

                EditorGUILayout.Separator();
            }
            else
            {
                EditorGUILayout.Separator();

                OnGUIAssetLists();

                EditorGUILayout.Separator();

                // Enabled only while at least one asset is selected in the Project window;
                // `OnSelectionChange` repaints so this state follows the selection.
                EditorGUI.BeginDisabledGroup(!IsSaveSelectedAssetsEnabled());
                EditorGUILayout.BeginHorizontal();
                GUILayout.FlexibleSpace();
                var saveSelectedAssetsContent = new GUIContent("Save Selected Assets",
                    "Saves the selected assets for use in the mod. Saving an asset will automatically include all of " +
                    "the asset's dependencies when building the mod.");
                if (GUILayout.Button(saveSelectedAssetsContent, GUILayout.Width(230)))
                {
                    EditorApplication.delayCall += SaveSelectedAssets;
                }

                GUILayout.FlexibleSpace();
                GUILayout.EndHorizontal();
                EditorGUI.EndDisabledGroup();

                EditorGUILayout.BeginHorizontal();
                GUILayout.FlexibleSpace();
                var resetAllContent = new GUIContent("Reset All",
                    "Resets everything and starts over. All work on the mod will be lost.");
                if (GUILayout.Button(resetAllContent, GUILayout.Width(230)))
                {
                    EditorApplication.delayCall += ResetAll;
                }

                GUILayout.FlexibleSpace();
                GUILayout.EndHorizontal();

                EditorGUILayout.Separator();

                EditorGUILayout.BeginHorizontal();
                GUILayout.FlexibleSpace();
                var saveModDebugContent = new GUIContent("Save Mod (Debug)",
                    "Creates a debug build of a mod file that is loadable by the game on the current platform.");
                if (GUILayout.Button(saveModDebugContent, GUILayout.Width(230)))
                {
                    EditorApplication.delayCall += () =>
                    {
                        // Maps the editor's active build target to a single mod platform for a
                        // debug build. Both 32- and 64-bit Windows targets map to `Windows`, which
                        // builds only the 64-bit bundle.
                        switch (EditorUserBuildSettings.activeBuildTarget)
                        {
                            case BuildTarget.StandaloneWindows:
                            case BuildTarget.StandaloneWindows64:
                                CompleteAndSaveMod(ModTargetPlatform.Windows, true);
                                break;
                            case BuildTarget.StandaloneOSX:
                                CompleteAndSaveMod(ModTargetPlatform.MacOS, true);
                                break;
                            case BuildTarget.StandaloneLinux64:
                                CompleteAndSaveMod(ModTargetPlatform.Linux, true);
                                break;
                            case BuildTarget.Android:
                                CompleteAndSaveMod(ModTargetPlatform.Android, true);
                                break;
                            default:
                                Debug.LogError($"Build target '{EditorUserBuildSettings.activeBuildTarget}' is not supported.");
                                break;
                        }
                    };
                }

                GUILayout.FlexibleSpace();
                GUILayout.EndHorizontal();

                // Set when either the Windows and Mac pair or Android build support is missing.
                // The red labels below are chosen only by which of the Windows and Mac modules are
                // absent.
                var missingBuildSupport = false;

                // The release build targets both Windows64 and OSX, so its button is offered only
                // when both modules are installed.
                if (UnityEditorModules.IsWindowsInstalled && UnityEditorModules.IsMacOSInstalled)
                {
                    EditorGUILayout.BeginHorizontal();
                    GUILayout.FlexibleSpace();
                    var saveModContent = new GUIContent("Save Mod (Windows/MacOS)",
                        "Completes the mod by creating a release version of a mod file that is loadable by the game.");
                    if (GUILayout.Button(saveModContent, GUILayout.Width(230)))
                    {
                        EditorApplication.delayCall += () => { CompleteAndSaveMod(ModTargetPlatform.Standalone, false); };
                    }

                    GUILayout.FlexibleSpace();
                    GUILayout.EndHorizontal();
                }
                else
                {
                    missingBuildSupport = true;
                }

                if (!UnityEditorModules.IsAndroidInstalled)
                {
                    missingBuildSupport = true;
                }

                EditorGUILayout.Separator();

                if (missingBuildSupport)
                {
                    var textStyle = new GUIStyle {richText = true, wordWrap = true, padding = new RectOffset(10, 10, 4, 4)};
                    if (!UnityEditorModules.IsWindowsInstalled && !UnityEditorModules.IsMacOSInstalled)
                    {
                        EditorGUILayout.LabelField(
                            new GUIContent("<color=red>Windows Build Support (Mono) and Mac Build Support (Mono) must be installed " +
                                           "to build mods for Windows, MacOS, and Steam.</color>"), textStyle);
                    }
                    else if (!UnityEditorModules.IsWindowsInstalled)
                    {
                        EditorGUILayout.LabelField(
                            new GUIContent("<color=red>Windows Build Support (Mono) must be installed " +
                                           "to build mods for Windows, MacOS, and Steam.</color>"), textStyle);
                    }
                    else if (!UnityEditorModules.IsMacOSInstalled)
                    {
                        EditorGUILayout.LabelField(
                            new GUIContent("<color=red>Mac Build Support (Mono) must be installed " +
                                           "to build mods for Windows, MacOS, and Steam.</color>"), textStyle);
                    }
                }

                EditorGUILayout.Separator();

                if (_wrongUnityVersion)
                {
                    // Shown on every GUI pass in work mode. `CompleteAndSaveMod` also shows a
                    // dialog for the same condition but still continues the build.
                    var textStyle = new GUIStyle {richText = true, wordWrap = true, padding = new RectOffset(10, 10, 4, 4)};
                    var text = string.Format(
                        $"<color=red>Wrong Unity Version!  Mods should be built with version '{RequiredUnityVersion}' of the Unity editor. " +
                        $"You are currently using version '{Application.unityVersion}'. Mods built with this version may fail to load or not work as expected.</color>");
                    EditorGUILayout.LabelField(new GUIContent(text), textStyle);
                }
            }

            EditorGUILayout.EndScrollView();

            SerializedData.ApplyModifiedProperties();
        }

        /// <summary>
        /// Runs during `Initialize` after the staging folder is cleaned and before the assembly
        /// scan, so subclasses can prepare state the scan relies on.
        /// </summary>
        protected virtual void OnInitialize()
        {
            // to be implemented by the derived mod builder
        }

        /// <summary>
        /// Runs last in `Initialize`, after the assembly list is refreshed and the foldout states
        /// are reset.
        /// </summary>
        protected virtual void OnInitializeComplete()
        {
            // to be implemented by the derived mod builder
        }

        /// <summary>
        /// Runs after the root assembly definition is updated and assemblies are scanned, but
        /// before `_modInWork` is set to true.
        /// </summary>
        protected virtual void OnModStarted()
        {
            // to be implemented by the derived mod builder
        }

        /// <summary>
        /// Runs after the user confirms the reset and before the mod data asset is deleted, so
        /// `Data` still holds the old values.
        /// </summary>
        protected virtual void OnResetMod()
        {
            // to be implemented by the derived mod builder
        }

        /// <summary>
        /// Returning false skips copying that DLL into the bundle. The flag tells whether the path
        /// is a precompiled `Assets/` DLL (true) or a freshly built project assembly (false).
        /// </summary>
        protected virtual bool OnSaveProjectAssembly(string path, bool precompiled) => true;

        /// <summary>
        /// Prefab assets go to `Prefabs`, everything else to `OtherAssets`. `Contains` keeps each
        /// list free of duplicates when the same asset is saved twice.
        /// </summary>
        protected virtual void SaveAsset(Object asset)
        {
            if (PrefabUtility.IsPartOfPrefabAsset(asset))
            {
                var prefab = (GameObject) asset;
                if (!Data.Prefabs.Contains(prefab))
                {
                    Data.Prefabs.Add(prefab);
                }

                return;
            }

            if (!Data.OtherAssets.Contains(asset))
            {
                Data.OtherAssets.Add(asset);
            }
        }

        /// <summary>
        /// Overwrites any existing file at the user's chosen path with the combined mod file built
        /// under `ModAssetBundles`.
        /// </summary>
        protected virtual void SaveMod(string assetBundlePath, string targetPath, ModTargetPlatform targetPlatform)
        {
            File.Copy(assetBundlePath, targetPath, true);
        }

        /// <summary>
        /// Hands each assembly returned by `ProjectAssemblies.GetAssemblies` to `ScanAssembly`,
        /// whose default does nothing, so a subclass overrides either method to inspect mod code.
        /// </summary>
        protected virtual void ScanAssemblies(List<string> assemblyPaths)
        {
            foreach (var assembly in ProjectAssemblies.GetAssemblies())
            {
                ScanAssembly(assembly);
            }
        }

        /// <summary>
        /// Scans the specified assembly.
        /// </summary>
        /// <param name="assembly">The assembly to scan.</param>
        protected virtual void ScanAssembly(Assembly assembly)
        {
            // default implementation will do nothing
        }

        /// <summary>
        /// Expects the `ModManifest/Mod` structure built by `WriteManifestFile`. Null entries, and
        /// assets whose path comes back blank, are dropped before they become `path` attributes.
        /// </summary>
        protected virtual void UpdateManifestXml(XDocument xml)
        {
            var modNode = xml.Root.Element("Mod");

            var assemblies = Data
                .Assemblies
                .Select(x => x == null ? null : Path.Combine("Assets/_ModAssets_/", x + ".bytes"))
                .Where(x => !string.IsNullOrWhiteSpace(x))
                .ToList();

            var prefabs = Data.Prefabs
                .Select(x => x == null ? null : AssetDatabase.GetAssetPath(x))
                .Where(x => !string.IsNullOrWhiteSpace(x))
                .ToList();

            var otherAssets = Data.OtherAssets
                .Select(x => x == null ? null : AssetDatabase.GetAssetPath(x))
                .Where(x => !string.IsNullOrWhiteSpace(x))
                .ToList();

            // The material map covers every material the asset database finds in the project, not
            // only those saved into the mod. Entries are keyed by material name.
            var materialsNode = new XElement("MaterialShaderMap",
                GetMaterialShaderMap()
                    .Select(x => new XElement("Material", 
                        new XAttribute("name", x.Key), 
                        new XAttribute("shader", x.Value))));

            var assembliesNode = new XElement("Assemblies",
                assemblies.Select(x => new XElement("Assembly", 
                    new XAttribute("path", x))));

            var prefabsNode = new XElement("Prefabs",
                prefabs.Select(x => new XElement("Prefab", 
                    new XAttribute("path", x))));

            var otherAssetsNodes = new XElement("OtherAssets",
                otherAssets.Select(x => new XElement("Asset", 
                    new XAttribute("path", x))));

            modNode.Add(materialsNode);
            modNode.Add(assembliesNode);
            modNode.Add(prefabsNode);
            modNode.Add(otherAssetsNodes);
        }

        /// <summary>
        /// Builds one uncompressed bundle for a single target: it compiles scripts, stages assembly
        /// copies and the manifest, and builds the bundle. It returns the expected bundle file.
        /// </summary>
        private FileInfo BuildAssetBundle(BuildTarget buildTarget, bool debugBuild)
        {
            try
            {
                // Staging folder for `.bytes` assembly copies; it must exist before
                // `SaveProjectAssemblies` writes into it.
                if (!Directory.Exists("Assets/_ModAssets_/"))
                {
                    Directory.CreateDirectory("Assets/_ModAssets_/");
                }

                // Script build and assembly staging must come first: the manifest's `Assemblies`
                // list and `GetModAssetPaths` both read `Data.Assemblies`, which this call
                // refreshes.
                SaveProjectAssemblies(buildTarget, debugBuild);

                // this will add the manifest file asset with all the data
                WriteManifestFile();

                // refresh the asset database synchronously to avoid null exceptions in the subsequent code;
                // WriteManifestFile updates the asset database, but building the asset bundle below may begin before
                // the manifest file is available in the asset database, leading to the manifest file not being included
                AssetDatabase.Refresh();

                // For example, target `StandaloneOSX` and mod `MyMod` give
                // `ModAssetBundles/StandaloneOSX/MyMod`. The bundle is built into that folder
                // under the same name.
                var targetFile = new FileInfo(Path.Combine(AssetBundlesDirectory, buildTarget.ToString(), Data.Name));
                
                if (!targetFile.Directory.Exists)
                {
                    targetFile.Directory.Create();
                }

                // The manifest asset is appended after the collected paths so it is always packed
                // into the bundle.
                var modAssetPaths = GetModAssetPaths();
                // add the manifest file
                modAssetPaths.Add(AssetPaths.ModManifestFile);

                // Force-rebuild avoids reusing a bundle left from an earlier build with the same
                // name; uncompressed bundles are written as-is.
                var assetBundleBuildOptions = BuildAssetBundleOptions.ForceRebuildAssetBundle |
                                              BuildAssetBundleOptions.UncompressedAssetBundle;
                var assetBundleBuilds = new[]
                {
                    new AssetBundleBuild
                    {
                        assetBundleName = Data.Name,
                        assetNames = modAssetPaths.ToArray()
                    }
                };
                BuildPipeline.BuildAssetBundles(targetFile.Directory.FullName, assetBundleBuilds, assetBundleBuildOptions, buildTarget);

                // Refreshes the cached file info so `Exists` reflects whether the build actually
                // wrote the file.
                targetFile.Refresh();

                return targetFile;
            }
            finally
            {
                // Runs even when the script build or bundle build throws, so staged assembly
                // copies never stay in the project between builds.
                CleanModAssetsFolder();
            }
        }

        /// <summary>
        /// Builds a bundle for each target in order and writes them into one file at `targetPath`.
        /// Returns false without writing that file as soon as any target's bundle is missing.
        /// </summary>
        private bool BuildAssetBundles(string targetPath, BuildTarget[] buildTargets, bool debugBuild)
        {
            var buildAssetBundleByBuildTarget = new Dictionary<BuildTarget, FileInfo>();

            foreach (var buildTarget in buildTargets)
            {
                Debug.Log($"Creating asset bundle for '{buildTarget}'");
                var buildAssetBundleFile = BuildAssetBundle(buildTarget, debugBuild);
                // A failed bundle build returns without throwing and writes no file, so a target
                // whose bundle is missing stops the loop.
                if (buildAssetBundleFile == null || !buildAssetBundleFile.Exists)
                {
                    return false;
                }

                buildAssetBundleByBuildTarget[buildTarget] = buildAssetBundleFile;
            }

            // Only these four targets are read back. Any target not built leaves its slot null,
            // and `ModHeader` receives the nulls.
            var windowsFile = buildAssetBundleByBuildTarget.TryGetValue(BuildTarget.StandaloneWindows64, out var winFile)
                ? winFile : null;
            var macFile = buildAssetBundleByBuildTarget.TryGetValue(BuildTarget.StandaloneOSX, out var macFileLocal)
                ? macFileLocal : null;
            var linuxFile = buildAssetBundleByBuildTarget.TryGetValue(BuildTarget.StandaloneLinux64, out var linuxFileLocal)
                ? linuxFileLocal : null;
            var androidFile = buildAssetBundleByBuildTarget.TryGetValue(BuildTarget.Android, out var androidFileLocal)
                ? androidFileLocal : null;

            var modHeader = new ModHeader(windowsFile, macFile, linuxFile, androidFile);

            // Null or missing files are skipped, so a Windows-and-Mac build writes the header
            // followed by just those two bundles.
            var appendFile = new Action<Stream, FileInfo>((stream, file) => 
            {
                if (file != null && file.Exists)
                {
                    using (var fileStream = File.OpenRead(file.FullName))
                    {
                        fileStream.CopyTo(stream);
                    }
                }
            });
            
            // Layout of the combined file: the header first, then whole bundle contents in the
            // fixed order Windows, Mac, Linux, Android.
            using (var fileStream = File.Create(targetPath))
            {
                modHeader.Write(fileStream);
                appendFile(fileStream, windowsFile);
                appendFile(fileStream, macFile);
                appendFile(fileStream, linuxFile);
                appendFile(fileStream, androidFile);
            }

            return true;
        }

        /// <summary>
        /// Deletes the staging folder and its `.meta` file. Failures are logged rather than
        /// rethrown, so cleanup never hides the original error from the `finally` in
        /// `BuildAssetBundle`.
        /// </summary>
        private void CleanModAssetsFolder()
        {
            try
            {
                if (!Directory.Exists("Assets/_ModAssets_/"))
                {
                    return;
                }

                var files = Directory.GetFiles("Assets/_ModAssets_/", "*", SearchOption.AllDirectories);
                foreach (var file in files)
                {
                    File.Delete(file);
                }

                Directory.Delete("Assets/_ModAssets_/", true);
                // Trimming the slash turns `Assets/_ModAssets_/` into `Assets/_ModAssets_.meta`,
                // the sidecar Unity keeps for the folder.
                File.Delete("Assets/_ModAssets_/".TrimEnd('/') + ".meta");
            }
            catch (Exception e)
            {
                Debug.LogException(e);
                Debug.LogError("An error occurred cleaning up the 'Assets/_ModAssets_/' directory.");
            }

            // Runs whether or not cleanup failed and whether or not the folder existed, so the
            // asset database drops its entries for removed files.
            AssetDatabase.Refresh();
        }

        /// <summary>
        /// Full save flow: validate, choose a path, build bundles for the platform's targets, copy
        /// the result and write the side files. Any validation failure, cancelled dialog or failed
        /// bundle returns without writing the target.
        /// </summary>
        private void CompleteAndSaveMod(ModTargetPlatform targetPlatform, bool debugBuild)
        {
            // Writes pending asset edits to disk first so the build and the manifest see current
            // data.
            AssetDatabase.SaveAssets();

            // Short-circuits on the first failing check. Steam info is validated only for the
            // Steam target.
            if (!Data.ValidateModName(false) || !Data.ValidateAuthorName() ||
                !Data.ValidateVersionNumber())
            {
                return;
            }

            if (targetPlatform == ModTargetPlatform.Steam)
            {
                if (!Data.ValidateSteamInfo())
                {
                    return;
                }
            }

            // attempt to go to the game's mods directory right away
            if (string.IsNullOrEmpty(_currentSaveDirectory) && Application.platform == RuntimePlatform.WindowsEditor)
            {
                // On the Windows editor only, and only if no folder was chosen yet this session,
                // the dialog starts in a per-user LocalLow mods folder when that folder exists.
                var directory = new DirectoryInfo(
                    Environment.ExpandEnvironmentVariables(@"%userprofile%\appdata\locallow\Dorteria\SimpleRockets 2\Mods"));
                if (directory.Exists)
                {
                    _currentSaveDirectory = directory.FullName;
                }
            }

            var targetFileExtension = GetModFileExtension(targetPlatform);
            // The default file name is built from the mod name and the platform's extension, e.g.
            // `MyMod.ext`. An empty result means the user cancelled.
            var targetPath = EditorUtility.SaveFilePanel("Save Mod", _currentSaveDirectory, $"{Data.Name}.{targetFileExtension}",
                targetFileExtension);
            if (string.IsNullOrEmpty(targetPath))
            {
                return;
            }

            var file = new FileInfo(targetPath);
            // Remembered so the next save dialog opens in the same folder.
            _currentSaveDirectory = file.Directory.FullName;

            if (_wrongUnityVersion)
            {
                var message = string.Format(
                    $"Mods should be built with version '{RequiredUnityVersion}' of the Unity editor. " +
                    $"You are currently using version '{Application.unityVersion}'. Mods built with this version may fail to load or not work as expected.");
                EditorUtility.DisplayDialog("Unsupported Unity Version", message, "Ok");
            }

            OnCompleteAndSaveStarted();

            // A fresh id is taken before any bundle is built, so every bundle from this save
            // embeds the same manifest `buildID`.
            _buildId = Guid.NewGuid();

            // build the asset bundle(s)
            BuildTarget[] buildTargets;
            // Standalone and Steam produce a two-bundle file, Windows64 plus OSX. Single-platform
            // choices build one bundle.
            switch (targetPlatform)
            {
                case ModTargetPlatform.Windows:
                    buildTargets = new[] {BuildTarget.StandaloneWindows64};
                    break;
                case ModTargetPlatform.MacOS:
                    buildTargets = new[] {BuildTarget.StandaloneOSX};
                    break;
                case ModTargetPlatform.Linux:
                    buildTargets = new[] {BuildTarget.StandaloneLinux64};
                    break;
                case ModTargetPlatform.Android:
                    buildTargets = new[] {BuildTarget.Android};
                    break;
                case ModTargetPlatform.Standalone:
                case ModTargetPlatform.Steam:
                    buildTargets = new[] {BuildTarget.StandaloneWindows64, BuildTarget.StandaloneOSX};
                    break;
                default:
                    throw new NotSupportedException($"Mod target platform not supported: '{targetPlatform}'");
            }

            Debug.LogFormat("Saving mod ({1}): {0}", targetPath, DateTime.Now.ToLongTimeString());

            // Intermediate combined file, e.g. `ModAssetBundles/MyMod.ext`. `SaveMod` then copies
            // it to the chosen path.
            var assetBundlePath = Path.Combine(AssetBundlesDirectory, Data.Name + "." + targetFileExtension);
            var buildSuccess = BuildAssetBundles(assetBundlePath, buildTargets, debugBuild);
            if (!buildSuccess)
            {
                return;
            }

            SaveMod(assetBundlePath, targetPath, targetPlatform);

            if (targetPlatform == ModTargetPlatform.Steam)
            {
                // The side file holds the same build id that went into the manifest.
                File.WriteAllText(targetPath + ".SteamWorkshop", _buildId.ToString());

                var previewImageFile = new FileInfo(Data.SteamPreviewPath.Trim());
                var previewDestFile = new FileInfo(targetPath + ".PreviewImage");
                if (!previewImageFile.Exists)
                {
                    EditorUtility.DisplayDialog("File Not Found",
                        "The Steam Workshop preview image file could not be found at path: " + previewImageFile.FullName, "OK");
                    // When the preview image is missing, an empty placeholder is still created at
                    // the destination, so the `.PreviewImage` file always exists after a Steam
                    // save.
                    File.Create(previewDestFile.FullName).Dispose();
                }
                else
                {
                    previewImageFile.CopyTo(previewDestFile.FullName, true);
                }
            }

            // info file, used to simplify searching in the mods folder
            var infoFileExtension = GetModFileExtension(ModTargetPlatform.Standalone) + "-info";
            // Replaces everything after the last dot with the info extension. For example, with
            // the standalone extension `ext`, `Mods/MyMod.ext` becomes `Mods/MyMod.ext-info`
            // holding the mod name. The standalone extension is used even for Android saves.
            var infoFilename = targetPath.Remove(targetPath.LastIndexOf('.') + 1) + infoFileExtension;
            File.WriteAllText(infoFilename, Data.Name);

            Debug.LogFormat("Mod Saved ({1}): {0}", targetPath, DateTime.Now.ToLongTimeString());
        }

        /// <summary>
        /// Writes a minimal asmdef containing only the name, at `Assets/&lt;rootName&gt;.asmdef`.
        /// The refresh makes Unity import it before scripts are built.
        /// </summary>
        private void CreateRootAssemblyDefinition()
        {
            var assemblyName = GetModRootAssemblyName();
            var assemblyDefinitionPath = Path.Combine("Assets/", $"{assemblyName}.asmdef");

            // create a root assembly definition since none exists
            Debug.Log($"Creating root assembly definition: {assemblyDefinitionPath}");
            File.WriteAllText(assemblyDefinitionPath, "{\r\n" +
                                                      $"\t\"name\": \"{assemblyName}\"" +
                                                      "\r\n}\r\n");

            AssetDatabase.Refresh();
        }

        /// <summary>
        /// Taken from the assembly that defines `Project`, and written to the manifest as
        /// `apiVersionCommon` beside the subclass's `GetApiVersion`.
        /// </summary>
        private Version GetApiVersionCommon()
        {
            return typeof(Project).Assembly.GetName().Version;
        }

        /// <summary>
        /// Loads every material asset in the project. Materials sharing a name collapse into one
        /// entry, and the one found last by `FindAssets` wins.
        /// </summary>
        private Dictionary<string, string> GetMaterialShaderMap()
        {
            var materialGuids = AssetDatabase.FindAssets("t:Material");
            var materialShaderMap = new Dictionary<string, string>();
            foreach (var guid in materialGuids)
            {
                var assetPath = AssetDatabase.GUIDToAssetPath(guid);
                var material = AssetDatabase.LoadAssetAtPath<Material>(assetPath);
                if (material != null && material.shader != null)
                {
                    materialShaderMap[material.name] = material.shader.name;
                }
            }
            return materialShaderMap;
        }

        /// <summary>
        /// Subclasses may return null for either extension; `mod` is used then and for any platform
        /// not listed.
        /// </summary>
        private string GetModFileExtension(ModTargetPlatform targetPlatform)
        {
            const string fallbackExtension = "mod";

            switch (targetPlatform)
            {
                case ModTargetPlatform.Android:
                    return ModFileExtensionAndroid ?? fallbackExtension;

                case ModTargetPlatform.Windows:
                case ModTargetPlatform.MacOS:
                case ModTargetPlatform.Linux:
                case ModTargetPlatform.Standalone:
                case ModTargetPlatform.Steam:
                    return ModFileExtensionStandalone ?? fallbackExtension;

                default:
                    return fallbackExtension;
            }
        }

        private string GetModRootAssemblyName()
        {
            // Splitting on invalid file-name characters and rejoining removes them, e.g. `My/Mod`
            // becomes `MyMod`. The same name is used for the asmdef file and its `name` field.
            return string.Concat(Data.Name.Split(Path.GetInvalidFileNameChars()));
        }

        /// <summary>
        /// Loads `Assets/ModData.asset`, or creates and reloads it, then rebuilds the serialized
        /// wrappers and UI state. Called on enable and after a reset.
        /// </summary>
        private void Initialize()
        {
            Data = AssetDatabase.LoadAssetAtPath<T>("Assets/ModData.asset");
            if (Data == null)
            {
                var modData = CreateInstance<T>();
                // Hidden from the Inspector so the data is edited through this window only.
                modData.hideFlags = HideFlags.HideInInspector;
                AssetDatabase.CreateAsset(modData, "Assets/ModData.asset");
                AssetDatabase.SaveAssets();
                Data = AssetDatabase.LoadAssetAtPath<T>("Assets/ModData.asset");
                if (Data == null)
                {
                    throw new Exception("Unable to create the mod data asset!");
                }
            }

            // A name that already validates means a mod was in progress, so the window reopens
            // directly in work mode.
            _modInWork = Data.ValidateModName(true);
            // The serialized wrappers are recreated each time because `Data` may now be a
            // different asset instance, for example after a reset.
            SerializedData = new SerializedObject(Data);
            DataProps = Data.GetSerializedProperties(SerializedData);

            _wrongUnityVersion = Application.unityVersion != RequiredUnityVersion;

            // Removes staging files an interrupted build may have left behind before any new work
            // starts.
            CleanModAssetsFolder();
            OnInitialize();

            if (_modInWork)
            {
                UpdateAndScanAssemblies();
            }

            _mainWindowScrollPosition = Vector2.zero;
            // Basic info starts expanded for a new mod and collapsed for one already in work.
            _basicInfoSectionVisible = !_modInWork;
            _steamSectionVisible = !_modInWork;

            OnInitializeComplete();
        }

        private bool IsSaveSelectedAssetsEnabled()
        {
            return Selection.assetGUIDs.Length > 0;
        }

        /// <summary>
        /// Unity calls this when the window opens and again after script reloads, so state is
        /// rebuilt from the asset each time.
        /// </summary>
        private void OnEnable()
        {
            Initialize();
        }

        private void OnInspectorUpdate()
        {
            // Polled on the editor's periodic inspector update. The flag is cleared before
            // repainting, so one request from `RepaintWindow` causes exactly one repaint.
            if (_windowNeedsRepainted)
            {
                _windowNeedsRepainted = false;
                Repaint();
            }
        }

        private void OnSelectionChange()
        {
            if (_modInWork)
            {
                Repaint();
            }
        }

        /// <summary>
        /// On confirmation the data asset is deleted and `Initialize` recreates a blank one,
        /// returning the window to the naming state.
        /// </summary>
        private void ResetAll()
        {
            if (EditorUtility.DisplayDialog("Reset Mod?", "Reset all mod data and start over?", "Reset All", "Cancel"))
            {
                OnResetMod();

                AssetDatabase.DeleteAsset("Assets/ModData.asset");
                Initialize();
            }
        }

        private void SaveAssembly(string assemblyPath)
        {
            var assemblyFile = new FileInfo(assemblyPath);
            if (!assemblyFile.Exists)
            {
                throw new FileNotFoundException(assemblyPath);
            }

            var assemblyName = assemblyFile.Name;
            // Lower-casing first makes the extension check case-insensitive. A file without `.dll`
            // only logs a warning and is still staged.
            if (assemblyName.ToLower().EndsWith(".dll", StringComparison.Ordinal))
            {
                assemblyName = assemblyName.Remove(assemblyName.Length - 4);
            }
            else
            {
                Debug.LogWarning($"Assembly '{assemblyFile.FullName}' does not end in '.dll'.");
            }

            var assemblyAssetPath = Path.Combine("Assets/_ModAssets_/", $"{assemblyFile.Name}.bytes");

            var assemblyBytes = File.ReadAllBytes(assemblyFile.FullName);
            SaveAssembly(assemblyAssetPath, assemblyBytes);
        }

        /// <summary>
        /// Writes the fixed assembly header, then the DLL length as 4 big-endian bytes, then the
        /// raw DLL. For a 1000-byte DLL the length bytes are `00 00 03 E8`.
        /// </summary>
        private void SaveAssembly(string targetPath, byte[] assemblyBytes)
        {
            using (var fileStream = new FileStream(targetPath, FileMode.Create, FileAccess.Write))
            {
                var header = AssetHeaders.AssemblyHeader;
                fileStream.Write(header, 0, header.Length);

                var lengthBytes = BitConverter.GetBytes(assemblyBytes.Length);
                // `BitConverter` follows machine byte order, so reversing on little-endian
                // machines gives big-endian output on every host.
                if (BitConverter.IsLittleEndian)
                {
                    Array.Reverse(lengthBytes);
                }

                fileStream.Write(lengthBytes, 0, lengthBytes.Length);
                fileStream.Write(assemblyBytes, 0, assemblyBytes.Length);
            }
        }

        /// <summary>
        /// Compiles the project scripts for one target into the temp build folder, then refreshes
        /// `Data.Assemblies` from the result and stages every accepted DLL. A failed script build
        /// throws, which `BuildAssetBundle`'s `finally` still cleans up after.
        /// </summary>
        private void SaveProjectAssemblies(BuildTarget buildTarget, bool debugBuild)
        {
            // The root asmdef is synced to the mod name before compiling, so the built assembly
            // file names match the mod.
            UpdateRootAssemblyDefinition();

            var buildDirectory = ScriptBuildDirectory;
            if (!Directory.Exists(buildDirectory))
            {
                Directory.CreateDirectory(buildDirectory);
            }

            var scriptsType = debugBuild ? BuildScriptsType.Development : BuildScriptsType.Release;
            var buildTargetGroup = BuildPipeline.GetBuildTargetGroup(buildTarget);
            var buildSuccess = UnityBuildUtility.BuildScripts(scriptsType, buildTargetGroup, buildTarget, buildDirectory);
            if (!buildSuccess)
            {
                throw new Exception($"Unable to build scripts for build target '{buildTarget}' ({scriptsType})");
            }

            // get the precompiled project assemblies referenced by the player assemblies
            var precompiledAssemblies = GetPrecompiledAssemblies();
            // get the project assemblies built for the mod
            var projectAssemblies = GetProjectAssemblies();

            // Rescans against the freshly built folder rather than the editor's script assemblies,
            // so the assembly list and the scan reflect this target's build.
            UpdateAndScanAssemblies(buildDirectory, precompiledAssemblies, projectAssemblies);
            SaveProjectAssemblies(buildDirectory, precompiledAssemblies, projectAssemblies);
        }

        /// <summary>
        /// Precompiled DLLs are staged before project DLLs. Each must exist, or a
        /// `FileNotFoundException` stops the build, and the subclass can veto any single file.
        /// </summary>
        private void SaveProjectAssemblies(string buildDirectory, List<string> precompiledAssemblies, List<string> projectAssemblies)
        {
            foreach (var precompiled in precompiledAssemblies)
            {
                if (!File.Exists(precompiled))
                {
                    throw new FileNotFoundException(precompiled);
                }

                var save = OnSaveProjectAssembly(precompiled, true);
                if (save)
                {
                    SaveAssembly(precompiled);
                }
            }

            foreach (var x in projectAssemblies)
            {
                var assemblyPath = Path.Combine(buildDirectory, x);

                if (!File.Exists(assemblyPath))
                {
                    throw new FileNotFoundException(assemblyPath);
                }

                var save = OnSaveProjectAssembly(assemblyPath, false);
                if (save)
                {
                    SaveAssembly(assemblyPath);
                }
            }
        }

        /// <summary>
        /// `DeepAssets` expands selected folders into the assets they contain. Assets without a
        /// resolvable path are logged and skipped.
        /// </summary>
        private void SaveSelectedAssets()
        {
            var selectedAssets = Selection.GetFiltered<Object>(SelectionMode.DeepAssets);
            foreach (var asset in selectedAssets)
            {
                var assetPath = AssetDatabase.GetAssetPath(asset);

                if (string.IsNullOrWhiteSpace(assetPath))
                {
                    Debug.LogError($"Unable to save asset because the asset path could not be determined.");
                    continue;
                }

                // Source files and DLLs are not saved as assets; scripts reach the mod only
                // through the assembly build and staging.
                if (assetPath.EndsWith(".cs", StringComparison.OrdinalIgnoreCase))
                {
                    continue;
                }

                if (assetPath.EndsWith(".dll", StringComparison.OrdinalIgnoreCase))
                {
                    continue;
                }

                SaveAsset(asset);
            }

            Repaint();
        }

        /// <summary>
        /// Does nothing unless the name validates. Otherwise it prepares the root asmdef, lists and
        /// scans assemblies from the editor's compiled scripts, and switches the window to work
        /// mode with both foldouts collapsed.
        /// </summary>
        private void StartCreatingMod()
        {
            if (!Data.ValidateModName(false))
            {
                return;
            }

            UpdateRootAssemblyDefinition();

            UpdateAndScanAssemblies();

            OnModStarted();

            _modInWork = true;
            _basicInfoSectionVisible = false;
            _steamSectionVisible = false;
        }

        private void UpdateAndScanAssemblies()
        {
            UpdateAndScanAssemblies(EditorScriptAssembliesDirectory, GetPrecompiledAssemblies(), GetProjectAssemblies());
        }

        /// <summary>
        /// Rebuilds `Data.Assemblies` from scratch: precompiled DLL file names first, then project
        /// assembly names. An empty input yields an empty list, and each scan sees only the current
        /// set.
        /// </summary>
        private void UpdateAndScanAssemblies(string assemblyDirectory, List<string> precompiledAssemblies, List<string> projectAssemblies)
        {
            Data.Assemblies.Clear();

            // add the precompiled assemblies being referenced by the project assemblies
            foreach (var assemblyPath in precompiledAssemblies)
            {
                var file = new FileInfo(assemblyPath);
                Data.Assemblies.Add(file.Name);
            }

            // add the project built assemblies
            foreach (var assemblyName in projectAssemblies)
            {
                Data.Assemblies.Add(assemblyName);
            }

            // Builds full paths for the project assemblies in the given directory, e.g.
            // `Library/ScriptAssemblies/Foo.dll`.
            ScanAssemblies(projectAssemblies.Select(x => Path.Combine(assemblyDirectory, x)).ToList());
        }

        /// <summary>
        /// Requires at most one asmdef directly under `Assets`. Exactly one is renamed and updated,
        /// none causes a new one to be created, and more than one throws, listing every file found.
        /// </summary>
        private void UpdateRootAssemblyDefinition()
        {
            // GetFiles is a case-insensitive search
            var assemblyDefinitionFiles = Directory.GetFiles("Assets", "*.asmdef", SearchOption.TopDirectoryOnly);
            if (assemblyDefinitionFiles.Length == 1)
            {
                var assemblyDefinitionFile = new FileInfo(assemblyDefinitionFiles[0]);
                UpdateRootAssemblyDefinition(assemblyDefinitionFile.Name);
            }
            else if (assemblyDefinitionFiles.Length > 1)
            {
                var assemblyNames = string.Join(Environment.NewLine, assemblyDefinitionFiles);
                throw new Exception($"More than 1 root assembly definition file was found: {Environment.NewLine}{assemblyNames}");
            }
            else
            {
                CreateRootAssemblyDefinition();
            }
        }

        /// <summary>
        /// Brings the given root asmdef in line with the mod name in two steps: it renames the file
        /// if the name differs (ignoring case), then rewrites the `name` field if it differs.
        /// </summary>
        private void UpdateRootAssemblyDefinition(string filename)
        {
            var assemblyName = GetModRootAssemblyName();
            var assemblyDefinitionPath = Path.Combine("Assets/", $"{assemblyName}.asmdef");
            var assemblyDefinitionFilePath = Path.Combine("Assets/", $"{filename}");
            if (!assemblyDefinitionPath.Equals(assemblyDefinitionFilePath, StringComparison.OrdinalIgnoreCase))
            {
                Debug.Log($"Renaming root assembly definition: {assemblyDefinitionFilePath} --> {assemblyDefinitionPath}");
                var error = AssetDatabase.RenameAsset(assemblyDefinitionFilePath, $"{assemblyName}.asmdef");
                if (!string.IsNullOrWhiteSpace(error))
                {
                    Debug.LogError(error);
                }

                // renaming appears to be delayed, saving changes appears to fix the issue assets reporting as not
                // found as a result of being renamed during the update process
                AssetDatabase.SaveAssets();
            }

            // Reads from the expected path, which relies on the rename above having taken effect
            // on disk.
            var definition = File.ReadAllText(assemblyDefinitionPath);
            // Matches the first `"name": "..."` pair. The capture is greedy, so it runs to the
            // last quote on that line.
            var regex = new Regex(@"""name"": ""(.*)""");
            var match = regex.Match(definition);
            if (!match.Success || match.Groups.Count != 2)
            {
                throw new Exception($"An error occured trying to find the assembly name in the assembly definition file: {assemblyDefinitionPath}");
            }

            if (match.Groups[1].Value != assemblyName)
            {
                Debug.Log($"Update name of root assembly definition: {match.Groups[1].Value} --> {assemblyName}");
                // `Replace` rewrites every match in the file with the new name, not only the first
                // one checked above.
                definition = regex.Replace(definition, $"\"name\": \"{assemblyName}\"");
                File.WriteAllText(assemblyDefinitionPath, definition);

                AssetDatabase.Refresh();
            }
        }

        /// <summary>
        /// Builds the manifest from the mod data and the current build id and lets the subclass
        /// extend it. A plain copy goes to `Temp/ModManifest.xml`; the encoded bytes go to the
        /// manifest asset path that `BuildAssetBundle` packs.
        /// </summary>
        private void WriteManifestFile()
        {
            var manifestXml = new XDocument(
                new XElement("ModManifest",
                    new XAttribute("buildID", _buildId),
                    new XElement("Mod",
                        new XAttribute("name", Data.Name),
                        new XAttribute("author", Data.Author),
                        new XAttribute("versionMajor", Data.VersionMajor),
                        new XAttribute("versionMinor", Data.VersionMinor),
                        new XAttribute("loadPriority", Data.LoadPriority),
                        new XAttribute("lastUpdated", DateTime.UtcNow),
                        new XAttribute("apiVersionCommon", GetApiVersionCommon()),
                        new XAttribute("apiVersion", GetApiVersion()),
                        new XAttribute("description", Data.Description),
                        new XElement("Steam",
                            new XAttribute("title", Data.SteamTitle),
                            new XAttribute("visibility", Data.SteamVisibility),
                            new XAttribute("previewPath", Data.SteamPreviewPath),
                            new XAttribute("language", Data.SteamLanguage),
                            new XAttribute("tags", Data.SteamTags),
                            new XElement("description", Data.SteamDescription)
                        )
                    )
                )
            );

            // Subclasses append their elements under `Mod`. The base version adds the material,
            // assembly, prefab and other-asset lists.
            UpdateManifestXml(manifestXml);

            // save the raw manifest file for debugging purposes
            manifestXml.Save("Temp/ModManifest.xml");

            // The bytes packed into the bundle are whatever `AssetHeaders.SaveManifest` produces
            // from the document, not the plain XML text saved above.
            var manifestData = AssetHeaders.SaveManifest(manifestXml);
            File.WriteAllBytes(AssetPaths.ModManifestFile, manifestData);
        }

        /// <summary>
        /// A Mono.Cecil resolver that preloads the assembly defining `Vector3`, so Cecil can
        /// resolve references to that engine assembly when reading mod DLLs.
        /// </summary>
        private class CustomAssemblyResolver : DefaultAssemblyResolver
        {
            public CustomAssemblyResolver()
            {
                // `CodeBase` is a URI; `LocalPath` turns it into a file path that `ReadAssembly`
                // can open.
                var assemblyFile = new Uri(typeof(Vector3).Assembly.CodeBase).LocalPath;
                var assembly = AssemblyDefinition.ReadAssembly(assemblyFile);
                RegisterAssembly(assembly);
            }
        }
    }
}

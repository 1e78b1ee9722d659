// Stand-in for the Unity Editor's player settings, builds, script compilation and package manager.
// Builds hand the project's compiled script assemblies on, in the layout the editor's own builds use.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using UnityEngine;

namespace UnityEditor
{
    public enum BuildTarget { StandaloneOSXIntel = 4, StandaloneWindows = 5, Android = 13, StandaloneLinux = 17, StandaloneWindows64 = 19, StandaloneOSX = 2, StandaloneLinux64 = 24 }
    public enum BuildTargetGroup { Unknown = 0, Standalone = 1, Android = 7 }
    [Flags] public enum BuildOptions { None = 0, Development = 1 }
    [Flags] public enum BuildAssetBundleOptions { None = 0, UncompressedAssetBundle = 1, ForceRebuildAssetBundle = 32 }
    public enum ApiCompatibilityLevel { NET_2_0 = 1, NET_2_0_Subset = 2, NET_4_6 = 3, NET_Standard_2_0 = 6 }

    public struct AssetBundleBuild { public string assetBundleName; public string[] assetNames; }
    public class AssetBundleManifest : UnityEngine.Object { }

    /// <summary>
    /// The target is fixed at StandaloneWindows. Unity reports the target picked in the build
    /// settings.
    /// </summary>
    public static class EditorUserBuildSettings { public static BuildTarget activeBuildTarget => BuildTarget.StandaloneWindows; }

    public static class PlayerSettings
    {
        // Kept in the project's ProjectSettings/ProjectSettings.asset as "apiCompatibilityLevel.<group>: <level>" lines.
        static string SettingsFile => Path.Combine(Directory.GetCurrentDirectory(), "ProjectSettings/ProjectSettings.asset");
        static Dictionary<string, string> Settings => File.Exists(SettingsFile) ? File.ReadAllLines(SettingsFile).Select(x => x.Split(": ", 2)).ToDictionary(x => x[0], x => x[1]) : new Dictionary<string, string>();
        public static string bundleIdentifier { get; set; } = "com.Company.ProductName";
        public static ApiCompatibilityLevel GetApiCompatibilityLevel(BuildTargetGroup group) => Settings.TryGetValue("apiCompatibilityLevel." + group, out var level) ? Enum.Parse<ApiCompatibilityLevel>(level) : ApiCompatibilityLevel.NET_Standard_2_0;

        public static void SetApiCompatibilityLevel(BuildTargetGroup group, ApiCompatibilityLevel level)
        {
            var settings = Settings;
            settings["apiCompatibilityLevel." + group] = level.ToString();
            File.WriteAllLines(SettingsFile, settings.Select(x => x.Key + ": " + x.Value));
        }
        /// <summary>
        /// These two setters do nothing. Unity records the graphics API choice in the player
        /// settings.
        /// </summary>
        public static void SetUseDefaultGraphicsAPIs(BuildTarget target, bool useDefault) { }
        public static void SetGraphicsAPIs(BuildTarget target, UnityEngine.Rendering.GraphicsDeviceType[] apis) { }
    }

    public static class BuildPipeline
    {
        public static BuildTargetGroup GetBuildTargetGroup(BuildTarget target) => target == BuildTarget.Android ? BuildTargetGroup.Android : BuildTargetGroup.Standalone;

        /// <summary>
        /// Compiles the player scripts and lays them out as a player build: "&lt;name&gt;_Data/Managed/" beside a
        /// standalone executable, or "assets/bin/Data/Managed/" inside the Android .apk (a zip). Returns an
        /// error text, or empty on success.
        /// </summary>
        public static string BuildPlayer(string[] levels, string locationPathName, BuildTarget target, BuildOptions options)
        {
            var output = Path.Combine(Directory.GetCurrentDirectory(), "Temp/PlayerScriptAssemblies", Guid.NewGuid().ToString());
            var errors = Compilation.CompilationPipeline.Compile(output);
            if (errors.Count > 0) return string.Join(Environment.NewLine, errors);
            var assemblies = Compilation.CompilationPipeline.GetAssemblies(Compilation.AssembliesType.Player).Select(x => Path.Combine(output, x.name + ".dll")).Where(File.Exists).ToList();
            if (target == BuildTarget.Android)
            {
                using (var apk = ZipFile.Open(locationPathName, ZipArchiveMode.Create))
                {
                    apk.CreateEntry("AndroidManifest.xml");
                    assemblies.ForEach(x => apk.CreateEntryFromFile(x, "assets/bin/Data/Managed/" + Path.GetFileName(x)));
                }
                return string.Empty;
            }
            var managed = Path.Combine(Path.GetDirectoryName(locationPathName), Path.GetFileNameWithoutExtension(locationPathName) + "_Data/Managed");
            Directory.CreateDirectory(managed);
            File.WriteAllBytes(locationPathName, new byte[0]);
            assemblies.ForEach(x => File.Copy(x, Path.Combine(managed, Path.GetFileName(x)), true));
            return string.Empty;
        }

        /// <summary>Writes one file per bundle, named after it: a zip holding the listed assets under their paths.</summary>
        public static AssetBundleManifest BuildAssetBundles(string outputPath, AssetBundleBuild[] builds, BuildAssetBundleOptions options, BuildTarget target)
        {
            Directory.CreateDirectory(outputPath);
            foreach (var build in builds)
            {
                var file = Path.Combine(outputPath, build.assetBundleName);
                File.Delete(file);
                using (var bundle = ZipFile.Open(file, ZipArchiveMode.Create))
                    foreach (var asset in build.assetNames) bundle.CreateEntryFromFile(AssetDatabase.Full(asset), AssetDatabase.Normalize(asset));
            }
            // The returned manifest is empty and no .manifest files are written. In Unity the
            // manifest lists the built bundles and their dependencies.
            return new AssetBundleManifest();
        }
    }
}

namespace UnityEditor.Modules
{
    /// <summary>The editor's platform modules: the stand-in has the standalone and Android ones.</summary>
    internal static class ModuleManager
    {
        /// <summary>The platform modules the start is told are installed (its "modules=" step); all by default.</summary>
        internal static HashSet<string> Installed = new HashSet<string> { "WindowsStandalone", "OSXStandalone", "LinuxStandalone", "Android" };
        internal static bool IsPlatformSupportLoaded(string target) => Installed.Contains(target);

        internal static string GetTargetStringFromBuildTarget(BuildTarget target) => target switch
        {
            BuildTarget.StandaloneWindows or BuildTarget.StandaloneWindows64 => "WindowsStandalone",
            BuildTarget.StandaloneOSX or BuildTarget.StandaloneOSXIntel => "OSXStandalone",
            BuildTarget.StandaloneLinux or BuildTarget.StandaloneLinux64 => "LinuxStandalone",
            BuildTarget.Android => "Android",
            _ => null
        };
    }
}

namespace UnityEditor.PackageManager
{
    public enum StatusCode { InProgress = 0, Success = 1, Failure = 2 }
    public class Error { public string message { get; internal set; } }
    public class PackageInfo { public string name { get; internal set; } public string version { get; internal set; } public string packageId => name + "@" + version; }
    public class PackageCollection : List<PackageInfo> { }

    /// <summary>Works over the project's Packages/manifest.json "dependencies"; each request completes on the next editor tick.</summary>
    public static class Client
    {
        static string ManifestFile => Path.Combine(Directory.GetCurrentDirectory(), "Packages/manifest.json");

        static System.Text.Json.Nodes.JsonObject Dependencies(out System.Text.Json.Nodes.JsonNode root)
        {
            root = System.Text.Json.Nodes.JsonNode.Parse(File.ReadAllText(ManifestFile));
            return (System.Text.Json.Nodes.JsonObject)(root["dependencies"] ??= new System.Text.Json.Nodes.JsonObject());
        }

        static void Save(System.Text.Json.Nodes.JsonNode root) => File.WriteAllText(ManifestFile, root.ToJsonString(new System.Text.Json.JsonSerializerOptions { WriteIndented = true }));

        /// <summary>
        /// Both flags are ignored. Only the direct "dependencies" entries of manifest.json are
        /// listed, with the version text as written. Unity lists the resolved packages.
        /// </summary>
        public static Requests.ListRequest List(bool offlineMode, bool includeIndirectDependencies)
        {
            var packages = new PackageCollection();
            packages.AddRange(Dependencies(out _).Select(x => new PackageInfo { name = x.Key, version = (string)x.Value }));
            return new Requests.ListRequest(packages);
        }

        public static Requests.AddRequest Add(string identifier)
        {
            var parts = identifier.Split('@');
            var dependencies = Dependencies(out var root);
            // An identifier without "@version" gets "1.0.0". Unity would resolve the latest
            // version from the registry.
            dependencies[parts[0]] = parts.Length > 1 ? parts[1] : "1.0.0";
            Save(root);
            return new Requests.AddRequest(new PackageInfo { name = parts[0], version = (string)dependencies[parts[0]] });
        }

        public static Requests.RemoveRequest Remove(string packageName)
        {
            var dependencies = Dependencies(out var root);
            var found = dependencies.Remove(packageName);
            Save(root);
            return new Requests.RemoveRequest(found, packageName);
        }
    }
}

namespace UnityEditor.PackageManager.Requests
{
    public class Request
    {
        readonly int _tick = EditorApplication.Ticks;
        public bool IsCompleted => EditorApplication.Ticks > _tick;
        public StatusCode Status { get; protected set; } = StatusCode.Success;
        public Error Error { get; protected set; }
    }

    public class Request<T> : Request { public T Result { get; protected set; } }
    public class ListRequest : Request<PackageCollection> { internal ListRequest(PackageCollection result) { Result = result; } }
    public class AddRequest : Request<PackageInfo> { internal AddRequest(PackageInfo result) { Result = result; } }

    public class RemoveRequest : Request
    {
        internal RemoveRequest(bool found, string name)
        {
            PackageId = name;
            if (!found) { Status = StatusCode.Failure; Error = new Error { message = "Package not found: " + name }; }
        }
        public string PackageId { get; }
    }
}

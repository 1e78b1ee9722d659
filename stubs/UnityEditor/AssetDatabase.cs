// Stand-in for the Unity Editor's asset database and prefabs: works on the files of the open project folder
// (the working directory). Prefabs are stored as the plain XML of UnityEngine.Serialization.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Xml.Linq;
using UnityEngine;
using Object = UnityEngine.Object;

namespace UnityEditor
{
    public enum ImportAssetOptions { Default = 0, ForceUpdate = 1 }
    public enum ReplacePrefabOptions { Default = 0, ConnectToPrefab = 1, ReplaceNameBased = 2 }

    public class DefaultAsset : Object { }

    public static class AssetDatabase
    {
        internal static readonly Dictionary<string, Object> Loaded = new Dictionary<string, Object>(StringComparer.OrdinalIgnoreCase);

        static AssetDatabase()
        {
            UnityEngine.Serialization.AssetPathOf = o => { var p = GetAssetPath(o); return p == string.Empty ? null : p; };
            UnityEngine.Serialization.LoadAsset = (p, t) => LoadAssetAtPath(p, t);
        }

        internal static string Full(string path) => Path.Combine(Directory.GetCurrentDirectory(), path);
        internal static string Normalize(string path) => path.Replace('\\', '/').TrimEnd('/');

        public static string GetAssetPath(Object asset)
        {
            if (asset is Component c) asset = c.gameObject;
            if (asset is GameObject go) asset = go.transform.root.gameObject;
            return Loaded.FirstOrDefault(x => ReferenceEquals(x.Value, asset)).Key ?? string.Empty;
        }

        public static Object LoadAssetAtPath(string assetPath, Type type)
        {
            if (string.IsNullOrEmpty(assetPath)) return null;
            assetPath = Normalize(assetPath);
            var full = Full(assetPath);
            if (!Loaded.TryGetValue(assetPath, out var asset) || asset == null)
            {
                if (Directory.Exists(full)) asset = new DefaultAsset();
                else if (!File.Exists(full)) return null;
                else if (assetPath.EndsWith(".prefab", StringComparison.OrdinalIgnoreCase)) asset = UnityEngine.Serialization.Read(XElement.Load(full), true);
                else if (assetPath.EndsWith(".cs", StringComparison.OrdinalIgnoreCase)) asset = new MonoScript(File.ReadAllText(full));
                else if (assetPath.EndsWith("TagManager.asset", StringComparison.OrdinalIgnoreCase)) asset = new TagManager(full);
                else if (new[] { ".txt", ".xml", ".bytes", ".json" }.Any(x => assetPath.EndsWith(x, StringComparison.OrdinalIgnoreCase))) asset = new TextAsset(File.ReadAllBytes(full));
                else asset = new DefaultAsset();
                asset.name = Path.GetFileNameWithoutExtension(assetPath);
                Loaded[assetPath] = asset;
            }
            if (type.IsInstanceOfType(asset)) return asset;
            return asset is GameObject go && typeof(Component).IsAssignableFrom(type) ? go.GetComponent(type) : null;
        }

        public static T LoadAssetAtPath<T>(string assetPath) where T : Object => (T)LoadAssetAtPath(assetPath, typeof(T));
        /// <summary>
        /// Only the main asset comes back. Unity's LoadAllAssetsAtPath also returns the sub-assets
        /// at the path, such as a prefab's child objects and components.
        /// </summary>
        public static Object[] LoadAllAssetsAtPath(string assetPath) => new[] { LoadAssetAtPath(assetPath, typeof(Object)) }.Where(x => x != null).ToArray();

        internal static MonoScript ScriptOf(Type type) =>
            FindAssets(type.Name + " t:Script").Select(g => LoadAssetAtPath(GUIDToAssetPath(g), typeof(MonoScript)) as MonoScript).FirstOrDefault(x => x != null && x.name == type.Name);

        public static string AssetPathToGUID(string path)
        {
            // The GUID is an MD5 hash of the lower-cased path, so it changes when an asset is
            // renamed or moved. Unity keeps a GUID in the asset's .meta file, and it stays the
            // same across renames.
            using (var md5 = MD5.Create()) return string.Concat(md5.ComputeHash(Encoding.UTF8.GetBytes(Normalize(path).ToLowerInvariant())).Select(b => b.ToString("x2")));
        }

        public static string GUIDToAssetPath(string guid) => AllPaths().FirstOrDefault(p => AssetPathToGUID(p) == guid) ?? string.Empty;

        static IEnumerable<string> AllPaths(string folder = "Assets") =>
            Directory.Exists(Full(folder)) ? new[] { folder }.Concat(Directory.GetFileSystemEntries(Full(folder), "*", SearchOption.AllDirectories).Where(x => !x.EndsWith(".meta"))
                .Select(x => Normalize(Path.GetRelativePath(Directory.GetCurrentDirectory(), x))).OrderBy(x => x, StringComparer.Ordinal)) : Enumerable.Empty<string>();

        /// <summary>GUIDs of the files whose names hold every word of the filter; "t:Script" keeps scripts only.</summary>
        public static string[] FindAssets(string filter) => FindAssets(filter, new[] { "Assets" });

        public static string[] FindAssets(string filter, string[] searchInFolders)
        {
            var words = filter.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            var names = words.Where(x => !x.StartsWith("t:")).ToList();
            var scriptsOnly = words.Contains("t:Script");
            // Only "t:Script" filters by type, and any other "t:" word is dropped. Each remaining
            // word must appear somewhere in the file name. Unity also honours other type filters
            // such as "t:Prefab".
            return searchInFolders.SelectMany(f => AllPaths(f).Skip(1)).Where(File.Exists)
                .Where(p => (!scriptsOnly || p.EndsWith(".cs")) && names.All(n => Path.GetFileNameWithoutExtension(p).IndexOf(n, StringComparison.OrdinalIgnoreCase) >= 0))
                .Distinct().Select(AssetPathToGUID).ToArray();
        }

        public static bool IsValidFolder(string path) => !string.IsNullOrEmpty(path) && Normalize(path).StartsWith("Assets") && Directory.Exists(Full(path));

        public static string CreateFolder(string parentFolder, string newFolderName)
        {
            var path = Normalize(Path.Combine(parentFolder, newFolderName));
            Directory.CreateDirectory(Full(path));
            return AssetPathToGUID(path);
        }

        public static bool DeleteAsset(string path)
        {
            // Asset paths are not case-sensitive, as in the editor.
            path = AllPaths().FirstOrDefault(x => string.Equals(x, Normalize(path), StringComparison.OrdinalIgnoreCase)) ?? path;
            var full = Full(path);
            Loaded.Remove(Normalize(path));
            File.Delete(full + ".meta");
            if (File.Exists(full)) { File.Delete(full); return true; }
            if (Directory.Exists(full)) { Directory.Delete(full, true); return true; }
            return false;
        }

        public static string RenameAsset(string pathName, string newName)
        {
            var target = Path.Combine(Path.GetDirectoryName(pathName), newName + Path.GetExtension(pathName));
            if (File.Exists(Full(target))) return "Destination path name does already exist";
            File.Move(Full(pathName), Full(target));
            Loaded.Remove(Normalize(pathName));
            return string.Empty;
        }

        /// <summary>
        /// Only the object's type name is written to the file. Unity serializes the whole object
        /// into the asset.
        /// </summary>
        public static void CreateAsset(Object asset, string path)
        {
            File.WriteAllText(Full(path), asset.GetType().FullName);
            Loaded[Normalize(path)] = asset;
        }

        /// <summary>
        /// ImportAsset and Refresh do nothing here. Loaded only drops an entry through DeleteAsset,
        /// RenameAsset or CreatePrefab. Unity re-imports changed files.
        /// </summary>
        public static void ImportAsset(string path) { }
        public static void ImportAsset(string path, ImportAssetOptions options) { }
        public static void Refresh() { }
        /// <summary>
        /// Every loaded prefab is written back whether or not it changed, and other asset types are
        /// not written at all. Unity saves only assets marked dirty.
        /// </summary>
        public static void SaveAssets() { foreach (var x in Loaded.Where(x => x.Value is GameObject && x.Value != null).ToList()) File.WriteAllText(Full(x.Key), UnityEngine.Serialization.Write((GameObject)x.Value).ToString()); }
    }

    public static class PrefabUtility
    {
        /// <summary>Writes the object's hierarchy to path and returns the loaded prefab asset.</summary>
        public static GameObject CreatePrefab(string path, GameObject go) => CreatePrefab(path, go, ReplacePrefabOptions.Default);

        /// <summary>
        /// The options are ignored, so go is never linked to the new prefab. In Unity,
        /// ConnectToPrefab turns go into an instance of it.
        /// </summary>
        public static GameObject CreatePrefab(string path, GameObject go, ReplacePrefabOptions options)
        {
            path = AssetDatabase.Normalize(path);
            Directory.CreateDirectory(Path.GetDirectoryName(AssetDatabase.Full(path)));
            // An instance saved over its own prefab is that prefab, not a link to it.
            var element = UnityEngine.Serialization.Write(go);
            element.DescendantsAndSelf().Attributes("prefab").Where(x => AssetDatabase.Normalize(x.Value) == path).Remove();
            File.WriteAllText(AssetDatabase.Full(path), element.ToString());
            AssetDatabase.Loaded.Remove(path);
            return (GameObject)AssetDatabase.LoadAssetAtPath(path, typeof(GameObject));
        }

        public static Object InstantiatePrefab(Object assetComponentOrGameObject)
        {
            var prefab = (GameObject)assetComponentOrGameObject;
            var instance = UnityEngine.Serialization.Read(UnityEngine.Serialization.Write(prefab), false);
            instance.prefabSource = prefab;
            return instance;
        }

        public static bool IsPartOfPrefabAsset(Object componentOrGameObject) => (componentOrGameObject as GameObject ?? (componentOrGameObject as Component)?.gameObject)?.isAsset == true;
    }

    /// <summary>The project's ProjectSettings/TagManager.asset: its tag and layer lists, read from and written to the file.</summary>
    internal class TagManager : Object, IFileAsset
    {
        readonly string _file;
        public List<string> tags = new List<string>();
        public string[] layers = new string[32];

        public TagManager(string file)
        {
            _file = file;
            List<string> current = null;
            var layerList = new List<string>();
            foreach (var line in File.ReadAllLines(file))
            {
                if (line.Trim() == "tags:") current = tags;
                else if (line.Trim() == "layers:") current = layerList;
                else if (current != null && line.TrimStart().StartsWith("- ") || line.Trim() == "-") current?.Add(line.Trim().TrimStart('-').Trim());
                else if (!line.StartsWith("  -")) current = null;
            }
            for (var i = 0; i < Math.Min(32, layerList.Count); i++) layers[i] = layerList[i];
        }

        public void Save()
        {
            var text = new StringBuilder("%YAML 1.1\n%TAG !u! tag:unity3d.com,2011:\n--- !u!78 &1\nTagManager:\n  serializedVersion: 2\n  tags:\n");
            tags.ForEach(x => text.Append("  - ").Append(x).Append('\n'));
            text.Append("  layers:\n");
            foreach (var x in layers) text.Append("  - ").Append(x).Append('\n');
            File.WriteAllText(_file, text.ToString());
        }
    }
}

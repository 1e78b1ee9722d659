/*
 * Holds the editable metadata of a mod as a ScriptableObject asset: its identity, version, load
 * priority, Steam Workshop details, and the prefabs, other assets and assemblies it bundles.
 * Public read-only properties expose the serialized fields. The Validate methods check those
 * fields before use, showing an editor dialog and returning false at the first problem they find.
 * OnValidate keeps the two asset lists tidy whenever Unity validates the asset: it moves prefab
 * assets into the prefab list, then removes duplicates from both lists and sorts them.
 * SerializedPropertiesBase gives editor code SerializedProperty handles for the same fields, and
 * subclasses supply it through GetSerializedProperties.
 */
using System.Collections.Generic;
using Dorteria.ModTools.Attributes;
using Dorteria.ModTools.Core;
using System;
using System.IO;
using System.Linq;
using UnityEditor;
using UnityEngine;

namespace Dorteria.ModTools.Editor
{
    public abstract class ModDataBase : ScriptableObject
    {
        /// <summary>
        /// Each concrete mod type returns a SerializedPropertiesBase subclass bound to the given
        /// SerializedObject, so editor code can edit the fields through SerializedProperty handles
        /// instead of touching them directly.
        /// </summary>
        public abstract SerializedPropertiesBase GetSerializedProperties(SerializedObject serializedObject);
        /// <summary>
        /// The list properties return the serialized lists themselves, so a caller that modifies
        /// them changes the asset's data directly.
        /// </summary>
        public List<string> Assemblies => _assemblies;
        public string Author => _author;
        public string Description => _description;
        public int LoadPriority => _loadPriority;
        public string Name => _name;
        public List<GameObject> Prefabs => _prefabs;
        public List<UnityEngine.Object> OtherAssets => _otherAssets;
        public string SteamDescription => _steamDescription;
        public string SteamLanguage => _steamLanguage;
        public string SteamPreviewPath => _steamPreviewPath;
        public string SteamTags => _steamTags;
        public string SteamTitle => _steamTitle;
        public SteamVisibility SteamVisibility => _steamVisibility;
        public int VersionMajor => _versionMajor;
        public int VersionMinor => _versionMinor;

        [SerializeField] [HideInspectorLabel] [Tooltip("The list of assemblies included in the mod.")] private List<string> _assemblies;
        [SerializeField] [Tooltip("The name of the mod's author.")] private string _author = string.Empty;
        [SerializeField] [TextArea(3, 20)] [Tooltip("A short description of the mod.")] private string _description = string.Empty;
        [SerializeField] [Tooltip("The load priority for the mod. Mods with a lower priority number will be loaded before mods with a higher number. The default priority for mods is 1000")] private int _loadPriority = 1000;
        [SerializeField] [Tooltip("The name of the mod.")] private string _name = string.Empty;
        [SerializeField] [HideInspectorLabel] [Tooltip("The list of additional assets to be included in the mod. Dependent assets will also be automatically included in the mod.")] private List<UnityEngine.Object> _otherAssets;
        [SerializeField] [HideInspectorLabel] [Tooltip("The list of prefabs included in the mod. Dependent assets will also be automatically included in the mod.")] private List<GameObject> _prefabs;
        [SerializeField] [TextArea(3, 20)] [Tooltip("The description of the mod in the Steam Workshop. (limited to 8000 ASCII characters)")] private string _steamDescription = string.Empty;
        [SerializeField] [Tooltip("The language of the title and description.")] private string _steamLanguage = "English";
        [SerializeField] [Tooltip("The preview image for the mod on the Steam Workshop. This must be a full path relative to the project (such as 'Assets/SteamWorkshop/ModPreview.png'). A square image works best and it must be under 1MB in size.")] private string _steamPreviewPath = string.Empty;
        [SerializeField] [Tooltip("The comma separated list of tags associated with this mod in the Steam Workshop.")] private string _steamTags = string.Empty;
        [SerializeField] [Tooltip("The title of the mod on the Steam Workshop. (limited to 128 ASCII characters)")] private string _steamTitle = string.Empty;
        [SerializeField] [Tooltip("The visibility of the mod on the Steam Workshop.")] private SteamVisibility _steamVisibility = SteamVisibility.Private;
        [SerializeField] [Tooltip("The major version number for the mod.")] private int _versionMajor = 1;
        [SerializeField] [Tooltip("The minor version number for the mod.")] private int _versionMinor = 0;

        /// <summary>
        /// Trims the author name and stores the trimmed value back into the field, so a successful
        /// check also normalizes the name. It rejects an empty name and any name containing a
        /// character from the list below; for example "A/B" fails on '/'.
        /// </summary>
        public bool ValidateAuthorName()
        {
            _author = (_author ?? string.Empty).Trim();
            if (string.IsNullOrEmpty(_author))
            {
                EditorUtility.DisplayDialog("Invalid Author Name", "Please enter an author name before continuing", "OK");
                return false;
            }

            // Unlike the mod name check, this list allows '+'.
            var invalidCharacters = new List<char> { '/', '\\', '?', ':', '&', '*', '"', '<', '>', '|', '#', '%' };
            if (_author.Any(c => invalidCharacters.Contains(c)))
            {
                EditorUtility.DisplayDialog("Invalid Author Name", $"Author names must not contain any of the following characters: {string.Join(", ", invalidCharacters.Select(x => x.ToString()).ToArray())}", "OK");
                return false;
            }

            return true;
        }

        /// <summary>
        /// Trims and writes back like ValidateAuthorName. When silent is true, a failure returns
        /// false without showing a dialog.
        /// </summary>
        public bool ValidateModName(bool silent)
        {
            _name = (_name ?? string.Empty).Trim();
            if (string.IsNullOrEmpty(_name))
            {
                if (!silent)
                {
                    EditorUtility.DisplayDialog("Invalid Mod Name", "Please enter a mod name before continuing", "OK");
                }

                return false;
            }

            var invalidCharacters = new List<char> { '/', '\\', '?', ':', '&', '*', '+', '"', '<', '>', '|', '#', '%' };
            if (_name.Any(c => invalidCharacters.Contains(c)))
            {
                if (!silent)
                {
                    EditorUtility.DisplayDialog("Invalid Mod Name", $"Mod names must not contain any of the following characters: {string.Join(", ", invalidCharacters.Select(x => x.ToString()).ToArray())}", "OK");
                }

                return false;
            }

            return true;
        }

        /// <summary>
        /// Checks the title, the description and the preview image in that order, and stops at the
        /// first failure. The trimmed values are kept only in locals, so unlike the name checks
        /// this method leaves the fields as entered. Lengths are counted on the trimmed strings, so
        /// a 130-character title that ends in two spaces passes as 128.
        /// </summary>
        public bool ValidateSteamInfo()
        {
            var steamTitle = (_steamTitle ?? string.Empty).Trim();
            if (string.IsNullOrEmpty(steamTitle))
            {
                EditorUtility.DisplayDialog("Invalid Steam Workshop Title", "Please enter the title of the mod on the Steam Workshop.", "OK");
                return false;
            }

            if (steamTitle.Length > 128)
            {
                EditorUtility.DisplayDialog("Invalid Steam Workshop Title", "The title of the mod on the Steam Workshop cannot be more than 128 characters in length.", "OK");
                return false;
            }

            var steamDescription = (_steamDescription ?? string.Empty).Trim();
            if (string.IsNullOrEmpty(steamDescription))
            {
                EditorUtility.DisplayDialog("Invalid Steam Workshop Description", "Please enter the description of the mod on the Steam Workshop.", "OK");
                return false;
            }

            if (steamDescription.Length > 8000)
            {
                EditorUtility.DisplayDialog("Invalid Steam Workshop Description", "The description of the mod on the Steam Workshop cannot be more than 8000 characters in length.", "OK");
                return false;
            }

            var steamPreviewPath = (_steamPreviewPath ?? string.Empty).Trim();
            if (string.IsNullOrEmpty(steamPreviewPath))
            {
                EditorUtility.DisplayDialog("Invalid Steam Workshop Preview Image", "Please enter the path to an image to use for the preview/thumbnail image for the mod on the Steam Workshop.", "OK");
                return false;
            }

            // FileInfo resolves a relative path, such as the tooltip's example, against the
            // process's current directory; the error dialog shows the resolved path through
            // FullName.
            var steamPreviewFile = new FileInfo(steamPreviewPath);
            if (!steamPreviewFile.Exists)
            {
                EditorUtility.DisplayDialog("Invalid Steam Workshop Preview Image", $"The preview image for the mod on the Steam Workshop could not be found at path: {steamPreviewFile.FullName}", "OK");
                return false;
            }

            // 1048576 bytes is 1 MiB, so a file of exactly that size passes.
            if (steamPreviewFile.Length > 1048576)
            {
                EditorUtility.DisplayDialog("Invalid Steam Workshop Preview Image", "The Steam Workshop preview image must be smaller than 1MB in size", "OK");
                return false;
            }

            return true;
        }

        /// <summary>
        /// Zero is allowed for either part, so version 0.0 is valid; only negative values fail.
        /// </summary>
        public bool ValidateVersionNumber()
        {
            if (_versionMajor < 0 || _versionMinor < 0)
            {
                EditorUtility.DisplayDialog("Invalid Mod Version", "The mod version major and minor components must each be an integer value greater than or equal to zero.", "OK");
                return false;
            }

            return true;
        }

        /// <summary>
        /// Removes duplicates, sorts by object name and leaves at most one null slot at the end;
        /// the list must not be null. When Distinct removes anything, a null is appended so the
        /// list shows a free slot. Trace: [A, B, A] becomes [A, B] and then [A, B, null]. Sorting
        /// moves nulls last, and everything after the first null is dropped, so [B, null, null]
        /// ends as [B, null].
        /// </summary>
        protected static void CleanupAndSortList<T>(ref List<T> list) where T : UnityEngine.Object
        {
            var originalCount = list.Count;
            list = list.Distinct().ToList();
            if (list.Count != originalCount)
            {
                list.Add(default);
            }

            // Because T is a UnityEngine.Object, == here uses Unity's equality operator, so
            // destroyed objects also count as null. Nulls sort after every live item, and live
            // items are ordered by name with string.CompareTo.
            list.Sort((x, y) =>
            {
                if (y == null)
                {
                    return x == null ? 0 : -1;
                }

                if (x == null)
                {
                    return 1;
                }

                return x.name.CompareTo(y.name);
            });

            // Since nulls are sorted last, the first null marks where the real items end; keeping
            // that null and removing the rest collapses two nulls into one.
            var nullIndex = list.FindIndex(x => x == null);
            if (nullIndex >= 0)
            {
                ++nullIndex;
                if (nullIndex < list.Count)
                {
                    list.RemoveRange(nullIndex, list.Count - nullIndex);
                }
            }
        }

        /// <summary>
        /// Unity calls this when it validates the asset, for example after an edit in the
        /// Inspector. Both lists must be non-null here. Scanning backwards lets RemoveAt drop the
        /// current item without shifting the items not yet visited.
        /// </summary>
        protected virtual void OnValidate()
        {
            for (var i = _otherAssets.Count - 1; i >= 0; --i)
            {
                // Only GameObjects that belong to a prefab asset are moved; any other object stays
                // in _otherAssets.
                if (!(_otherAssets[i] is GameObject gameObject) || !PrefabUtility.IsPartOfPrefabAsset(gameObject))
                {
                    continue;
                }

                _prefabs.Add(gameObject);
                _otherAssets.RemoveAt(i);
            }

            // Cleanup runs after the move, so a prefab that was already in _prefabs and was also
            // added to _otherAssets ends up listed once, followed by a free null slot.
            CleanupAndSortList(ref _prefabs);
            CleanupAndSortList(ref _otherAssets);
        }

        /// <summary>
        /// Looks up a SerializedProperty for each shared field once, at construction. Because the
        /// names come from nameof on the private fields, renaming a field keeps the lookup matching
        /// its serialized name. FindProperty leaves a property null when the field cannot be found.
        /// </summary>
        public abstract class SerializedPropertiesBase
        {
            public SerializedPropertiesBase(SerializedObject serializedObject)
            {
                Name = serializedObject.FindProperty(nameof(_name));
                Author = serializedObject.FindProperty(nameof(_author));
                Description = serializedObject.FindProperty(nameof(_description));
                VersionMajor = serializedObject.FindProperty(nameof(_versionMajor));
                VersionMinor = serializedObject.FindProperty(nameof(_versionMinor));
                LoadPriority = serializedObject.FindProperty(nameof(_loadPriority));
                SteamTitle = serializedObject.FindProperty(nameof(_steamTitle));
                SteamDescription = serializedObject.FindProperty(nameof(_steamDescription));
                SteamVisibility = serializedObject.FindProperty(nameof(_steamVisibility));
                SteamLanguage = serializedObject.FindProperty(nameof(_steamLanguage));
                SteamTags = serializedObject.FindProperty(nameof(_steamTags));
                SteamPreviewPath = serializedObject.FindProperty(nameof(_steamPreviewPath));
                Prefabs = serializedObject.FindProperty(nameof(_prefabs));
                OtherAssets = serializedObject.FindProperty(nameof(_otherAssets));
                Assemblies = serializedObject.FindProperty(nameof(_assemblies));
            }

            public SerializedProperty Assemblies { get; }
            public SerializedProperty Author { get; }
            public SerializedProperty Description { get; }
            public SerializedProperty LoadPriority { get; }
            public SerializedProperty Name { get; }
            public SerializedProperty OtherAssets { get; }
            public SerializedProperty Prefabs { get; }
            public SerializedProperty SteamDescription { get; }
            public SerializedProperty SteamLanguage { get; }
            public SerializedProperty SteamPreviewPath { get; }
            public SerializedProperty SteamTags { get; }
            public SerializedProperty SteamTitle { get; }
            public SerializedProperty SteamVisibility { get; }
            public SerializedProperty VersionMajor { get; }
            public SerializedProperty VersionMinor { get; }
        }
    }
}

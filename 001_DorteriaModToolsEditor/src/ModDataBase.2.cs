using System.Collections.Generic;
using System.Linq;
using Dorteria.ModTools.Attributes;
using Dorteria.ModTools.Core;
using UnityEditor;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Dorteria.ModTools.Editor
{
    /// <summary>
    /// Base asset for a mod's metadata and Workshop listing data. Subclasses supply the
    /// SerializedProperty wrapper used by the editor UI.
    /// </summary>
    public abstract class ModDataBase : ScriptableObject
    {
        [SerializeField, Tooltip("The list of assemblies included in the mod."), HideInspectorLabel]
        private List<string> _assemblies = null;

        [SerializeField, Tooltip("The name of the mod's author.")]
        private string _author = string.Empty;

        [SerializeField, Tooltip("A short description of the mod."), TextArea(3, 20)]
        private string _description = string.Empty;

        /// <summary>
        /// Lower numbers load first; the field starts at 1000 and no bounds are enforced here, so
        /// negative values are accepted.
        /// </summary>
        [SerializeField,
         Tooltip(
             "The load priority for the mod. Mods with a lower priority number will be loaded before mods with a higher number. The default priority for mods is 1000")]
        private int _loadPriority = 1000;

        [SerializeField, Tooltip("The name of the mod.")]
        private string _name = string.Empty;

        [SerializeField,
         Tooltip(
             "The list of additional assets to be included in the mod. Dependent assets will also be automatically included in the mod."),
         HideInspectorLabel]
        private List<Object> _otherAssets = null;

        [SerializeField,
         Tooltip(
             "The list of prefabs included in the mod. Dependent assets will also be automatically included in the mod."),
         HideInspectorLabel]
        private List<GameObject> _prefabs = null;

        /// <summary>
        /// The 8000 limit in the tooltip is enforced in ValidateSteamInfo as a character count
        /// after trimming, not as a byte count.
        /// </summary>
        [SerializeField, Tooltip("The description of the mod in the Steam Workshop. (limited to 8000 ASCII characters)"),
         TextArea(3, 20)]
        private string _steamDescription = string.Empty;

        [SerializeField, Tooltip("The language of the title and description.")]
        private string _steamLanguage = "English";

        /// <summary>
        /// ValidateSteamInfo checks this path on disk and rejects files over 1048576 bytes.
        /// </summary>
        [SerializeField,
         Tooltip(
             "The preview image for the mod on the Steam Workshop. This must be a full path relative to the project (such as 'Assets/SteamWorkshop/ModPreview.png'). A square image works best and it must be under 1MB in size.")]
        private string _steamPreviewPath = string.Empty;

        [SerializeField, Tooltip("The comma separated list of tags associated with this mod in the Steam Workshop.")]
        private string _steamTags = string.Empty;

        [SerializeField, Tooltip("The title of the mod on the Steam Workshop. (limited to 128 ASCII characters)")]
        private string _steamTitle = string.Empty;

        [SerializeField, Tooltip("The visibility of the mod on the Steam Workshop.")]
        private SteamVisibility _steamVisibility = SteamVisibility.Private;
        
        [SerializeField, Tooltip("The major version number for the mod.")]
        private int _versionMajor = 1;

        [SerializeField, Tooltip("The minor version number for the mod.")]
        private int _versionMinor = 0;

        public List<string> Assemblies => _assemblies;
        public string Author => _author;
        public string Description => _description;
        public int LoadPriority => _loadPriority;
        public string Name => _name;
        public List<Object> OtherAssets => _otherAssets;
        public List<GameObject> Prefabs => _prefabs;
        public string SteamDescription => _steamDescription;
        public string SteamLanguage => _steamLanguage;
        public string SteamPreviewPath => _steamPreviewPath;
        public string SteamTags => _steamTags;
        public string SteamTitle => _steamTitle;
        public SteamVisibility SteamVisibility => _steamVisibility;
        public int VersionMajor => _versionMajor;
        public int VersionMinor => _versionMinor;

        /// <summary>
        /// Lets subclasses return a wrapper that also looks up their own serialized fields
        /// alongside the base ones.
        /// </summary>
        public abstract SerializedPropertiesBase GetSerializedProperties(SerializedObject serializedObject);

        /// <summary>
        /// Validates that the author name is valid
        /// </summary>
        /// <returns>True if author name is valid, false otherwise</returns>
        public bool ValidateAuthorName()
        {
            // The trimmed value is written back to the field, so validating also normalises the
            // stored author name.
            _author = (_author ?? string.Empty).Trim();
            if (string.IsNullOrEmpty(_author))
            {
                EditorUtility.DisplayDialog("Invalid Author Name", "Please enter an author name before continuing",
                                            "OK");
                return false;
            }

            // The author list lacks '+', which the mod name list rejects, so an author may contain
            // '+'.
            var invalidCharacters = new List<char> {
                '/',
                '\\',
                '?',
                ':',
                '&',
                '*',
                '"',
                '<',
                '>',
                '|',
                '#',
                '%'
            };

            if (_author.Any(c => invalidCharacters.Contains(c)))
            {
                EditorUtility.DisplayDialog("Invalid Author Name",
                                            $"Author names must not contain any of the following characters: {string.Join(", ", invalidCharacters.Select(x => x.ToString()).ToArray())}",
                                            "OK");
                return false;
            }

            return true;
        }

        /// <summary>
        /// Validates that the mod name is valid
        /// </summary>
        /// <returns>True if mod name is valid, false otherwise</returns>
        public bool ValidateModName(bool silent)
        {
            // The trimmed name is stored back, so a name of only whitespace becomes empty and
            // fails.
            _name = (_name ?? string.Empty).Trim();
            if (string.IsNullOrEmpty(_name))
            {
                // With silent set, the method only reports the result and shows no dialog.
                if (!silent)
                {
                    EditorUtility.DisplayDialog("Invalid Mod Name", "Please enter a mod name before continuing", "OK");
                }

                return false;
            }

            var invalidCharacters = new List<char> {
                '/',
                '\\',
                '?',
                ':',
                '&',
                '*',
                '+',
                '"',
                '<',
                '>',
                '|',
                '#',
                '%'
            };

            if (_name.Any(c => invalidCharacters.Contains(c)))
            {
                if (!silent)
                {
                    EditorUtility.DisplayDialog("Invalid Mod Name",
                                                $"Mod names must not contain any of the following characters: {string.Join(", ", invalidCharacters.Select(x => x.ToString()).ToArray())}",
                                                "OK");
                }

                return false;
            }

            return true;
        }

        /// <summary>
        /// Validates that the Steam info fields are valid
        /// </summary>
        /// <returns>True if the Steam info fields are valid, false otherwise</returns>
        public bool ValidateSteamInfo()
        {
            // Unlike the author and mod name, the Workshop fields are trimmed only for checking
            // and the stored values are left as entered.
            var steamTitle = (_steamTitle ?? string.Empty).Trim();
            if (string.IsNullOrEmpty(steamTitle))
            {
                EditorUtility.DisplayDialog("Invalid Steam Workshop Title",
                                            "Please enter the title of the mod on the Steam Workshop.", "OK");
                return false;
            }

            // The 128 limit applies to the trimmed title, so surrounding whitespace is not
            // counted.
            if (steamTitle.Length > 128)
            {
                EditorUtility.DisplayDialog("Invalid Steam Workshop Title",
                                            "The title of the mod on the Steam Workshop cannot be more than 128 characters in length.",
                                            "OK");
                return false;
            }

            var steamDescription = (_steamDescription ?? string.Empty).Trim();
            if (string.IsNullOrEmpty(steamDescription))
            {
                EditorUtility.DisplayDialog("Invalid Steam Workshop Description",
                                            "Please enter the description of the mod on the Steam Workshop.", "OK");
                return false;
            }

            if (steamDescription.Length > 8000)
            {
                EditorUtility.DisplayDialog("Invalid Steam Workshop Description",
                                            "The description of the mod on the Steam Workshop cannot be more than 8000 characters in length.",
                                            "OK");
                return false;
            }

            var steamPreviewPath = (_steamPreviewPath ?? string.Empty).Trim();
            if (string.IsNullOrEmpty(steamPreviewPath))
            {
                EditorUtility.DisplayDialog("Invalid Steam Workshop Preview Image",
                                            "Please enter the path to an image to use for the preview/thumbnail image for the mod on the Steam Workshop.",
                                            "OK");
                return false;
            }

            // This uses the untrimmed field, so a path with leading or trailing spaces can pass
            // the empty check and then fail to be found. A relative path resolves against the
            // process working directory.
            var steamPreviewFile = new System.IO.FileInfo(_steamPreviewPath);
            if (!steamPreviewFile.Exists)
            {
                EditorUtility.DisplayDialog("Invalid Steam Workshop Preview Image",
                                            $"The preview image for the mod on the Steam Workshop could not be found at path: {steamPreviewFile.FullName}",
                                            "OK");
                return false;
            }

            // 1048576 bytes is 1024 * 1024, so an image of exactly 1MB is still accepted.
            if (steamPreviewFile.Length > 1048576L)
            {
                EditorUtility.DisplayDialog("Invalid Steam Workshop Preview Image",
                                            "The Steam Workshop preview image must be smaller than 1MB in size",
                                            "OK");
                return false;
            }

            return true;
        }

        /// <summary>
        /// Validates that the mod version number fields are valid
        /// </summary>
        public bool ValidateVersionNumber()
        {
            // Only negative values are rejected; 0.0 counts as a valid version.
            if (_versionMajor < 0 || _versionMinor < 0)
            {
                EditorUtility.DisplayDialog("Invalid Mod Version",
                                            "The mod version major and minor components must each be an integer value greater than or equal to zero.",
                                            "OK");
                return false;
            }

            return true;
        }

        /// <summary>
        /// Removes duplicate entries and sorts a list of Objects alphabetically
        /// </summary>
        /// <param name="list">The list to manipulate</param>
        protected static void CleanupAndSortList<T>(ref List<T> list) where T : Object
        {
            var originalCount = list.Count;
            // Distinct keeps the first occurrence of each object, and any extra nulls collapse
            // into one.
            list = list.Distinct().ToList();

            // If duplicate entries were removed, add an empty entry to the list
            if (list.Count != originalCount)
            {
                list.Add(null);
            }

            // Nulls sort after every named object; the others sort by Object.name using
            // culture-sensitive CompareTo.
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

            // Everything after the first null is cut, leaving a single trailing empty slot for the
            // inspector list.
            var firstNullIndex = list.FindIndex(x => x == null);
            if (firstNullIndex >= 0)
            {
                firstNullIndex++;
                if (firstNullIndex < list.Count)
                {
                    list.RemoveRange(firstNullIndex, list.Count - firstNullIndex);
                }
            }
        }

        /// <summary>
        /// Unity calls this whenever the asset changes in the inspector, so prefab assets dropped
        /// into OtherAssets move to Prefabs and both lists are deduplicated and sorted. It assumes
        /// both lists are non-null.
        /// </summary>
        protected virtual void OnValidate()
        {
            // The loop runs backwards so that RemoveAt does not shift entries that have not yet
            // been visited.
            for (var i = _otherAssets.Count - 1; i >= 0; i--)
            {
                // Scene GameObjects that are not part of a prefab asset stay in OtherAssets.
                if (!(_otherAssets[i] is GameObject go) ||
                    !PrefabUtility.IsPartOfPrefabAsset(go))
                {
                    continue;
                }

                _prefabs.Add(go);
                _otherAssets.RemoveAt(i);
            }

            CleanupAndSortList(ref _prefabs);
            CleanupAndSortList(ref _otherAssets);
        }

        public abstract class SerializedPropertiesBase
        {
            /// <summary>
            /// Property lookups use the backing field names through nameof, so renaming a field
            /// keeps these lookups in step with it.
            /// </summary>
            public SerializedPropertiesBase(SerializedObject serializedObject)
            {
                var so = serializedObject;
                Name = so.FindProperty(nameof(_name));
                Author = so.FindProperty(nameof(_author));
                Description = so.FindProperty(nameof(_description));
                VersionMajor = so.FindProperty(nameof(_versionMajor));
                VersionMinor = so.FindProperty(nameof(_versionMinor));
                LoadPriority = so.FindProperty(nameof(_loadPriority));
                SteamTitle = so.FindProperty(nameof(_steamTitle));
                SteamDescription = so.FindProperty(nameof(_steamDescription));
                SteamVisibility = so.FindProperty(nameof(_steamVisibility));
                SteamLanguage = so.FindProperty(nameof(_steamLanguage));
                SteamTags = so.FindProperty(nameof(_steamTags));
                SteamPreviewPath = so.FindProperty(nameof(_steamPreviewPath));
                Prefabs = so.FindProperty(nameof(_prefabs));
                OtherAssets = so.FindProperty(nameof(_otherAssets));
                Assemblies = so.FindProperty(nameof(_assemblies));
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

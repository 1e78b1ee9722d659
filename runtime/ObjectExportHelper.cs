using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;

namespace Dorteria.ModTools.Serialization
{
    public static class ObjectExportHelper
    {
        /// <summary>
        /// Prepares a saved prefab for export into the mod. The linked prefabs are the copies nested under the
        /// prefab's "__mod-prefabs__" helper, keyed by their asset path. A component field of the prefab that
        /// refers to one of those prefab assets is pointed at its copy, so the reference stays inside the mod.
        /// </summary>
        public static void PreprocessForExport(string modName, GameObject prefab, Func<GameObject, string> getAssetPath, Dictionary<string, GameObject> linkedPrefabs)
        {
            foreach (var component in prefab.GetComponentsInChildren<MonoBehaviour>(true))
            {
                var fields = component.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                    .Where(x => x.FieldType == typeof(GameObject) && (x.IsPublic || x.IsDefined(typeof(SerializeField))));
                foreach (var field in fields)
                {
                    var value = (GameObject)field.GetValue(component);
                    var path = value == null ? null : getAssetPath(value);
                    if (!string.IsNullOrEmpty(path) && linkedPrefabs.TryGetValue(path, out var copy))
                    {
                        field.SetValue(component, copy);
                    }
                }
            }
        }
    }
}

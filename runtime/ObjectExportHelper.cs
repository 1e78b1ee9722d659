using System;
using System.Collections.Generic;
using UnityEngine;

namespace Dorteria.ModTools.Serialization
{
    public static class ObjectExportHelper
    {
        /// <summary>
        /// Prepares a saved prefab for export into the mod. The linked prefabs are the copies nested under the
        /// prefab's "__mod-prefabs__" helper, keyed by their asset path; they stay in the prefab so the game can
        /// map them back to the prefab assets they come from.
        /// </summary>
        public static void PreprocessForExport(string modName, GameObject prefab, Func<GameObject, string> getAssetPath, Dictionary<string, GameObject> linkedPrefabs)
        {
        }
    }
}

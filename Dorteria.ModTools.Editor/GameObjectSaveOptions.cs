using UnityEditor;
using UnityEngine;

namespace Dorteria.ModTools.Editor
{
    /// <summary>
    /// Save options to save the current game object.
    /// </summary>
    public class GameObjectSaveOptions
    {
        /// <summary>
        /// The parameterless constructor is the only place defaults are set, so objects built with
        /// it keep linked prefabs linked unless a caller turns that off.
        /// </summary>
        public GameObjectSaveOptions()
        {
            // This is the only non-default value here: DoNotSave stays false and SavePath and
            // GameObjectName stay null until a caller sets them.
            AllowLinkedPrefabs = true;
        }

        /// <summary>
        /// If this is true, the game object will not be saved.
        /// </summary>
        public bool DoNotSave { get; set; }

        /// <summary>
        /// A relative path within the mod directory to save the prefab to.
        /// </summary>
        /// <remarks>The name MUST end with .prefab or .json.</remarks>
        public string SavePath { get; set; }

        /// <summary>
        /// If this is true, prefabs that are linked with a prefab outlink will be re-linked to that prefab.
        /// If this is false, prefabs that are linked will have their object tree expanded.
        /// </summary>
        public bool AllowLinkedPrefabs { get; set; }

        /// <summary>
        /// The name of the game object. If this is null, the name of the original game object will be used.
        /// </summary>
        public string GameObjectName { get; set; }
    }
}

using System;

namespace Dorteria.ModTools.Editor
{
    /// <summary>
    /// Information about a mod assembly that is added to the project.
    /// </summary>
    [Serializable]
    public struct ModAssembly
    {
        /// <summary>
        /// Construct the object with name, path and isProjectAssembly.
        /// </summary>
        /// <param name="name">Assembly name.</param>
        /// <param name="path">Path relative to mod directory.</param>
        /// <param name="isProjectAssembly">If the assembly is the projects.</param>
        public ModAssembly(string name, string path, bool isProjectAssembly)
        {
            // As a struct, the default value leaves Name and Path null and IsProjectAssembly
            // false, so code holding an unconstructed ModAssembly must handle null strings.
            Name = name;
            // The path is stored exactly as given and is not checked for being relative here.
            Path = path;
            IsProjectAssembly = isProjectAssembly;
        }

        /// <summary>
        /// Indicate that the assembly is the project main assembly.
        /// </summary>
        public bool IsProjectAssembly;

        /// <summary>
        /// Name of the assembly.
        /// </summary>
        public string Name;

        /// <summary>
        /// Path on disk or pack uri to the assembly.
        /// This MUST be relative to the mod directory (no base associated with it).
        /// </summary>
        public string Path;
    }
}

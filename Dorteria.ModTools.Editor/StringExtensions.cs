using Dorteria.ModTools.Core;
using System.Linq;

namespace Dorteria.ModTools.Editor
{
    public static class StringExtensions
    {
        /// <summary>True when the assembly name is one of the project's script assemblies.</summary>
        public static bool IsProjectAssembly(this string assemblyName)
        {
            return ProjectAssemblies.ProjectAssemblyNames.Contains(assemblyName);
        }

        /// <summary>The name a project assembly gets inside the mod, e.g. "MyMod-Assembly-CSharp".</summary>
        public static string GetModAssemblyName(this string assemblyName, string modName)
        {
            return Utilities.GetAssemblyFriendlyModName(modName) + "-" + assemblyName;
        }
    }
}

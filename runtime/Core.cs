using System;
using System.IO;
using System.Linq;
using System.Text;

namespace Dorteria.ModTools.Core
{
    /// <summary>The platform a mod is saved for.</summary>
    public enum ModTargetPlatform
    {
        Pc,
        Steam,
        Android
    }

    /// <summary>The visibility of a mod on the Steam Workshop.</summary>
    public enum SteamVisibility
    {
        Public,
        FriendsOnly,
        Private,
        Invisible
    }

    /// <summary>Project-relative paths of the files a mod is built from.</summary>
    public static class AssetPaths
    {
        public const string ModManifestFile = "Assets/_ModAssets_/ModManifest.xml";
    }

    /// <summary>Headers that mark the data held in a mod's assets.</summary>
    public static class AssetHeaders
    {
        /// <summary>
        /// The 128 bytes that start every assembly stored as a .bytes asset; the 4-byte big-endian length and the
        /// raw assembly follow, so readers skip 132 bytes.
        /// </summary>
        public static byte[] AssemblyHeader
        {
            get
            {
                var header = new byte[128];
                Encoding.ASCII.GetBytes("DorteriaModAssembly").CopyTo(header, 0);
                return header;
            }
        }
    }

    public static class Utilities
    {
        /// <summary>The mod name with every character that is no letter, digit or underscore left out, e.g. "My Mod 2" becomes "MyMod2".</summary>
        public static string GetAssemblyFriendlyModName(string modName)
        {
            return new string(modName.Where(x => char.IsLetterOrDigit(x) || x == '_').ToArray());
        }
    }

    public static class Project
    {
        /// <summary>True when the editor has a mod project open, i.e. the project's Assets folder exists.</summary>
        public static bool IsEditorModProject => Directory.Exists(UnityEngine.Application.dataPath);
    }

    /// <summary>Loads the assets a mod ships with.</summary>
    public interface IModResourceLoader
    {
    }

    /// <summary>The services through which a mod interacts with the game.</summary>
    public interface IModServiceProvider
    {
    }
}

namespace Dorteria.ModTools.Attributes
{
    /// <summary>Draws the field in the inspector without its label.</summary>
    public class HideInspectorLabelAttribute : UnityEngine.PropertyAttribute
    {
    }
}

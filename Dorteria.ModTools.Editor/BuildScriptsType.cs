/*
 * Defines three build script variants: release, development and editor.
 */
namespace Dorteria.ModTools.Editor 
{
    public enum BuildScriptsType
    {
        Release,
        Development,
        Editor
    }
}

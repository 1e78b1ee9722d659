namespace Dorteria.ModTools.Editor
{
    /// <summary>
    /// Converted to compilation flags by UnityBuildUtility. Adding a member without a mapping there
    /// throws ArgumentException.
    /// </summary>
    public enum BuildScriptsType
    {
        Release,
        Development,
        Editor
    }
}

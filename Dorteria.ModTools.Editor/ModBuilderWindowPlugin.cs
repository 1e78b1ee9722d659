using System.Collections.Generic;
using System.Reflection;
using System.Xml.Linq;
using Dorteria.ModTools.Core;
using UnityEditor;
using UnityEngine;

namespace Dorteria.ModTools.Editor
{
    /// <summary>
    /// Interface for performing actions within the Mod Builder window such as OnGUI.
    /// </summary>
	public abstract class ModBuilderWindowPlugin
	{
        /// <summary>
        /// Gets the list of additional assets used by the plugin.
        /// </summary>
        /// <value>The list of additional assets used by the plugin.</value>
        public virtual List<string> AdditionalAssets
		{
			get
			{
				// A new empty list on every get, so adding to the returned list in the base class
				// has no effect; overrides must return their own assets.
				return new List<string> ();
			}
		}

        /// <summary>
        /// Gets the assemblies to ignore when saving mod assemblies.
        /// </summary>
        /// <value>The assemblies to ignore when saving mod assemblies.</value>
        public virtual IEnumerable<Assembly> AssembliesToIgnore
        {
			get
			{
				// An empty array rather than null, so callers can enumerate it without a null
				// check.
				return new Assembly[0];
			}
		}

        /// <summary>
        /// Gets the manifest section name.
        /// </summary>
        /// <value>The manifest section name.</value>
        public virtual string ManifestSectionName
        {
			get
			{
				// Defaults to the full type name, so two plugin classes get separate manifest
				// sections unless one overrides this to share a name.
				return GetType ().FullName;
			}
		}

        /// <summary>
        /// Gets the mod file extension (with period) used for saving on Android.
        /// </summary>
        /// <value>The mod file extension (with period) used for saving on Android.</value>
        public virtual string ModFileExtensionAndroid
		{
			get
			{
				// Null means this plugin supplies no Android extension; an override should include
				// the leading period, e.g. ".mod".
				return null;
			}
		}

        /// <summary>
        /// Gets the mod file extension (with period) used for saving standalone.
        /// </summary>
        /// <value>The mod file extension (with period) used for saving standalone.</value>
        public virtual string ModFileExtensionStandalone
        {
			get
			{
				// Null means this plugin supplies no standalone extension; an override should
				// include the leading period.
				return null;
			}
		}

        /// <summary>
        /// Gets the name of the mod.
        /// </summary>
        /// <value>The name of the mod.</value>
        public string ModName
        {
			get
			{
				return _window.ModName;
			}
		}

        /// <summary>
        /// Gets the title of the window.
        /// </summary>
        /// <value>The title of the window.</value>
        public virtual string WindowTitle
		{
			get
			{
				// Null leaves the window title to the window itself.
				return null;
			}
		}

		/// <summary>
		/// Internal and virtual, so it can be overridden only within this assembly; plugins request
		/// a manifest update through UpdateManifest.
		/// </summary>
		internal virtual bool ManifestNeedsUpdated
		{
			get;
			set;
		}

        /// <summary>
        /// Gets the API version of the plugin.
        /// </summary>
        /// <returns>The API version of the plugin.</returns>
        public virtual System.Version GetApiVersion()
        {
			// Taken from the assembly that declares the concrete plugin type, not from this base
			// class's assembly.
			return GetType ().Assembly.GetName().Version;
		}

        /// <summary>
        /// Gets the save options for a GameObject.
        /// </summary>
        /// <returns>The save options for the GameObject.</returns>
        /// <param name="gameObject">Game object whose save options to retrieve.</param>
        public virtual GameObjectSaveOptions GetSaveOptions(GameObject gameObject)
		{
			// Null means the plugin gives no save options for this GameObject.
			return null;
		}

        /// <summary>
        /// Initialize the plugin.
        /// </summary>
        public virtual void Initialize()
		{
		}

        /// <summary>
        /// Loads the manifest data.
        /// </summary>
        /// <param name="manifestSection">Manifest section that the plugin was saved to.</param>
        public virtual void LoadManifestData(XElement manifestSection)
		{
		}

        /// <summary>
        /// Called before a GameObject is saved.
        /// </summary>
        /// <param name="prefabToSave">GameObject that is about to be saved.</param>
        public virtual void OnBeforeGameObjectSaved(GameObject prefabToSave)
		{
		}

        /// <summary>
        /// Called when the complete and save process is started.
        /// </summary>
        public virtual void OnCompleteAndSaveStarted()
		{
		}

        /// <summary>
        /// Called when a GameObject is removed from the model.
        /// </summary>
        /// <param name="gameObject">GameObject that is removed from the model.</param>
        public virtual void OnGameObjectRemoved(ModGameObject gameObject)
		{
		}

        /// <summary>
        /// Called when a GameObject has been saved.
        /// </summary>
        /// <param name="savedPrefab">The saved GameObject.</param>
        public virtual void OnGameObjectSaved(GameObject savedPrefab)
		{
		}

        /// <summary>
        /// Called by Mod Builder window before the assemblies are drawn.
        /// </summary>
        public virtual void OnGUI_BeforeAssembliesList()
		{
		}

        /// <summary>
        /// Called by Mod Builder window before the assets are drawn.
        /// </summary>
        public virtual void OnGUI_BeforeAssetsList()
		{
		}

        /// <summary>
        /// Called by Mod Builder window before the GameObject list is drawn.
        /// </summary>
        public virtual void OnGUI_BeforeGameObjectList()
		{
		}

        /// <summary>
        /// Called by Mod Builder window when the state has been completely drawn.
        /// </summary>
        public virtual void OnGUI_End()
		{
		}

        /// <summary>
        /// Called when Mod Builder window initialization is complete.
        /// </summary>
        public virtual void OnInitializeComplete()
		{
		}

        /// <summary>
        /// Called when the mod has been started.
        /// </summary>
        /// <param name="modName">Name of the mod.</param>
        /// <param name="modAuthor">Author of the mod.</param>
        /// <param name="modVersionMajor">Major version of the mod.</param>
        /// <param name="modVersionMinor">Minor version of the mod.</param>
        public virtual void OnModStarted(string modName, string modAuthor, int modVersionMajor, int modVersionMinor)
		{
		}

        /// <summary>
        /// Called when a reset has been triggered on the Mod Builder window.
        /// </summary>
        public virtual void OnRestAll()
		{
		}

        /// <summary>
        /// Saves the manifest data.
        /// </summary>
        /// <param name="manifestSection">Manifest section where the plugin data should be saved to.</param>
        public virtual void SaveManifestData(XElement manifestSection)
		{
		}

        /// <summary>
        /// Saves the mod.
        /// </summary>
        /// <param name="assetBundlePath">Asset bundle path of the saved mod.</param>
        /// <param name="targetPath">Target path.</param>
        /// <param name="targetPlatform">Target platform where the mod was saved.</param>
        public virtual bool SaveMod(string assetBundlePath, string targetPath, ModTargetPlatform targetPlatform)
		{
			// False by default, meaning this plugin did not save the mod for the given target
			// platform.
			return false;
		}

        /// <summary>
        /// Determines if a particular GameObject should be saved.
        /// </summary>
        /// <returns><c>true</c> if the GameObject should be saved, otherwise <c>false</c>.</returns>
        /// <param name="gameObject">GameObject to check if should be saved.</param>
        public virtual bool ShouldSaveGameObject(GameObject gameObject)
		{
			// Saving is allowed by default; an override returns false to leave the GameObject out.
			return true;
		}

        /// <summary>
        /// Method to call when the manifest needs to be updated.
        /// </summary>
        public void UpdateManifest()
        {
			// This only raises a flag; the manifest is not written here, and nothing in this class
			// clears the flag again.
			ManifestNeedsUpdated = true;
		}

		/// <summary>
		/// Set only by the internal Initialize(window); every protected helper and ModName
		/// dereference it, so calling them before the window initializes the plugin throws a
		/// NullReferenceException.
		/// </summary>
		private ModBuilderWindow _window;

		internal void Initialize(ModBuilderWindow window)
		{
			// The window must be stored before the public Initialize runs, so an override can
			// already use ModName and the protected helpers.
			_window = window;
			Initialize ();
		}

        /// <summary>
        /// Gets the mod assemblies.
        /// </summary>
        /// <returns>The mod assemblies.</returns>
        protected List<ModAssembly> GetModAssemblies()
        {
			// Returns whatever list the window returns, so this class makes no copy of it.
			return _window.GetModAssemblies ();
		}

        /// <summary>
        /// Gets the mod assets.
        /// </summary>
        /// <returns>The mod assets.</returns>
        protected List<string> GetModAssets()
        {
			return _window.GetModAssets ();
		}

        /// <summary>
        /// Gets the mod game objects.
        /// </summary>
        /// <returns>The mod game objects.</returns>
        protected List<ModGameObject> GetModGameObjects()
        {
			return _window.GetModGameObjects ();
		}

        /// <summary>
        /// Adds an asset.
        /// </summary>
        /// <param name="assetPath">Asset path.</param>
        protected void SaveAsset(string assetPath)
        {
			// The asset is added through the window, not stored by the plugin.
			_window.SaveAsset (assetPath);
		}

        /// <summary>
        /// Marks the mod builder window dirty.
        /// </summary>
        protected void SetWindowDirty()
		{
			// Only marks the window dirty; the plugin does not redraw anything itself.
			_window.SetWindowDirty ();
		}
	}

    /// <summary>
    /// Contains information about a GameObject.
    /// </summary>
	[System.Serializable]
	public struct ModGameObject
	{
        /// <summary>
        /// Gets or set the name.
        /// </summary>
        /// <value>The name.</value>
        public string Name;

        /// <summary>
        /// Gets or set the path.
        /// </summary>
        /// <value>The path.</value>
        public string Path;

        /// <summary>
        /// Creates a new instance of <see cref="Dorteria.ModTools.Editor.ModGameObject"/>
        /// </summary>
        /// <param name="name">Name.</param>
        /// <param name="path">Path.</param>
        public ModGameObject(string name, string path)
        {
			// Both fields are stored as given; null name or path is neither checked nor replaced.
			Name = name;
			Path = path;
		}
	}
}

namespace Dorteria.ModTools.Editor
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.IO;
    using System.Linq;
    using System.Reflection;
    using UnityEditor;
    using UnityEditor.Compilation;
    using UnityEngine;

    /// <summary>
    /// Lists the project's own player script assemblies so that each one comes after every other
    /// listed assembly it references.
    /// </summary>
    public static class ProjectAssemblies
    {
        private static readonly List<string> _ignoredProjectAssembliesNames;

        static ProjectAssemblies()
        {
            // Assemblies named here are removed before ordering, so they never appear in
            // ProjectAssemblyNames and are never searched for types. Names must match exactly.
            _ignoredProjectAssembliesNames = new List<string> {
                "Unity.TextMeshPro",
                "UnityEngine.UI",
                "Unity.Mathematics",
                "Unity.Analytics.DataPrivacy",
                "UnityEngine.TestRunner",
                "com.unity.multiplayer-hlapi.Runtime",
                "Unity.Timeline",
                "UnityEngine.SpatialTracking",
                "Unity.VisualScripting.Core",
                "Unity.VisualScripting.Flow",
                "Unity.VisualScripting.State",
                "UnityEngine.XR.LegacyInputHelpers",
            };

            // Computed once, when the class is first used. Assemblies added or removed later are
            // not picked up while this AppDomain lives.
            var assemblyNames = GetProjectAssemblies();
            ProjectAssemblyNames = assemblyNames.AsReadOnly();
            // Same order as ProjectAssemblyNames, e.g. "Game.Core" becomes "Game.Core.dll".
            ProjectAssemblyFileNames = assemblyNames.Select(x => x + ".dll").ToList().AsReadOnly();
        }

        public static List<string> IgnoredProjectAssembliesNames => _ignoredProjectAssembliesNames;

        public static ReadOnlyCollection<string> ProjectAssemblyFileNames { get; private set; }

        public static ReadOnlyCollection<string> ProjectAssemblyNames { get; private set; }

        public static List<System.Reflection.Assembly> GetAssemblies()
        {
            var searchNames = ProjectAssemblyNames;
            // Several loaded assemblies can share a simple name. Grouping keeps only the first per
            // name, so ToDictionary does not throw on a duplicate key.
            var loadedAssemblies = AppDomain.CurrentDomain.GetAssemblies().GroupBy(x => x.GetName().Name).ToDictionary(x => x.Key, x => x.First());
            var list = new List<System.Reflection.Assembly>(searchNames.Count);

            foreach (var name in searchNames)
            {
                // An assembly that is not loaded is logged and skipped. The result can then be
                // shorter than ProjectAssemblyNames, but it keeps the same order.
                if (loadedAssemblies.TryGetValue(name, out var assembly))
                {
                    list.Add(assembly);
                }
                else
                {
                    UnityEngine.Debug.LogError($"Unable to find assembly '{name}' loaded in the current app domain.");
                }
            }

            return list;
        }

        public static List<Type> GetTypes<T>(bool includeAbstractTypesAndInterfaces)
        {
            return GetTypes(typeof(T), includeAbstractTypesAndInterfaces);
        }

        /// <summary>
        /// Can return requestedType itself when a project assembly declares it. If any type in an
        /// assembly fails to load, assembly.GetTypes throws and the whole search ends.
        /// </summary>
        public static List<Type> GetTypes(Type requestedType, bool includeAbstractTypesAndInterfaces)
        {
            var list = new List<Type>();

            foreach (var assembly in GetAssemblies())
            {
                foreach (var type in assembly.GetTypes())
                {
                    if (!requestedType.IsAssignableFrom(type)) continue;
                    // Static classes are abstract and sealed, so excluding abstract types also
                    // excludes them.
                    if (!includeAbstractTypesAndInterfaces && (type.IsAbstract || type.IsInterface)) continue;

                    list.Add(type);
                }
            }

            return list;
        }

        /// <summary>
        /// A reference blocks an assembly only while that reference is still queued. References to
        /// engine, ignored or already placed assemblies are never waited on.
        /// </summary>
        private static List<string> GetProjectAssemblies()
        {
            // Player assemblies only, so editor-only assemblies are never in the list.
            var compilationAssemblies = CompilationPipeline.GetAssemblies(AssembliesType.Player);
            compilationAssemblies = compilationAssemblies.Where(x => !IgnoredProjectAssembliesNames.Contains(x.name)).ToArray();
            var projectAssembliesInOrder = new List<string>(compilationAssemblies.Length);

            // Counts requeues in a row. When it reaches the queue length, every remaining assembly
            // has been requeued since the last placement, so no further pass can place any of
            // them.
            int valuesWithoutChange = 0;
            Queue<UnityEditor.Compilation.Assembly> remainingAssemblies = new Queue<UnityEditor.Compilation.Assembly>(compilationAssemblies);

            while (remainingAssemblies.Count > 0)
            {
                // Example: A and B reference each other. A is requeued (count 1), B is requeued
                // (count 2), and 2 >= 2 throws, listing both with their references.
                if (valuesWithoutChange >= remainingAssemblies.Count)
                {
                    string message = $"Unable to determine load order for assemblies. Either there is a circular dependency or the code is bugged.";

                    foreach (var missing in remainingAssemblies)
                    {
                        message += $"{Environment.NewLine}{missing.name}";

                        foreach (var dependency in missing.assemblyReferences)
                        {
                            message += $"{Environment.NewLine}    Ref: {dependency.name}";
                        }
                    }

                    throw new Exception(message);
                }

                bool hasUnloadedDependencies = false;

                var assemblyCurrent = remainingAssemblies.Dequeue();

                foreach (var dependency in assemblyCurrent.assemblyReferences)
                {
                    foreach (var reference in remainingAssemblies)
                    {
                        if (reference.name == dependency.name)
                        {
                            hasUnloadedDependencies = true;
                            break;
                        }
                    }

                    if (hasUnloadedDependencies) break;
                }

                if (hasUnloadedDependencies)
                {
                    valuesWithoutChange++;
                    remainingAssemblies.Enqueue(assemblyCurrent);
                }
                else
                {
                    // Reset because one more assembly has been placed, which may unblock the ones
                    // already requeued.
                    valuesWithoutChange = 0;
                    projectAssembliesInOrder.Add(assemblyCurrent.name);
                }
            }

            return projectAssembliesInOrder;
        }
    }

    /// <summary>
    /// Calls the editor's non-public EditorCompilationInterface through reflection to compile
    /// scripts into a chosen directory.
    /// </summary>
    public static class UnityBuildUtility
    {
        private static readonly Func<EditorScriptCompilationOptions, BuildTargetGroup, BuildTarget, CompileStatus> _compileScripts;
        private static readonly Action _dirtyAllScripts;
        private static readonly Func<string> _getCompileScriptsOutputDirectory;
        private static readonly MethodInfo _methodCompileScripts;
        private static readonly MethodInfo _methodPollCompilation;
        private static readonly Func<CompileStatus> _pollCompilation;
        private static readonly Action<string> _setCompileScriptsOutputDirectory;
        private static readonly Type _typeEditorCompilationInterface;
        private static readonly Type _typeEditorScriptCompilationOptions;

        static UnityBuildUtility()
        {
            var assembly = typeof(UnityEditor.Editor).Assembly;
            const BindingFlags flags = BindingFlags.Static | BindingFlags.NonPublic;

            // With throwOnError set, a missing internal type throws here, and every later use of
            // this class fails with TypeInitializationException.
            _typeEditorCompilationInterface = assembly.GetType("UnityEditor.Scripting.ScriptCompilation.EditorCompilationInterface", true);
            _typeEditorScriptCompilationOptions = assembly.GetType("UnityEditor.Scripting.ScriptCompilation.EditorScriptCompilationOptions", true);

            _dirtyAllScripts = (Action)_typeEditorCompilationInterface.GetMethod("DirtyAllScripts", flags).CreateDelegate(typeof(Action));
            _getCompileScriptsOutputDirectory = (Func<string>)_typeEditorCompilationInterface.GetMethod("GetCompileScriptsOutputDirectory", flags).CreateDelegate(typeof(Func<string>));
            _setCompileScriptsOutputDirectory = (Action<string>)_typeEditorCompilationInterface.GetMethod("SetCompileScriptsOutputDirectory", flags).CreateDelegate(typeof(Action<string>));

            _methodCompileScripts = _typeEditorCompilationInterface.GetMethod("CompileScripts", new Type[] { _typeEditorScriptCompilationOptions, typeof(BuildTargetGroup), typeof(BuildTarget), typeof(string[]) });
            // Options are passed as their int value, so the numeric values declared in
            // EditorScriptCompilationOptions below are what the compiler receives.
            _compileScripts = (options, targetGroup, target) => (CompileStatus)_methodCompileScripts.Invoke(null, new object[] { (int)options, targetGroup, target, Array.Empty<string>() });

            _methodPollCompilation = _typeEditorCompilationInterface.GetMethod("PollCompilation", flags);
            _pollCompilation = () => (CompileStatus)_methodPollCompilation.Invoke(null, Array.Empty<object>());
        }

        public static bool BuildScripts(BuildScriptsType buildType, BuildTargetGroup targetGroup, BuildTarget target, string outputDirectory)
        {
            return BuildScripts(BuildTypeToCompilationOptions(buildType), targetGroup, target, outputDirectory);
        }

        private static bool BuildScripts(EditorScriptCompilationOptions options, BuildTargetGroup targetGroup, BuildTarget target, string outputDirectory)
        {
            // Marks every script dirty so that all assemblies are rebuilt, not only the changed
            // ones.
            _dirtyAllScripts();
            // Saved so the finally block can restore the editor's own output directory.
            var oldOutputDirectory = _getCompileScriptsOutputDirectory();

            try
            {
                _setCompileScriptsOutputDirectory(outputDirectory);
                if (!Directory.Exists(outputDirectory)) Directory.CreateDirectory(outputDirectory);

                // Subscribed only for this build. The finally block removes it, so later editor
                // compiles are not logged through this handler.
                CompilationPipeline.assemblyCompilationFinished += OnAssemblyCompilationFinished;

                var status = _compileScripts(options, targetGroup, target);
                // Any other status means no compile was started. Returning here still runs the
                // finally block.
                if (status != CompileStatus.CompilationStarted && status != CompileStatus.Compiling)
                {
                    UnityEngine.Debug.LogError($"CompileScripts failed, status: {status}");
                    return false;
                }

                // Blocks the calling thread, polling every 50 ms, until the status leaves
                // Started/Compiling.
                while (status == CompileStatus.CompilationStarted || status == CompileStatus.Compiling)
                {
                    System.Threading.Thread.Sleep(50);
                    status = _pollCompilation();
                }

                if (status == CompileStatus.CompilationComplete)
                    UnityEngine.Debug.Log($"Script building complete. Compilation Status: {status}");
                else
                    UnityEngine.Debug.LogError($"Script building complete. Compilation Status: {status}");

                // Idle also counts as success. Only CompilationFailed, or any other status,
                // returns false.
                return status == CompileStatus.CompilationComplete || status == CompileStatus.Idle;
            }
            finally
            {
                CompilationPipeline.assemblyCompilationFinished -= OnAssemblyCompilationFinished;
                _setCompileScriptsOutputDirectory(oldOutputDirectory);
            }
        }

        private static EditorScriptCompilationOptions BuildTypeToCompilationOptions(BuildScriptsType buildType)
        {
            switch (buildType)
            {
                // Release sends no flags at all (value 0).
                case BuildScriptsType.Release: return EditorScriptCompilationOptions.BuildingEmpty;
                case BuildScriptsType.Development: return EditorScriptCompilationOptions.BuildingDevelopmentBuild;
                case BuildScriptsType.Editor: return EditorScriptCompilationOptions.BuildingForEditor;
                default: throw new ArgumentException("Build type not currently supported.", nameof(buildType));
            }
        }

        /// <summary>
        /// Only errors and warnings are logged. Other message types are dropped.
        /// </summary>
        private static void OnAssemblyCompilationFinished(string path, CompilerMessage[] messages)
        {
            foreach (var message in messages)
            {
                switch (message.type)
                {
                    case CompilerMessageType.Error:
                        UnityEngine.Debug.LogError($"{message.message}{Environment.NewLine}{message.file}[{message.line}:{message.column}]{Environment.NewLine}Assembly: {path}");
                        break;
                    case CompilerMessageType.Warning:
                        UnityEngine.Debug.LogWarning($"{message.message}{Environment.NewLine}{message.file}[{message.line}:{message.column}]{Environment.NewLine}Assembly: {path}");
                        break;
                }
            }
        }

        /// <summary>
        /// The reflected return value is cast to this enum, so declaration order sets the values:
        /// Idle is 0 and CompilationComplete is 4.
        /// </summary>
        private enum CompileStatus
        {
            Idle,
            Compiling,
            CompilationStarted,
            CompilationFailed,
            CompilationComplete
        }

        /// <summary>
        /// Only the numeric values reach the internal compiler, never these names.
        /// </summary>
        [Flags]
        private enum EditorScriptCompilationOptions
        {
            BuildingEmpty = 0,
            BuildingDevelopmentBuild = 1,
            BuildingForEditor = 2,
            BuildingEditorOnlyAssembly = 4,
            BuildingForIl2Cpp = 8,
            BuildingWithAsserts = 16,
            BuildingIncludingTestAssemblies = 32,
            BuildingPredefinedAssembliesAllowUnsafeCode = 64,
            BuildingForHeadlessPlayer = 128
        }
    }

    public static class UnityEditorModules
    {
        /// <summary>
        /// If a lookup throws, the error is logged and any flags not yet set stay false. False can
        /// therefore also mean the check failed.
        /// </summary>
        static UnityEditorModules()
        {
            try
            {
                var isInstalled = GetInstalledModuleCheck();
                IsWindowsInstalled = isInstalled.Invoke(UnityEditor.BuildTarget.StandaloneWindows64);
                IsMacOSInstalled = isInstalled.Invoke(UnityEditor.BuildTarget.StandaloneOSX);
                IsLinuxInstalled = isInstalled.Invoke(UnityEditor.BuildTarget.StandaloneLinux64);
                IsAndroidInstalled = isInstalled.Invoke(UnityEditor.BuildTarget.Android);
            }
            catch (Exception ex)
            {
                UnityEngine.Debug.LogError("Unable to determine installed unity modules.");
                UnityEngine.Debug.LogException(ex);
            }
        }

        public static bool IsAndroidInstalled { get; private set; }

        public static bool IsLinuxInstalled { get; private set; }

        public static bool IsMacOSInstalled { get; private set; }

        public static bool IsWindowsInstalled { get; private set; }

        private static Func<UnityEditor.BuildTarget, bool> GetInstalledModuleCheck()
        {
            // If this type is not found, GetType returns null, the GetMethod call throws, and the
            // static constructor catches that.
            var managerType = Type.GetType("UnityEditor.Modules.ModuleManager,UnityEditor.dll");
            var methodIsPlatformSupportLoaded = managerType.GetMethod("IsPlatformSupportLoaded", BindingFlags.NonPublic | BindingFlags.Static);
            var methodGetTargetStringFromBuildTarget = managerType.GetMethod("GetTargetStringFromBuildTarget", BindingFlags.NonPublic | BindingFlags.Static);

            return (target) =>
            {
                // Platform support is looked up by a target string, so the BuildTarget is
                // converted first.
                var targetName = (string)methodGetTargetStringFromBuildTarget.Invoke(null, new object[] { target });
                return (bool)methodIsPlatformSupportLoaded.Invoke(null, new object[] { targetName });
            };
        }
    }
}

using System;
using System.IO;
using System.Reflection;
using System.Threading;
using UnityEditor;
using UnityEditor.Compilation;
using UnityEngine;
using CompilerMessage = UnityEditor.Compilation.CompilerMessage;

namespace Dorteria.ModTools.Editor
{
    /// <summary>
    /// Provides helpful methods for interacting with the Unity build system on multiple platforms.
    /// </summary>
    public static class UnityBuildUtility
    {
        /// <summary>
        /// Callback to the result of UnityEditor.Scripting.ScriptCompilation.EditorCompilationInterface.DirtyAllScripts.
        /// </summary>
        private static Action _dirtyAllScripts;

        /// <summary>
        /// Callback to the result of UnityEditor.Scripting.ScriptCompilation.EditorCompilationInterface.GetCompileScriptsOutputDirectory.
        /// </summary>
        private static Func<string> _getCompileScriptsOutputDirectory;

        /// <summary>
        /// Reflection info for the CompileScripts method.
        /// </summary>
        private static MethodInfo _methodCompileScripts;

        /// <summary>
        /// Reflection info for the PollCompilation method.
        /// </summary>
        private static MethodInfo _methodPollCompilation;

        /// <summary>
        /// Callback to the result of UnityEditor.Scripting.ScriptCompilation.EditorCompilationInterface.SetCompileScriptsOutputDirectory.
        /// </summary>
        private static Action<string> _setCompileScriptsOutputDirectory;

        /// <summary>
        /// Callback to the result of UnityEditor.Scripting.ScriptCompilation.EditorCompilationInterface.CompilationTask.CompileScripts.
        /// </summary>
        private static Func<EditorScriptCompilationOptions, BuildTargetGroup, BuildTarget, CompileStatus> _compileScripts;

        /// <summary>
        /// Callback to the result of UnityEditor.Scripting.ScriptCompilation.EditorCompilationInterface.CompilationTask.PollCompilation().
        /// </summary>
        private static Func<CompileStatus> _pollCompilation;

        /// <summary>
        /// Reflection info for the UnityEditor.Scripting.ScriptCompilation.EditorScriptCompilationOptions enum type.
        /// </summary>
        private static Type _typeEditorScriptCompilationOptions;

        /// <summary>
        /// Reflection info for the UnityEditor.Scripting.ScriptCompilation.EditorCompilationInterface type.
        /// </summary>
        private static Type _typeEditorCompilationInterface;

        /// <summary>
        /// Binds the editor's internal compilation API by reflection once per domain load. The type
        /// lookups pass true, so a missing type makes the type initializer throw, and every later
        /// use of this class fails with TypeInitializationException.
        /// </summary>
        static UnityBuildUtility()
        {
            var editorAssembly = typeof(UnityEditor.Editor).Assembly;
            // These flags only find public static members, so the methods must be public on that
            // internal type or GetMethod returns null.
            var publicStaticFlags = BindingFlags.Static | BindingFlags.Public;
            _typeEditorCompilationInterface = editorAssembly
                .GetType("UnityEditor.Scripting.ScriptCompilation.EditorCompilationInterface", true);
            _typeEditorScriptCompilationOptions = editorAssembly
                .GetType("UnityEditor.Scripting.ScriptCompilation.EditorScriptCompilationOptions", true);

            // CreateDelegate needs the exact signature to match. Any mismatch throws here, so
            // failures show up at first use rather than mid-build.
            _dirtyAllScripts = (Action)_typeEditorCompilationInterface
                .GetMethod("DirtyAllScripts", publicStaticFlags)
                .CreateDelegate(typeof(Action));

            _getCompileScriptsOutputDirectory = (Func<string>)_typeEditorCompilationInterface
                .GetMethod("GetCompileScriptsOutputDirectory", publicStaticFlags)
                .CreateDelegate(typeof(Func<string>));

            _setCompileScriptsOutputDirectory = (Action<string>)_typeEditorCompilationInterface
                .GetMethod("SetCompileScriptsOutputDirectory", publicStaticFlags)
                .CreateDelegate(typeof(Action<string>));

            // CompileScripts takes an internal enum that this code can't name, so it is invoked
            // through MethodInfo rather than a typed delegate.
            _methodCompileScripts = _typeEditorCompilationInterface.GetMethod("CompileScripts",
                new[] { _typeEditorScriptCompilationOptions, typeof(BuildTargetGroup), typeof(BuildTarget) });
            // The options are boxed as int. This relies on reflection converting the int to the
            // internal enum and on the local flag values matching the editor's.
            _compileScripts = (options, targetGroup, target) => (CompileStatus)_methodCompileScripts.Invoke(null, new object[]
            {
                (int)options,
                targetGroup,
                target
            });

            // This lookup uses the same public static flags; a null result would only surface when
            // the delegate is first invoked.
            _methodPollCompilation = _typeEditorCompilationInterface.GetMethod("PollCompilation", publicStaticFlags);
            _pollCompilation = () => (CompileStatus)_methodPollCompilation.Invoke(null, new object[] { });
        }

        /// <summary>
        /// Configures the supplied actions to read build messages and handles the building of the project via the editor
        /// interface.
        /// </summary>
        /// <param name="buildType">
        /// The type of build to perform.  This build type will allow for special case handling of the compilation
        /// based on if editor assemblies should be built or not.
        /// </param>
        /// <param name="targetGroup">
        /// The targetGroup of the build.
        /// </param>
        /// <param name="target">
        /// The target of the build.
        /// </param>
        /// <param name="outputDirectory">
        /// The output directory of the build
        /// </param>
        /// <returns>True if the process was successful, otherwise false.</returns>
        public static bool BuildScripts(BuildScriptsType buildType, BuildTargetGroup targetGroup, BuildTarget target, string outputDirectory)
        {
            return BuildScripts(BuildTypeToCompilationOptions(buildType), targetGroup, target, outputDirectory);
        }

        /// <summary>
        /// Configures the supplied actions to read build messages and handles the building of the project via the editor
        /// interface.
        /// </summary>
        /// <param name="options">
        /// The build options to use.
        /// </param>
        /// <param name="targetGroup">
        /// The targetGroup of the build.
        /// </param>
        /// <param name="target">
        /// The target of the build.
        /// </param>
        /// <param name="outputDirectory">
        /// The output directory of the build
        /// </param>
        /// <returns>True if the process was successful, otherwise false.</returns>
        private static bool BuildScripts(EditorScriptCompilationOptions options, BuildTargetGroup targetGroup, BuildTarget target, string outputDirectory)
        {
            // Marks every script dirty so the compile rebuilds all assemblies into the new folder
            // instead of skipping ones that are up to date.
            _dirtyAllScripts();
            // The editor's current output directory is captured before any change, so the finally
            // block can restore it even if the build throws.
            var oldScriptOutput = _getCompileScriptsOutputDirectory();

            try
            {
                // The redirect happens inside try, so a failure after this point still restores
                // the previous output directory.
                _setCompileScriptsOutputDirectory(outputDirectory);

                if (!Directory.Exists(outputDirectory))
                {
                    Directory.CreateDirectory(outputDirectory);
                }

                // Subscribed only for the duration of this build and removed in finally, so
                // repeated builds never stack handlers or log twice.
                CompilationPipeline.assemblyCompilationFinished += OnAssemblyCompilationFinished;

                var buildStatus = _compileScripts(options, targetGroup, target);

                // Any other initial status means nothing was started, so polling would return
                // immediately. That case is reported as a failure here.
                if (buildStatus != CompileStatus.CompilationStarted && buildStatus != CompileStatus.Compiling)
                {
                    Debug.LogError($"CompileScripts failed, status: {buildStatus}");
                    return false;
                }

                // Blocks the editor thread, polling every 50 ms until the status leaves the
                // started or compiling states. There is no timeout.
                while (buildStatus == CompileStatus.CompilationStarted || buildStatus == CompileStatus.Compiling)
                {
                    Thread.Sleep(50);
                    buildStatus = _pollCompilation();
                }

                if (buildStatus != CompileStatus.CompilationComplete)
                {
                    Debug.LogError($"Script building complete. Compilation Status: {buildStatus}");
                }
                else
                {
                    Debug.Log($"Script building complete. Compilation Status: {buildStatus}");
                }

                // Idle also counts as success, although it is logged above as an error.
                return buildStatus == CompileStatus.CompilationComplete || buildStatus == CompileStatus.Idle;
            }
            finally
            {
                CompilationPipeline.assemblyCompilationFinished -= OnAssemblyCompilationFinished;
                _setCompileScriptsOutputDirectory(oldScriptOutput);
            }
        }

        /// <summary>
        /// Release maps to no flags at all (0), so it is neither a development nor an editor build.
        /// </summary>
        private static EditorScriptCompilationOptions BuildTypeToCompilationOptions(BuildScriptsType buildType)
        {
            switch (buildType)
            {
                case BuildScriptsType.Release:
                    return EditorScriptCompilationOptions.BuildingEmpty;
                case BuildScriptsType.Development:
                    return EditorScriptCompilationOptions.BuildingDevelopmentBuild;
                case BuildScriptsType.Editor:
                    return EditorScriptCompilationOptions.BuildingForEditor;
                default:
                    throw new ArgumentException("Build type not currently supported.", nameof(buildType));
            }
        }

        /// <summary>
        /// Only errors and warnings are logged; other message types are dropped. Each entry carries
        /// its source file, line and column, and the assembly path.
        /// </summary>
        private static void OnAssemblyCompilationFinished(string path, CompilerMessage[] messages)
        {
            foreach (var message in messages)
            {
                switch (message.type)
                {
                    case CompilerMessageType.Error:
                        Debug.LogError($"{message.message}{Environment.NewLine}{message.file}[{message.line}:{message.column}]{Environment.NewLine}Assembly: {path}");
                        break;
                    case CompilerMessageType.Warning:
                        Debug.LogWarning($"{message.message}{Environment.NewLine}{message.file}[{message.line}:{message.column}]{Environment.NewLine}Assembly: {path}");
                        break;
                }
            }
        }

        /// <summary>
        /// Values are cast directly from the editor's returned enum, so the order must match the
        /// internal type.
        /// </summary>
        private enum CompileStatus
        {
            Idle = 0,
            Compiling,
            CompilationStarted,
            CompilationFailed,
            CompilationComplete
        }

        /// <summary>
        /// These values are passed to the editor as raw ints, so each bit must match the editor's
        /// internal enum.
        /// </summary>
        [Flags]
        private enum EditorScriptCompilationOptions
        {
            BuildingEmpty = 0,
            BuildingDevelopmentBuild = 1 << 0,
            BuildingForEditor = 1 << 1,
            BuildingEditorOnlyAssembly = 1 << 2,
            BuildingForIl2Cpp = 1 << 3,
            BuildingWithAsserts = 1 << 4,
            BuildingIncludingTestAssemblies = 1 << 5,
            BuildingPredefinedAssembliesAllowUnsafeCode = 1 << 6,
            BuildingForHeadlessPlayer = 1 << 7,
        }
    }
}

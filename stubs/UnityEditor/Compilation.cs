// Stand-in for the Unity Editor's script compilation: finds the project's player script assemblies
// (Assembly-CSharp for scripts outside Editor folders, one per .asmdef) and compiles them with Roslyn.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;

namespace UnityEditor.Compilation
{
    public enum AssembliesType { Editor = 0, Player = 1 }
    public enum CompilerMessageType { Error = 0, Warning = 1 }
    public struct CompilerMessage { public string message; public string file; public int line; public int column; public CompilerMessageType type; }

    public class Assembly
    {
        public string name { get; internal set; }
        public string outputPath { get; internal set; }
        public string[] sourceFiles { get; internal set; }
        public Assembly[] assemblyReferences { get; internal set; }
    }

    public static class CompilationPipeline
    {
        internal static string OutputDirectory = "Library/ScriptAssemblies";
        public static event Action<string, CompilerMessage[]> assemblyCompilationFinished;

        public static Assembly[] GetAssemblies(AssembliesType assembliesType)
        {
            var root = Directory.GetCurrentDirectory();
            var assets = Path.Combine(root, "Assets");
            var output = Path.Combine(root, OutputDirectory);
            var definitions = Directory.GetFiles(assets, "*.asmdef", SearchOption.AllDirectories).Select(f => (dir: Path.GetDirectoryName(f), json: JsonNode.Parse(File.ReadAllText(f)))).ToList();
            bool IsEditor(string file) => file.Replace('\\', '/').Split('/').Contains("Editor");
            // A script outside every .asmdef folder always lands in Assembly-CSharp. Unity puts
            // scripts under Plugins or Standard Assets into Assembly-CSharp-firstpass.
            string Owner(string file) => definitions.Where(d => file.StartsWith(d.dir + Path.DirectorySeparatorChar)).OrderByDescending(d => d.dir.Length).Select(d => (string)d.json["name"]).FirstOrDefault() ?? "Assembly-CSharp";
            var scripts = Directory.GetFiles(assets, "*.cs", SearchOption.AllDirectories).ToLookup(f => IsEditor(Path.GetRelativePath(assets, f)));
            var sources = scripts[false].GroupBy(Owner).ToDictionary(g => g.Key, g => g.ToArray());
            var result = sources.Keys.Select(n => new Assembly { name = n, outputPath = Path.Combine(output, n + ".dll"), sourceFiles = sources[n] }).ToList();
            foreach (var assembly in result)
            {
                // Assembly-CSharp references every .asmdef assembly. A .asmdef reference is
                // matched by name only, so a "GUID:" reference is not found. Unity honours
                // autoReferenced and GUID references.
                var references = assembly.name == "Assembly-CSharp" ? result.Where(x => x != assembly).Select(x => x.name)
                    : definitions.Where(d => (string)d.json["name"] == assembly.name).SelectMany(d => d.json["references"]?.AsArray().Select(x => (string)x) ?? Enumerable.Empty<string>());
                assembly.assemblyReferences = result.Where(x => references.Contains(x.name)).ToArray();
            }
            if (assembliesType == AssembliesType.Editor && scripts[true].Any())
                result.Add(new Assembly { name = "Assembly-CSharp-Editor", outputPath = Path.Combine(output, "Assembly-CSharp-Editor.dll"), sourceFiles = scripts[true].ToArray(), assemblyReferences = result.ToArray() });
            return result.ToArray();
        }

        /// <summary>
        /// Compiles the player assemblies, referenced ones first, into outputDirectory; returns the errors.
        /// For the editor it defines UNITY_EDITOR and adds the Editor folders' scripts as Assembly-CSharp-Editor.
        /// </summary>
        internal static List<string> Compile(string outputDirectory, bool forEditor = false)
        {
            Directory.CreateDirectory(outputDirectory);
            var errors = new List<string>();
            var done = new HashSet<string>();
            var assemblies = GetAssemblies(forEditor ? AssembliesType.Editor : AssembliesType.Player).ToList();
            var platform = ((string)AppContext.GetData("TRUSTED_PLATFORM_ASSEMBLIES")).Split(Path.PathSeparator).Select(x => MetadataReference.CreateFromFile(x)).ToList();
            platform.Add(MetadataReference.CreateFromFile(typeof(UnityEngine.Object).Assembly.Location));
            platform.AddRange(AppDomain.CurrentDomain.GetAssemblies().Where(x => !x.IsDynamic && x.GetName().Name.StartsWith("Dorteria.") && !x.GetName().Name.EndsWith(".Editor")).Select(x => MetadataReference.CreateFromFile(x.Location)));
            while (assemblies.Count > 0)
            {
                // With a reference cycle the first remaining assembly is compiled anyway, without
                // the references not yet built. Unity stops with a cyclic-dependency error.
                var next = assemblies.FirstOrDefault(a => a.assemblyReferences.All(r => done.Contains(r.name))) ?? assemblies[0];
                assemblies.Remove(next);
                var path = Path.Combine(outputDirectory, next.name + ".dll");
                // UNITY_EDITOR is the only symbol defined. Unity also defines platform and version
                // symbols, and DEVELOPMENT_BUILD for development builds.
                var compilation = CSharpCompilation.Create(next.name, next.sourceFiles.Select(f => CSharpSyntaxTree.ParseText(File.ReadAllText(f), new CSharpParseOptions(preprocessorSymbols: forEditor ? new[] { "UNITY_EDITOR" } : null), f)),
                    platform.Concat(next.assemblyReferences.Where(r => done.Contains(r.name)).Select(r => MetadataReference.CreateFromFile(Path.Combine(outputDirectory, r.name + ".dll")))),
                    new CSharpCompilationOptions(OutputKind.DynamicallyLinkedLibrary, nullableContextOptions: NullableContextOptions.Disable));
                var emitted = compilation.Emit(path);
                var messages = emitted.Diagnostics.Where(d => d.Severity >= DiagnosticSeverity.Warning).Select(d => new CompilerMessage
                {
                    message = d.GetMessage(), file = d.Location.GetLineSpan().Path, line = d.Location.GetLineSpan().StartLinePosition.Line + 1,
                    column = d.Location.GetLineSpan().StartLinePosition.Character + 1, type = d.Severity == DiagnosticSeverity.Error ? CompilerMessageType.Error : CompilerMessageType.Warning
                }).ToArray();
                errors.AddRange(messages.Where(m => m.type == CompilerMessageType.Error).Select(m => m.file + "(" + m.line + "): " + m.message));
                assemblyCompilationFinished?.Invoke(path, messages);
                done.Add(next.name);
            }
            return errors;
        }
    }
}

namespace UnityEditor.Scripting.ScriptCompilation
{
    [Flags]
    internal enum EditorScriptCompilationOptions { BuildingEmpty = 0, BuildingDevelopmentBuild = 1, BuildingForEditor = 2 }
    internal enum CompileStatus { Idle = 0, Compiling, CompilationStarted, CompilationFailed, CompilationComplete }

    /// <summary>The editor's compile entry points, bound by reflection by the tools; the compile runs at once.</summary>
    internal static class EditorCompilationInterface
    {
        static CompileStatus _status = CompileStatus.Idle;
        public static void DirtyAllScripts() { }
        public static string GetCompileScriptsOutputDirectory() => Compilation.CompilationPipeline.OutputDirectory;
        public static void SetCompileScriptsOutputDirectory(string directory) => Compilation.CompilationPipeline.OutputDirectory = directory;

        public static CompileStatus CompileScripts(EditorScriptCompilationOptions options, BuildTargetGroup targetGroup, BuildTarget target)
        {
            var directory = Path.Combine(Directory.GetCurrentDirectory(), Compilation.CompilationPipeline.OutputDirectory);
            _status = Compilation.CompilationPipeline.Compile(directory, (options & EditorScriptCompilationOptions.BuildingForEditor) != 0).Count == 0 ? CompileStatus.CompilationComplete : CompileStatus.CompilationFailed;
            return CompileStatus.Compiling;
        }

        public static CompileStatus PollCompilation() => _status;
    }
}

/*
 * Builds a list of the project's player-build assembly names from Unity's compilation pipeline,
 * minus a fixed ignore list, and orders it so that each assembly comes after any listed assembly
 * it references. The static constructor computes this list once and keeps it both as names and as
 * ".dll" file names. GetAssemblies maps those names to assemblies already loaded in the current
 * app domain, and GetTypes scans them for types assignable to a requested type.
 */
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

    public static class ProjectAssemblies
    {
        private static readonly List<string> _ignoredProjectAssembliesNames;

        static ProjectAssemblies()
        {
            // This list must be filled before GetProjectAssemblies runs, because that method
            // filters through IgnoredProjectAssembliesNames. Changing the list later does not
            // affect the names already computed.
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

            var assemblyNames = GetProjectAssemblies();
            ProjectAssemblyNames = assemblyNames.AsReadOnly();
            ProjectAssemblyFileNames = assemblyNames.Select(x => x + ".dll").ToList().AsReadOnly();
        }

        public static List<string> IgnoredProjectAssembliesNames => _ignoredProjectAssembliesNames;

        public static ReadOnlyCollection<string> ProjectAssemblyFileNames { get; private set; }

        public static ReadOnlyCollection<string> ProjectAssemblyNames { get; private set; }

        public static List<System.Reflection.Assembly> GetAssemblies()
        {
            // Grouping by simple name keeps the first loaded assembly for each name, so two loaded
            // assemblies with the same name do not make ToDictionary throw.
            var loadedAssemblies = AppDomain.CurrentDomain.GetAssemblies().GroupBy(x => x.GetName().Name).ToDictionary(x => x.Key, x => x.First());
            var list = new List<System.Reflection.Assembly>(ProjectAssemblyNames.Count);

            foreach (var name in ProjectAssemblyNames)
            {
                if (loadedAssemblies.TryGetValue(name, out var assembly))
                {
                    list.Add(assembly);
                }
                else
                {
                    // A missing assembly is logged and skipped, so the result can be shorter than
                    // ProjectAssemblyNames while still keeping the dependency order.
                    UnityEngine.Debug.LogError($"Unable to find assembly '{name}' loaded in the current app domain.");
                }
            }

            return list;
        }

        public static List<Type> GetTypes<T>(bool includeAbstractTypesAndInterfaces)
        {
            return GetTypes(typeof(T), includeAbstractTypesAndInterfaces);
        }

        public static List<Type> GetTypes(Type requestedType, bool includeAbstractTypesAndInterfaces)
        {
            var list = new List<Type>();

            foreach (var assembly in GetAssemblies())
            {
                foreach (var type in assembly.GetTypes())
                {
                    // IsAssignableFrom also matches requestedType itself, as well as derived
                    // classes and implementing types.
                    if (!requestedType.IsAssignableFrom(type)) continue;
                    if (!includeAbstractTypesAndInterfaces && (type.IsAbstract || type.IsInterface)) continue;

                    list.Add(type);
                }
            }

            return list;
        }

        private static List<string> GetProjectAssemblies()
        {
            var compilationAssemblies = CompilationPipeline.GetAssemblies(AssembliesType.Player);
            compilationAssemblies = compilationAssemblies.Where(x => !IgnoredProjectAssembliesNames.Contains(x.name)).ToArray();
            var projectAssembliesInOrder = new List<string>(compilationAssemblies.Length);

            int successiveRequeues = 0;
            Queue<UnityEditor.Compilation.Assembly> remainingAssemblies = new Queue<UnityEditor.Compilation.Assembly>(compilationAssemblies);

            while (remainingAssemblies.Count > 0)
            {
                // successiveRequeues counts requeues since an assembly was last placed. Once it
                // reaches the queue length, every remaining assembly has been tried without
                // progress. For example, if A references B and B references A, A is requeued
                // (count 1), then B is requeued (count 2), and 2 >= 2 throws.
                if (successiveRequeues >= remainingAssemblies.Count)
                {
                    string message = $"Unable to determine load order for assemblies. Either there is a circular dependency or the code is bugged.";

                    foreach (var remainingAssembly in remainingAssemblies)
                    {
                        message += $"{Environment.NewLine}{remainingAssembly.name}";

                        foreach (var dependency in remainingAssembly.assemblyReferences)
                        {
                            message += $"{Environment.NewLine}    Ref: {dependency.name}";
                        }
                    }

                    throw new Exception(message);
                }

                bool hasUnloadedDependencies = false;

                var currentAssembly = remainingAssemblies.Dequeue();

                foreach (var dependency in currentAssembly.assemblyReferences)
                {
                    // Only references still waiting in the queue block placement. References that
                    // were filtered out, were never in the list, or are already placed no longer
                    // appear in the queue. The current assembly has already been dequeued, so it
                    // never blocks itself.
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
                    successiveRequeues++;
                    remainingAssemblies.Enqueue(currentAssembly);
                }
                else
                {
                    // Placing an assembly counts as progress, so the stall counter restarts.
                    successiveRequeues = 0;
                    projectAssembliesInOrder.Add(currentAssembly.name);
                }
            }

            return projectAssembliesInOrder;
        }
    }
}

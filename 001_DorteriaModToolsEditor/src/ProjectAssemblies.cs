using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reflection;
using UnityEditor.Compilation;
using UnityEngine;
using Assembly = System.Reflection.Assembly;

namespace Dorteria.ModTools.Editor
{
    public static class ProjectAssemblies
    {
        /// <summary>
        /// Assembly names listed here are left out of ProjectAssemblyNames; the list is set before
        /// GetProjectAssemblies reads it.
        /// </summary>
        public static List<string> IgnoredProjectAssembliesNames { get; }
        public static ReadOnlyCollection<string> ProjectAssemblyFileNames { get; private set; }
        public static ReadOnlyCollection<string> ProjectAssemblyNames { get; private set; }

        static ProjectAssemblies()
        {
            IgnoredProjectAssembliesNames = new List<string>
            {
                "Unity.Analytics.DataPrivacy",
                "UnityEngine.TestRunner",
                "com.unity.multiplayer-hlapi.Runtime",
                "Unity.Timeline",
                "UnityEngine.SpatialTracking",
                "UnityEngine.XR.LegacyInputHelpers"
            };

            var projectAssemblyNames = GetProjectAssemblies();
            ProjectAssemblyNames = projectAssemblyNames.AsReadOnly();
            ProjectAssemblyFileNames = projectAssemblyNames.Select(x => x + ".dll").ToList().AsReadOnly();
        }

        public static List<Assembly> GetAssemblies()
        {
            var projectAssemblies = ProjectAssemblyNames;
            // Grouping by name keeps the first loaded assembly for each name, so duplicate loads
            // do not break ToDictionary.
            var loadedAssemblies = AppDomain.CurrentDomain.GetAssemblies().GroupBy(x => x.GetName().Name)
                .ToDictionary(x => x.Key, x => x.First());

            var list = new List<Assembly>(projectAssemblies.Count);
            foreach (var projectAssembly in projectAssemblies)
            {
                if (loadedAssemblies.TryGetValue(projectAssembly, out var assembly))
                {
                    list.Add(assembly);
                }
                else
                {
                    // Missing assemblies are logged and skipped, so the returned list can be
                    // shorter than ProjectAssemblyNames.
                    Debug.LogError("Unable to find assembly '" + projectAssembly + "' loaded in the current app domain.");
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

            var assemblies = GetAssemblies();
            foreach (var assembly in assemblies)
            {
                // GetTypes throws ReflectionTypeLoadException if any type in an assembly fails to
                // load.
                var types = assembly.GetTypes();
                foreach (var type in types)
                {
                    if (!requestedType.IsAssignableFrom(type))
                    {
                        continue;
                    }

                    if (!includeAbstractTypesAndInterfaces && (type.IsAbstract || type.IsInterface))
                    {
                        continue;
                    }

                    list.Add(type);
                }
            }

            return list;
        }

        /// <summary>
        /// Orders the Player assemblies so that each one comes after any queued assembly it
        /// references. This uses the same deferral counter as DetermineLoadOrder.
        /// </summary>
        private static List<string> GetProjectAssemblies()
        {
            var assemblies = CompilationPipeline.GetAssemblies(AssembliesType.Player);
            var result = new List<string>(assemblies.Length);

            var counter = 0;
            var assemblyQueue = new Queue<UnityEditor.Compilation.Assembly>(assemblies);
            while (assemblyQueue.Count > 0)
            {
                if (counter >= assemblyQueue.Count)
                {
                    throw new Exception(
                        "Unable to determine load order for assemblies. Either there is a circular dependency or the code is bugged.");
                }

                var foundDependency = false;

                var currentAssembly = assemblyQueue.Dequeue();

                // An ignored assembly is dropped without resetting the counter. It also leaves the
                // queue, so assemblies that reference it are no longer held back by it.
                if (IgnoredProjectAssembliesNames.Contains(currentAssembly.name))
                {
                    continue;
                }

                foreach (var reference in currentAssembly.assemblyReferences)
                {
                    foreach (var assembly in assemblyQueue)
                    {
                        if (assembly.name == reference.name)
                        {
                            foundDependency = true;
                            break;
                        }
                    }

                    if (foundDependency)
                    {
                        break;
                    }
                }

                if (foundDependency)
                {
                    counter++;
                    assemblyQueue.Enqueue(currentAssembly);
                }
                else
                {
                    counter = 0;
                    result.Add(currentAssembly.name);
                }
            }

            return result;
        }
    }
}

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Mono.Cecil;
using Mono.Cecil.Rocks;
using UnityEngine;

namespace Dorteria.ModTools.Editor
{
    public class MonoCecilTools
    {
        /// <summary>
        /// Registers the assembly that contains Vector3 up front, so attribute and type imports
        /// that refer to UnityEngine can be resolved.
        /// </summary>
        private class CustomAssemblyResolver : DefaultAssemblyResolver
        {
            public CustomAssemblyResolver()
            {
                var mainAssembly =
                    AssemblyDefinition.ReadAssembly(new System.Uri(typeof(Vector3).Assembly.CodeBase).LocalPath);
                RegisterAssembly(mainAssembly);
            }
        }

        /// <summary>
        /// The assembly file is rewritten only when the attribute is added or its version string
        /// changes; otherwise the method returns early and the file is not touched.
        /// </summary>
        public static void AddOrUpdateUnityAPICompatibilityVersionAttribute(string path, string version)
        {
            var readerParameters = new ReaderParameters();
            readerParameters.AssemblyResolver = new CustomAssemblyResolver();

            using var assembly = AssemblyDefinition.ReadAssembly(path, readerParameters);

            var attribute = assembly.CustomAttributes.FirstOrDefault(x =>
                                                                         x.AttributeType.FullName ==
                                                                         typeof(UnityAPICompatibilityVersionAttribute)
                                                                            .FullName);

            if (attribute == null)
            {
                // A new attribute uses the (string, bool) constructor, with the bool set to true.
                attribute = new CustomAttribute(
                    assembly.MainModule.ImportReference(typeof(UnityAPICompatibilityVersionAttribute)
                                                           .GetConstructor(new[] {typeof(string), typeof(bool)})));

                attribute.ConstructorArguments.Add(new CustomAttributeArgument(
                                                       assembly.MainModule.ImportReference(typeof(string)), version));
                attribute.ConstructorArguments.Add(new CustomAttributeArgument(
                                                       assembly.MainModule.ImportReference(typeof(bool)), true));

                assembly.CustomAttributes.Add(attribute);
            }
            else if (((string)attribute.ConstructorArguments[0].Value) != version)
            {
                // Only the version argument is kept. Clearing drops any second constructor
                // argument that an existing attribute had.
                var type = attribute.ConstructorArguments[0].Type;
                attribute.ConstructorArguments.Clear();
                attribute.ConstructorArguments.Add(new CustomAttributeArgument(type, version));
            }
            else
            {
                return;
            }

            // The assembly is written to memory first and the bytes are saved afterwards, because
            // the file it was read from is still held open.
            byte[] newData;
            using (var ms = new MemoryStream())
            {
                assembly.Write(ms, new WriterParameters {WriteSymbols = false});
                newData = ms.ToArray();
            }

            File.WriteAllBytes(path, newData);
        }

        /// <summary>
        /// Returns file names in an order where each assembly comes after every listed assembly it
        /// references. References to assemblies outside the input are ignored.
        /// </summary>
        public static List<string> DetermineLoadOrder(IEnumerable<string> assemblyPaths)
        {
            var result = new List<string>();

            var readerParameters = new ReaderParameters();
            readerParameters.AssemblyResolver = new CustomAssemblyResolver();

            var assemblies = new List<AssemblyDefinition>();

            try
            {
                foreach (var assemblyPath in assemblyPaths)
                {
                    assemblies.Add(AssemblyDefinition.ReadAssembly(assemblyPath, readerParameters));
                }

                var counter = 0;
                var assemblyQueue = new Queue<AssemblyDefinition>(assemblies);
                while (assemblyQueue.Count > 0)
                {
                    // The counter counts how many times in a row an assembly has been deferred.
                    // Once it reaches the queue length, every remaining assembly still waits on
                    // another one, so no further progress is possible.
                    if (counter >= assemblyQueue.Count)
                    {
                        throw new Exception(
                            "Unable to determine load order for assemblies. Either there is a circular dependency or the code is bugged.");
                    }

                    var foundDependency = false;

                    var currentAssembly = assemblyQueue.Dequeue();
                    foreach (var reference in currentAssembly.MainModule.AssemblyReferences)
                    {
                        foreach (var assembly in assemblyQueue)
                        {
                            // Matching is by simple name only; the version and public key token
                            // are ignored.
                            if (assembly.Name.Name == reference.Name)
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
                        // Any placement is progress, so the count of deferrals starts again.
                        counter = 0;
                        result.Add(currentAssembly.MainModule.FileName);
                    }
                }
            }
            finally
            {
                foreach (var assembly in assemblies)
                {
                    try
                    {
                        assembly.Dispose();
                    }
                    catch (Exception e)
                    {
                        Debug.LogException(e);
                    }
                }
            }

            return result;
        }

        public static List<string> GetAssemblyReferenceNames(string path)
        {
            var readerParameters = new ReaderParameters();
            readerParameters.AssemblyResolver = new CustomAssemblyResolver();

            using var assembly = AssemblyDefinition.ReadAssembly(path, readerParameters);

            return assembly.MainModule.AssemblyReferences.Select(x => x.Name).ToList();
        }

        /// <summary>
        /// References for which the condition returns true are removed and the file is overwritten.
        /// The file is written even when nothing matched.
        /// </summary>
        public static void RemoveAssemblyReferences(string path, Func<AssemblyNameReference, bool> condition)
        {
            var readerParameters = new ReaderParameters();
            readerParameters.AssemblyResolver = new CustomAssemblyResolver();

            using var assembly = AssemblyDefinition.ReadAssembly(path, readerParameters);

            var references = assembly.MainModule.AssemblyReferences;

            // The loop runs backwards so that removing an entry does not skip the one after it.
            for (var i = references.Count - 1; i >= 0; --i)
            {
                if (!condition(references[i]))
                {
                    continue;
                }

                references.RemoveAt(i);
            }

            byte[] newData;
            using (var ms = new MemoryStream())
            {
                assembly.Write(ms, new WriterParameters {WriteSymbols = false});
                newData = ms.ToArray();
            }

            File.WriteAllBytes(path, newData);
        }
    }
}

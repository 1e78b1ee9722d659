/*
 * Reads and rewrites compiled assemblies with Mono.Cecil. It can stamp the
 * UnityAPICompatibilityVersion attribute, strip selected assembly references, list reference
 * names, and order a set of assemblies so that each one comes after the assemblies it references
 * within the set. Each method builds its own resolver that knows the UnityEngine assembly, so the
 * methods share no state and can be called in any order. The methods that modify a file read it
 * fully into memory and write the result back over the same path.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Mono.Cecil;
using UnityEngine;

namespace Dorteria.ModTools.Editor
{
    public class MonoCecilTools
    {
        /// <summary>
        /// Registers the assembly that defines Vector3 with the resolver, so references into
        /// UnityEngine resolve from the resolver's cache.
        /// </summary>
        private class CustomAssemblyResolver : DefaultAssemblyResolver
        {
            public CustomAssemblyResolver()
            {
                // CodeBase is a file URI; converting it through Uri gives a local filesystem path
                // that ReadAssembly accepts.
                var path = new Uri(typeof(Vector3).Assembly.CodeBase).LocalPath;
                var assembly = AssemblyDefinition.ReadAssembly(path);
                RegisterAssembly(assembly);
            }
        }

        /// <summary>
        /// Sets the first constructor argument of the assembly-level
        /// UnityAPICompatibilityVersionAttribute to version. When the attribute is absent, it is
        /// added through the (string, bool) constructor with true as the second argument. If the
        /// existing value already equals version, the file is left untouched.
        /// </summary>
        public static void AddOrUpdateUnityAPICompatibilityVersionAttribute(string path, string version)
        {
            using var assemblyResolver = new CustomAssemblyResolver();
            var readerParameters = new ReaderParameters { AssemblyResolver = assemblyResolver, InMemory = true };
            using (var assemblyDefinition = AssemblyDefinition.ReadAssembly(path, readerParameters))
            {
                // The attribute is matched by full type name because the Cecil type reference and
                // the runtime type are different objects.
                var attribute = assemblyDefinition.CustomAttributes.FirstOrDefault(x =>
                    x.AttributeType.FullName == typeof(UnityAPICompatibilityVersionAttribute).FullName);
                if (attribute == null)
                {
                    // The constructor and the string and bool types are imported into the main
                    // module so the written assembly refers to them correctly.
                    attribute = new CustomAttribute(assemblyDefinition.MainModule.ImportReference(
                        typeof(UnityAPICompatibilityVersionAttribute).GetConstructor(new[]
                            {typeof(string), typeof(bool)})));
                    attribute.ConstructorArguments.Add(
                        new CustomAttributeArgument(assemblyDefinition.MainModule.ImportReference(typeof(string)), version));
                    attribute.ConstructorArguments.Add(
                        new CustomAttributeArgument(assemblyDefinition.MainModule.ImportReference(typeof(bool)), true));
                    assemblyDefinition.CustomAttributes.Add(attribute);
                }
                else
                {
                    var currentVersion = (string) attribute.ConstructorArguments[0].Value;
                    if (currentVersion == version)
                    {
                        return;
                    }

                    // Only the first argument is replaced, and it keeps its existing type; the
                    // second argument keeps whatever value it had.
                    var type = attribute.ConstructorArguments[0].Type;
                    attribute.ConstructorArguments[0] = new CustomAttributeArgument(type, version);
                }

                // The definition was read into memory, so it does not hold the file open. The
                // assembly is written to memory first and copied over the file afterwards.
                byte[] bytes;
                using (var stream = new MemoryStream())
                {
                    assemblyDefinition.Write(stream, new WriterParameters {WriteSymbols = false});
                    bytes = stream.ToArray();
                }

                File.WriteAllBytes(path, bytes);
            }
        }

        /// <summary>
        /// Returns the module file names in dependency order, using a queue: an assembly that
        /// references one still in the queue goes to the back, and otherwise it is appended to the
        /// result. Trace: A references B and the queue is [A, B]. A is deferred (one failure), B
        /// has no queued reference and is output, then A follows, giving [B, A]. References to
        /// assemblies outside the input set are ignored.
        /// </summary>
        public static List<string> DetermineLoadOrder(IEnumerable<string> assemblyPaths)
        {
            var result = new List<string>();

            using var assemblyResolver = new CustomAssemblyResolver();
            var readerParameters = new ReaderParameters { AssemblyResolver = assemblyResolver };
            var assemblies = new List<AssemblyDefinition>();
            try
            {
                foreach (var assemblyPath in assemblyPaths)
                {
                    assemblies.Add(AssemblyDefinition.ReadAssembly(assemblyPath, readerParameters));
                }

                // Counts the deferrals since the last success. When the count reaches the queue
                // length, every remaining assembly has been deferred in a row. For example, if A
                // and B reference each other, [A, B] produces two failures and the method throws.
                var successiveFailures = 0;
                var toBeProcessed = new Queue<AssemblyDefinition>(assemblies);
                while (toBeProcessed.Count > 0)
                {
                    if (successiveFailures >= toBeProcessed.Count)
                    {
                        throw new Exception(
                            "Unable to determine load order for assemblies. Either there is a circular dependency or the code is bugged.");
                    }

                    var containsUnprocessed = false;
                    var currentAssemblyDefinition = toBeProcessed.Dequeue();
                    foreach (var assemblyNameReference in currentAssemblyDefinition.MainModule.AssemblyReferences)
                    {
                        // References are matched by simple name only; version and public key are
                        // not compared.
                        foreach (var other in toBeProcessed)
                        {
                            if (other.Name.Name != assemblyNameReference.Name)
                            {
                                continue;
                            }

                            containsUnprocessed = true;
                            break;
                        }

                        if (containsUnprocessed)
                        {
                            break;
                        }
                    }

                    if (containsUnprocessed)
                    {
                        ++successiveFailures;
                        toBeProcessed.Enqueue(currentAssemblyDefinition);
                    }
                    else
                    {
                        successiveFailures = 0;
                        result.Add(currentAssemblyDefinition.MainModule.FileName);
                    }
                }
            }
            finally
            {
                // These definitions are not read into memory, so each one is disposed here to
                // release its file even when ordering throws. A failed dispose is logged, so the
                // remaining definitions are still released.
                foreach (var definition in assemblies)
                {
                    try
                    {
                        definition.Dispose();
                    }
                    catch (Exception ex)
                    {
                        Debug.LogException(ex);
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Returns the simple name of each assembly referenced by the main module, in the order the
        /// references appear.
        /// </summary>
        public static List<string> GetAssemblyReferenceNames(string path)
        {
            using var assemblyResolver = new CustomAssemblyResolver();
            var readerParameters = new ReaderParameters { AssemblyResolver = assemblyResolver };
            using (var assemblyDefinition = AssemblyDefinition.ReadAssembly(path, readerParameters))
            {
                return assemblyDefinition.MainModule.AssemblyReferences.Select(x => x.Name).ToList();
            }
        }

        /// <summary>
        /// Removes each main-module reference for which condition returns true. It walks backwards
        /// so RemoveAt does not skip the next entry. It then rewrites the file in the same way as
        /// AddOrUpdateUnityAPICompatibilityVersionAttribute, even when nothing was removed.
        /// </summary>
        public static void RemoveAssemblyReferences(string path, Func<AssemblyNameReference, bool> condition)
        {
            using var assemblyResolver = new CustomAssemblyResolver();
            var readerParameters = new ReaderParameters { AssemblyResolver = assemblyResolver, InMemory = true };
            using (var assemblyDefinition = AssemblyDefinition.ReadAssembly(path, readerParameters))
            {
                var references = assemblyDefinition.MainModule.AssemblyReferences;
                for (var i = references.Count - 1; i >= 0; --i)
                {
                    if (condition(references[i]))
                    {
                        references.RemoveAt(i);
                    }
                }

                byte[] bytes;
                using (var stream = new MemoryStream())
                {
                    assemblyDefinition.Write(stream, new WriterParameters {WriteSymbols = false});
                    bytes = stream.ToArray();
                }

                File.WriteAllBytes(path, bytes);
            }
        }
    }
}

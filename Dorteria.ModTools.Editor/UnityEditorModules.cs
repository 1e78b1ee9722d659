/*
 * Reports which platform support modules the Unity editor has loaded by reaching into the internal
 * ModuleManager type through reflection. The static constructor builds one check delegate and
 * applies it to four build targets. If any step throws, the error is logged and each flag not yet
 * set keeps its default of false.
 */
using System;
using System.Reflection;
using UnityEditor;
using UnityEngine;

namespace Dorteria.ModTools.Editor
{
    public static class UnityEditorModules
    {
        static UnityEditorModules()
        {
            try
            {
                var isInstalled = GetInstalledModuleCheck();

                IsWindowsInstalled = isInstalled(BuildTarget.StandaloneWindows64);
                IsMacOSInstalled = isInstalled(BuildTarget.StandaloneOSX);
                IsLinuxInstalled = isInstalled(BuildTarget.StandaloneLinux64);
                IsAndroidInstalled = isInstalled(BuildTarget.Android);
            }
            catch (Exception ex)
            {
                Debug.LogError("Unable to determine installed unity modules.");
                Debug.LogException(ex);
            }
        }

        public static bool IsAndroidInstalled { get; private set; }
        public static bool IsLinuxInstalled { get; private set; }
        public static bool IsMacOSInstalled { get; private set; }
        public static bool IsWindowsInstalled { get; private set; }

        private static Func<BuildTarget, bool> GetInstalledModuleCheck()
        {
            // Type.GetType returns null when the type is not found, so the GetMethod call below
            // then throws, and the constructor's catch handles that.
            var moduleManager = Type.GetType("UnityEditor.Modules.ModuleManager,UnityEditor.dll");

            var isPlatformSupportLoaded = moduleManager.GetMethod(
                "IsPlatformSupportLoaded",
                BindingFlags.Static | BindingFlags.NonPublic
            );

            var getTargetStringFromBuildTarget = moduleManager.GetMethod(
                "GetTargetStringFromBuildTarget",
                BindingFlags.Static | BindingFlags.NonPublic
            );
            // Method lookups happen once here. Each call first turns the target into its target
            // string, then asks whether that platform's support is loaded.
            return
                target => (bool)isPlatformSupportLoaded.Invoke(null, new object[]
                {
                    (string) getTargetStringFromBuildTarget.Invoke(null, new object[]
                    {
                        target
                    })
                });
        }
    }
}

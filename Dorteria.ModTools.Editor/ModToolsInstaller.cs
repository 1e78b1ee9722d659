/*
 * Checks and adjusts the Unity project setup each time the editor loads scripts, but only in an
 * editor mod project. It forces the Standalone API compatibility level to .NET 4.x and reconciles
 * the installed packages against a fixed table of required and prohibited packages. The static
 * constructor starts an asynchronous Package Manager listing and hooks EditorUpdate, which then
 * advances one step per editor tick. The static fields hold at most one request in flight at a
 * time: first the listing, then one add or remove per queued package. Once nothing is pending, the
 * handler unhooks itself.
 */
using Dorteria.ModTools.Core;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEditor;
using UnityEditor.PackageManager;
using UnityEditor.PackageManager.Requests;
using UnityEngine;
using ListRequest = UnityEditor.PackageManager.Requests.ListRequest;

namespace Dorteria.ModTools.Editor
{
    [InitializeOnLoad]
    public static class ModToolsInstaller
    {
        private enum PackageType
        {
            Required,
            Prohibited
        }

        private static ListRequest _packageListRequest;
        private static Request _packageRequest;
        private static string _packageRequestId;
        /// <summary>
        /// Fixed table of package ids, target versions, and whether each package must be present or
        /// absent.
        /// </summary>
        private static readonly List<(string id, string version, PackageType type)> _packages;
        /// <summary>
        /// Work queue that is filled from the listing result and drained one entry per request, in
        /// insertion order.
        /// </summary>
        private static readonly List<(string id, string version, PackageType type)> _packagesPendingAction;

        static ModToolsInstaller()
        {
            // Both lists are created before the project check, so they exist even when the
            // constructor returns early without subscribing to updates.
            _packages = new List<(string id, string version, PackageType type)>
            {
                ("com.unity.collab-proxy", "1.15.12", PackageType.Prohibited),
                ("com.unity.ugui", "1.0.0", PackageType.Required),
                ("com.unity.textmeshpro", "3.0.6", PackageType.Required),
                ("com.unity.mathematics", "1.2.1", PackageType.Required)
            };
            _packagesPendingAction = new List<(string id, string version, PackageType type)>();

            if (!Project.IsEditorModProject)
            {
                return;
            }

            if (PlayerSettings.GetApiCompatibilityLevel(BuildTargetGroup.Standalone) !=
                ApiCompatibilityLevel.NET_4_6)
            {
                Debug.Log("Updating the .NET API compatibility level to .NET 4.x in the player settings");
                PlayerSettings.SetApiCompatibilityLevel(BuildTargetGroup.Standalone, ApiCompatibilityLevel.NET_4_6);
            }

            // Lists packages in offline mode, including indirect dependencies. The request
            // completes asynchronously, so its result is read later in EditorUpdate.
            _packageListRequest = Client.List(true, true);
            EditorApplication.update += EditorUpdate;
        }

        /// <summary>
        /// The branches are checked in priority order. Queued actions start only after the listing
        /// has been handled, and each action starts only after the previous request has completed
        /// and been cleared.
        /// </summary>
        private static void EditorUpdate()
        {
            if (_packageListRequest != null)
            {
                if (_packageListRequest.IsCompleted)
                {
                    if (_packageListRequest.Status == StatusCode.Success)
                    {
                        foreach (var package in _packages)
                        {
                            // Packages are matched by name only. A match then leads to one of four
                            // outcomes: removal, an upgrade warning, acceptance, or an
                            // informational note.
                            var current = _packageListRequest.Result
                                .FirstOrDefault(x => x.name == package.id);
                            if (current == null)
                            {
                                if (package.type == PackageType.Required)
                                {
                                    _packagesPendingAction.Add(package);
                                    Debug.Log($"Package '{package.id}@{package.version}' needs to be installed.");
                                }
                                else if (package.type == PackageType.Prohibited)
                                {
                                    // OK: package is not installed
                                }

                                continue;
                            }

                            // The pending entry records the installed version rather than the
                            // table's, since removal needs only the id.
                            if (package.type == PackageType.Prohibited)
                            {
                                // Remove
                                _packagesPendingAction.Add((current.name, current.version, PackageType.Prohibited));
                                Debug.Log($"Package '{current.name}@{current.version}' needs to be removed.");
                                continue;
                            }

                            // Versions compare numerically, component by component. An installed
                            // 3.0.5 against a required 3.0.6 is lower, so an error is logged, but
                            // nothing is queued and the package is left unchanged.
                            var upgradeRequired = new Version(current.version) < new Version(package.version);
                            if (upgradeRequired)
                            {
                                Debug.LogError(
                                    $"Package '{current.name}@{current.version}' is currently installed but the required version is '{package.version}'. Updating to version {package.version} is recommended");
                                continue;
                            }

                            if (current.version == package.version)
                            {
                                // OK: Correct package and version are installed
                                continue;
                            }

                            // Reached when the installed version is not lower but its string
                            // differs, usually because it is a newer release, such as mathematics
                            // 1.2.2 against 1.2.1. The message is informational only.
                            Debug.Log(
                                $"Package '{current.name}@{current.version}' is currently installed. The recommended version is '{package.version}'");
                        }
                    }
                    else
                    {
                        Debug.LogError(
                            "An error occurred querying the package manager. Unable to ensure the mod project is configured correctly.");
                        Debug.LogError(_packageListRequest.Error.message);
                    }

                    // Clearing the listing lets the next tick move on to the pending queue. If the
                    // listing failed, the queue stays empty and the handler unhooks on the
                    // following tick.
                    _packageListRequest = null;
                }
            }
            else if (_packageRequest != null)
            {
                if (_packageRequest.IsCompleted)
                {
                    // Only Add and Remove requests are ever stored in _packageRequest, so the code
                    // here never reaches the throwing arm.
                    var isInstall = _packageRequest switch
                    {
                        AddRequest _ => true,
                        RemoveRequest _ => false,
                        _ => throw new NotSupportedException(
                            $"Request type {_packageRequest.GetType().FullName} is not supported")
                    };

                    if (_packageRequest.Status == StatusCode.Success)
                    {
                        var mode = isInstall ? "installed" : "removed";
                        Debug.Log($"Package '{_packageRequestId}' {mode} successfully.");
                    }
                    else
                    {
                        var mode = isInstall ? "install" : "remove";
                        Debug.LogError($"Failed to {mode} package '{_packageRequestId}'");
                    }

                    // Clearing both fields hands control back to the queue branch on the next
                    // tick, whether the request succeeded or failed.
                    _packageRequestId = null;
                    _packageRequest = null;
                }
            }
            else if (_packagesPendingAction.Count > 0)
            {
                // The oldest entry is taken first, so actions run in table order.
                var package = _packagesPendingAction[0];
                _packagesPendingAction.RemoveAt(0);
                if (package.type == PackageType.Required)
                {
                    // Required packages are added as id@version to pin the table's version;
                    // prohibited packages are removed by id alone.
                    _packageRequestId = $"{package.id}@{package.version}";
                    _packageRequest = Client.Add(_packageRequestId);
                    Debug.Log($"Installing package '{_packageRequestId}'");
                }
                else if (package.type == PackageType.Prohibited)
                {
                    _packageRequestId = package.id;
                    _packageRequest = Client.Remove(_packageRequestId);
                    Debug.Log($"Removing package '{_packageRequestId}'");
                }
            }
            else
            {
                // With nothing left to do, unhooking stops the per-tick polling until the next
                // script reload runs the static constructor again.
                EditorApplication.update -= EditorUpdate;
            }
        }
    }
}

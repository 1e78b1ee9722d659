using System;
using System.Linq;

namespace Dorteria.SimplePlanes.ModTools.Editor
{
    /// <summary>
    /// Creates a part modifier.
    /// </summary>
    internal static class PartModifierCreator
    {
        /// <summary>
        /// Creates a part modifier.
        /// </summary>
        /// <returns>The result of creating the part modifier.</returns>
        public static PartModifierCreatorResult CreatePartModifier()
        {
            string path = UnityEditor.EditorUtility.SaveFilePanelInProject(
                "Create Part Modifier Script",
                string.Empty,
                "cs",
                "Enter a name for the new part modifier script");
            if (string.IsNullOrEmpty(path))
            {
                return null;
            }

            bool createBehaviour = UnityEditor.EditorUtility.DisplayDialog(
                "Create Modifier Behaviour",
                "Would you like to create a modifier behaviour script as well?",
                "Yes",
                "No");

            var modifierScriptFileInfo = new System.IO.FileInfo(path);
            string scriptName = modifierScriptFileInfo.Name.Substring(0, modifierScriptFileInfo.Name.Length - 3);
            scriptName = new string(scriptName.Where(c => char.IsLetterOrDigit(c) || c == '_').ToArray());
            if (scriptName.Length == 0)
            {
                UnityEditor.EditorUtility.DisplayDialog("Invalid class name", "The class name is invalid.", "Ok");
                return null;
            }

            if (char.IsDigit(scriptName[0]))
            {
                scriptName = "_" + scriptName;
            }

            modifierScriptFileInfo = new System.IO.FileInfo(System.IO.Path.Combine(modifierScriptFileInfo.Directory.FullName, scriptName + ".cs"));

            string modifierClassName = modifierScriptFileInfo.Name.Substring(0, modifierScriptFileInfo.Name.Length - 3);
            var modifierFileInfo = new System.IO.FileInfo(System.IO.Path.Combine(modifierScriptFileInfo.Directory.FullName, modifierClassName + "Modifier.cs"));
            string modifierScriptName = modifierFileInfo.Name.Substring(0, modifierFileInfo.Name.Length - 3);

            System.IO.FileInfo behaviourFileInfo = createBehaviour ? new System.IO.FileInfo(System.IO.Path.Combine(modifierScriptFileInfo.Directory.FullName, modifierClassName + "Behaviour.cs")) : null;
            string behaviourClassName = createBehaviour ? behaviourFileInfo.Name.Substring(0, behaviourFileInfo.Name.Length - 3) : string.Empty;

            // Ensure that the directory exists.
            if (!modifierScriptFileInfo.Directory.Exists)
            {
                modifierScriptFileInfo.Directory.Create();
            }

            string modifierBehaviourImplementation = string.Empty;
            if (!createBehaviour)
            {
                modifierBehaviourImplementation = "        // Attach a part modifier behaviour component to the part root object or another object in it's hierarchy.\r\n" +
                                                  "        // If no part modifier behaviour is required, return null instead.\r\n" +
                                                  "        return null;";
            }
            else
            {
                modifierBehaviourImplementation = "        // Attach the behaviour to the part's root object.\r\n" +
                                                  "        var behaviour = partRootObject.AddComponent<#PartModifierBehaviourName#>();\r\n" +
                                                  "        return behaviour;";
            }
            
            string modifierImplementation = @"using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using Dorteria.SimplePlanes.ModTools.Parts;
using Dorteria.SimplePlanes.ModTools.Parts.Attributes;

/// <summary>
/// A part modifier for SimplePlanes.
/// A part modifier is responsible for attaching a part modifier behaviour script to a game object within a part's hierarchy.
/// </summary>
[Serializable]
public class #PartModifierName# : Dorteria.SimplePlanes.ModTools.Parts.PartModifier
{
    /// <summary>
    /// Called when this part modifiers is being initialized as the part game object is being created.
    /// </summary>
    /// <param name=""partRootObject"">The root game object that has been created for the part.</param>
    /// <returns>The created part modifier behaviour, or <c>null</c> if it was not created.</returns>
    public override Dorteria.SimplePlanes.ModTools.Parts.PartModifierBehaviour Initialize(UnityEngine.GameObject partRootObject)
    {
#InitializeImplementation#
    }
}"
            .Replace("#InitializeImplementation#", modifierBehaviourImplementation)
            .Replace("#PartModifierName#", modifierClassName)
            .Replace("#PartModifierBehaviourName#", behaviourClassName);

            string modifierScriptImplementation = @"#if UNITY_EDITOR
public sealed class #PartModifierScriptName# : Dorteria.SimplePlanes.ModTools.Parts.PartModifierScript<#PartModifierName#>
{
}
#endif"
                .Replace("#PartModifierScriptName#", modifierScriptName)
                .Replace("#PartModifierName#", modifierClassName);

            System.IO.File.WriteAllText(modifierScriptFileInfo.FullName, modifierImplementation);
            System.IO.File.WriteAllText(modifierFileInfo.FullName, modifierScriptImplementation);

            if (createBehaviour)
            {
                string behaviourImplementation = @"using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

public class #PartModifierBehaviourName# : Dorteria.SimplePlanes.ModTools.Parts.PartModifierBehaviour
{
}"
                    .Replace("#PartModifierBehaviourName#", behaviourClassName);
                System.IO.File.WriteAllText(behaviourFileInfo.FullName, behaviourImplementation);
            }

            UnityEditor.AssetDatabase.Refresh();

            return new PartModifierCreatorResult(
                modifierClassName,
                modifierScriptName,
                createBehaviour ? behaviourClassName : null);
        }
    }
}

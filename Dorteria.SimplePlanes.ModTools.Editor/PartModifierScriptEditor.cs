/*
 * Inspector for part modifier wrapper scripts and their subclasses. It finds the modifier type
 * from the target's PartModifier field, locates that type's script asset and shows it in a script
 * picker. Picking a different script swaps the target's m_Script reference, either to the wrapper
 * class of a newly chosen modifier or directly to a chosen component script. The PartModifier
 * field is then drawn with its children.
 */
using Dorteria.ModTools.Editor;
using Dorteria.SimplePlanes.ModTools.Parts;
using System.Linq;
using System.Reflection;
using UnityEditor;
using UnityEngine;

namespace Dorteria.SimplePlanes.ModTools.Editor
{
    /// <summary>
    /// Custom editor for the <see cref="PartModifierScript"/> class.
    /// </summary>
    [CustomEditor(typeof(PartModifierScript), true)]
    public class PartModifierScriptEditor : UnityEditor.Editor
    {
        /// <inheritdoc />
        public override void OnInspectorGUI()
        {
            this.serializedObject.Update();

            // Reads the declared type of the public PartModifier field on the target's runtime
            // class, which is the modifier class the wrapper was generated for.
            var modifierType = this.serializedObject.targetObject.GetType().GetField(nameof(PartModifierScript<PartModifier>.PartModifier)).FieldType;

            // FindAssets matches by text, so the results are filtered to scripts whose class is
            // exactly the modifier type, and the first match is used.
            var scripts = AssetDatabase.FindAssets(modifierType.Name + " t:Script")
                .Select(x => (MonoScript)AssetDatabase.LoadAssetAtPath(AssetDatabase.GUIDToAssetPath(x), typeof(MonoScript)))
                .Where(x => x.GetClass() == modifierType);
            var script = scripts.FirstOrDefault();

            // If no script asset is found, the picker is skipped and only the modifier fields are
            // drawn.
            if (script != null)
            {
                var selectedScript = (MonoScript)EditorGUILayout.ObjectField(new GUIContent("Part Modifier Script", string.Empty), script, typeof(MonoScript), false);
                // ObjectField returns the same object until the user picks a different script.
                if (selectedScript != script)
                {
                    var newType = selectedScript?.GetClass();
                    if (typeof(PartModifier).IsAssignableFrom(newType))
                    {
                        var wrapperTypes = ProjectAssemblies.GetTypes(typeof(PartModifierScript<>).MakeGenericType(newType), false);
                        // The wrapper is applied only when exactly one such type is returned; with
                        // zero or several, the pick is ignored.
                        if (wrapperTypes.Count == 1)
                        {
                            // The modifier is being changed, but the script type (want to retain the editor settings)
                            var wrapperScripts = AssetDatabase.FindAssets(wrapperTypes[0].Name + " t:Script")
                                .Select(x => (MonoScript)AssetDatabase.LoadAssetAtPath(AssetDatabase.GUIDToAssetPath(x), typeof(MonoScript)))
                                .Where(x => x.GetClass() == wrapperTypes[0]);
                            var wrapperScript = wrapperScripts.FirstOrDefault();
                            if (wrapperScript != null)
                            {
                                // Assigning m_Script switches the target to the new wrapper class,
                                // and ApplyModifiedProperties below commits the change.
                                var scriptProperty = this.serializedObject.FindProperty("m_Script");
                                scriptProperty.objectReferenceValue = wrapperScript;
                            }
                        }
                    }
                    else if (typeof(Component).IsAssignableFrom(newType))
                    {
                        // A component script that is not a modifier is assigned directly as the
                        // target's script.
                        var scriptProperty = this.serializedObject.FindProperty("m_Script");
                        scriptProperty.objectReferenceValue = selectedScript;
                    }
                }
            }

            // Passing true draws the modifier's nested fields as well.
            EditorGUILayout.PropertyField(this.serializedObject.FindProperty("PartModifier"), true);

            this.serializedObject.ApplyModifiedProperties();
        }
    }
}

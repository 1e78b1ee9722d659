/*
 * Inspector for modifier references. It shows the referenced part modifier ID either as copyable
 * read-only text or as an editable field, depending on IsReadOnlyId, and then shows the Properties
 * list with only add and delete buttons.
 */
using Dorteria.SimplePlanes.ModTools.Parts;
using UnityEditor;
using UnityEngine;

namespace Dorteria.SimplePlanes.ModTools.Editor
{
    /// <summary>
    /// Custom editor for the <see cref="PartModifierReferenceScript"/> class.
    /// </summary>
    [CustomEditor(typeof(PartModifierReferenceScript))]
    public class PartModifierReferenceScriptEditor : UnityEditor.Editor
    {
        public override void OnInspectorGUI()
        {
            // Pulls the current values from the target before drawing so the inspector doesn't
            // show stale data.
            this.serializedObject.Update();

            if (this.serializedObject.FindProperty("IsReadOnlyId").boolValue)
            {
                EditorGUILayout.BeginHorizontal();
                EditorGUILayout.PrefixLabel(new GUIContent("Part Modifier ID", "The identifier of the part modifier being referenced."));
                // SelectableLabel lets the ID be copied without being edited, and the 18-pixel
                // height limit keeps it to a single row.
                EditorGUILayout.SelectableLabel(this.serializedObject.FindProperty("PartModifierId").stringValue, GUILayout.MaxHeight(18));
                EditorGUILayout.EndHorizontal();
            }
            else
            {
                EditorGUILayout.PropertyField(
                    this.serializedObject.FindProperty("PartModifierId"),
                    new GUIContent("Part Modifier ID", "The identifier of the part modifier being referenced."));
            }

            EditorList.Show(this.serializedObject.FindProperty("Properties"), EditorListOption.ListLabel | EditorListOption.AddDeleteButtonsOnly);

            // Commits any edits made above back to the target object, including changes to the
            // list.
            this.serializedObject.ApplyModifiedProperties();
        }
    }
}

/*
 * Draws fields marked with HideInspectorLabelAttribute in the Unity inspector without a label.
 */
namespace Dorteria.ModTools.Editor.Inspector
{
    using UnityEditor;
    using UnityEngine;
    using Dorteria.ModTools.Attributes;

    [CustomPropertyDrawer(typeof(HideInspectorLabelAttribute))]
    public class HideInspectorLabelPropertyDrawer : PropertyDrawer
    {
        public override void OnGUI(Rect position, SerializedProperty property, GUIContent label)
        {
            // GUIContent.none drops the label, true also draws child properties, and IndentedRect
            // keeps the current indent level.
            EditorGUI.PropertyField(EditorGUI.IndentedRect(position), property, GUIContent.none, true);
        }
    }
}

/*
 * Draws one name/value entry of a modifier reference in the inspector, using one of two layouts
 * chosen by the serialized IsReadOnlyName flag. With a fixed name, the name becomes the row label
 * with Tooltip as its hover text, and only Value is editable. Otherwise a generic label is shown
 * and the remaining width is split evenly between editable Name and Value fields.
 */
using Dorteria.SimplePlanes.ModTools.Parts;
using UnityEditor;
using UnityEngine;

namespace Dorteria.SimplePlanes.ModTools.Editor
{
    /// <summary>
    /// Custom editor for the <see cref="PartModifierReferenceProperty"/> class.
    /// </summary>
    [CustomPropertyDrawer(typeof(PartModifierReferenceProperty))]
    public class PartModifierReferencePropertyEditor : PropertyDrawer
    {
        /// <inheritdoc />
        public override void OnGUI(Rect position, SerializedProperty property, GUIContent label)
        {
            if (property.FindPropertyRelative("IsReadOnlyName").boolValue)
            {
                int originalIndent = EditorGUI.indentLevel;
                var propertyLabel = new GUIContent(
                    property.FindPropertyRelative("Name").stringValue,
                    property.FindPropertyRelative("Tooltip").stringValue);
                // BeginProperty makes the label reflect prefab overrides and gives it the property
                // context menu, and it must be paired with the EndProperty call below.
                propertyLabel = EditorGUI.BeginProperty(position, propertyLabel, property);
                position = EditorGUI.PrefixLabel(position, propertyLabel);
                // PrefixLabel has already consumed the indented label area, so the indent is
                // zeroed to stop the field from being indented again inside the remaining rect. It
                // is restored afterwards so later rows keep the caller's indent.
                EditorGUI.indentLevel = 0;
                EditorGUI.PropertyField(position, property.FindPropertyRelative("Value"), GUIContent.none);
                EditorGUI.EndProperty();
                EditorGUI.indentLevel = originalIndent;
            }
            else
            {
                int originalIndent = EditorGUI.indentLevel;
                var propertyLabel = new GUIContent("Name/Value", "The name of the property and its associated value.");
                propertyLabel = EditorGUI.BeginProperty(position, propertyLabel, property);
                position = EditorGUI.PrefixLabel(position, propertyLabel);
                EditorGUI.indentLevel = 0;
                // With 200 pixels left after the label, Name takes the first 100 pixels and Value
                // the next 100, starting where Name ends.
                position.width /= 2;
                EditorGUI.PropertyField(position, property.FindPropertyRelative("Name"), GUIContent.none);
                position.x += position.width;
                EditorGUI.PropertyField(position, property.FindPropertyRelative("Value"), GUIContent.none);
                EditorGUI.EndProperty();
                EditorGUI.indentLevel = originalIndent;
            }
        }
    }
}

using Dorteria.ModTools.Attributes;
using UnityEditor;
using UnityEngine;

namespace Dorteria.ModTools.Editor.Inspector
{
    [CustomPropertyDrawer(typeof(HideInspectorLabelAttribute))]
    public class HideInspectorLabelPropertyDrawer : PropertyDrawer
    {
        public override void OnGUI(Rect position, SerializedProperty property, GUIContent label)
        {
            // GUIContent.none drops the label, and IndentedRect keeps the field aligned with the
            // current indent level. Passing true draws child properties as well.
            EditorGUI.PropertyField(EditorGUI.IndentedRect(position), property, GUIContent.none, true);
        }
    }
}

/*
 * Draws a serialized array property with IMGUI layout calls: an optional name label, then an
 * indented block with an optional size line, each element with its children, and optional "-" and
 * "+" buttons that change the array in place.
 */
using UnityEditor;
using UnityEngine;

namespace Dorteria.SimplePlanes.ModTools.Editor
{
    /// <summary>
    /// Draws a serialized list in an inspector, with the parts chosen by <see cref="EditorListOption"/>.
    /// </summary>
    public static class EditorList
    {
        public static void Show(SerializedProperty list, EditorListOption options = EditorListOption.Default)
        {
            if ((options & EditorListOption.ListLabel) != 0)
            {
                EditorGUILayout.LabelField(list.displayName);
            }

            EditorGUI.indentLevel += 1;

            if ((options & EditorListOption.ListSize) != 0)
            {
                EditorGUILayout.LabelField("Size: " + list.arraySize);
            }

            var elementLabels = (options & EditorListOption.ElementLabels) != 0;
            // Either button flag turns on both the "-" after each element and the closing "+"
            // button.
            var buttons = (options & (EditorListOption.Buttons | EditorListOption.AddDeleteButtonsOnly)) != 0;

            for (var i = 0; i < list.arraySize; i++)
            {
                var element = list.GetArrayElementAtIndex(i);

                EditorGUILayout.PropertyField(element, elementLabels ? null : GUIContent.none, true);

                if (buttons && GUILayout.Button("-", EditorStyles.miniButton, GUILayout.Width(20)))
                {
                    list.DeleteArrayElementAtIndex(i);
                    // Deleting shifts the later elements down and shrinks arraySize, so the loop
                    // stops for this pass.
                    break;
                }
            }

            if (buttons && GUILayout.Button("+", EditorStyles.miniButton, GUILayout.Width(20)))
            {
                // Inserting at arraySize appends one element at the end.
                list.InsertArrayElementAtIndex(list.arraySize);
            }

            EditorGUI.indentLevel -= 1;
        }
    }
}

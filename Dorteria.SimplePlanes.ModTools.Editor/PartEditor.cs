/*
 * Draws the inspector for Part components in two modes chosen by the part's Initialized flag.
 * Before the flag is set, the creator either starts a blank part or clones a catalogue part.
 * Afterwards, the inspector edits serialized fields and adds modifier and attach-point components.
 * Both pickers read static lists built once per class load from the designer-part catalogue,
 * predefined modifier names and script types found in project assemblies. Attaching a freshly
 * created modifier script is deferred across redraws through a pending type name, because the type
 * only exists after the editor recompiles.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Dorteria.ModTools.Editor;
using Dorteria.SimplePlanes.ModTools.Parts;
using UnityEditor;
using UnityEngine;

namespace Dorteria.SimplePlanes.ModTools.Editor
{
    [CustomEditor(typeof(Part))]
    public class PartEditor : UnityEditor.Editor
    {
        /// <summary>
        /// Holds one catalogue part name for the clone popup; the same name is the key passed to
        /// the DesignerParts lookups.
        /// </summary>
        private class ExistingPartListEntry
        {
            public ExistingPartListEntry(string displayText)
            {
                DisplayText = displayText;
            }

            public string DisplayText { get; private set; }
        }

        /// <summary>
        /// One row of the modifier popup; the Add branch that runs depends on whether ModifierType
        /// is set, whether the text equals the create-new label, or neither.
        /// </summary>
        private class ModifierListEntry
        {
            public ModifierListEntry(string displayText, bool isPlaceholderText)
            {
                DisplayText = displayText;
                IsPlaceholderText = isPlaceholderText;
            }

            /// <summary>
            /// A script-type row is a placeholder only when no type is given; if the type declares
            /// a public field named PartModifier, the popup shows that field's type name instead of
            /// the class name.
            /// </summary>
            public ModifierListEntry(string displayText, Type modifierType)
            {
                DisplayText = displayText;
                ModifierType = modifierType;
                IsPlaceholderText = modifierType == null;

                if (modifierType != null)
                {
                    var field = modifierType.GetField("PartModifier");
                    if (field != null)
                    {
                        DisplayText = field.FieldType.Name;
                    }
                }
            }

            public string DisplayText { get; private set; }

            public bool IsPlaceholderText { get; private set; }

            public Type ModifierType { get; private set; }
        }

        /// <summary>
        /// The selected row's text is compared against this label to pick the create-new branch, so
        /// the list entry and that comparison must use the same text.
        /// </summary>
        private const string CreateNewModifierDisplayText = "-- Create New --";

        private static List<ExistingPartListEntry> _existingPartList;
        private static List<ModifierListEntry> _modifierList;

        private int _existingPartSelectedIndex;
        private int _modifierSelectedIndex;
        /// <summary>
        /// Name of a just-created modifier script type waiting to be attached; null or empty when
        /// nothing is pending.
        /// </summary>
        private string _pendingScriptAttachmentType;

        /// <summary>
        /// Builds the popup order: a prompt at index 0, create-new at 1, script types sorted by
        /// shown name, a separator row, then predefined modifier names. With two script types, the
        /// separator sits at index 4 and predefined names start at 5.
        /// </summary>
        static PartEditor()
        {
            var simplePlanesPartNames = DesignerParts.GetPartNames();
            var predefinedModifierNames = PartTypes.GetModifierNames();
            var scriptModifierTypes =
                ProjectAssemblies.GetTypes<PartModifierScript>(false);

            _existingPartList = new List<ExistingPartListEntry>(simplePlanesPartNames.Select(x => new ExistingPartListEntry(x)));
            _modifierList = new List<ModifierListEntry>();
            _modifierList.Add(new ModifierListEntry("--Select Modifier to Add--", true));
            _modifierList.Add(new ModifierListEntry(CreateNewModifierDisplayText, false));
            _modifierList.AddRange(scriptModifierTypes.Select(x => new ModifierListEntry(x.Name, x)).OrderBy(x => x.DisplayText));
            _modifierList.Add(new ModifierListEntry("---------------------", true));
            _modifierList.AddRange(predefinedModifierNames.Select(x => new ModifierListEntry(x, false)));
        }

        public override void OnInspectorGUI()
        {
            var part = (Part) target;

            // While the editor is compiling, the name stays pending and is retried on the next
            // redraw. After that, one lookup is made and the name is cleared whether or not the
            // type was found, so a missing type is logged once.
            if (!string.IsNullOrEmpty(_pendingScriptAttachmentType))
            {
                if (!EditorApplication.isCompiling)
                {
                    var type = ProjectAssemblies.GetTypes<PartModifierScript>(false).Where(w => w.Name == _pendingScriptAttachmentType).FirstOrDefault();

                    if (type == null)
                    {
                        Debug.LogError(string.Format("Unable to find type '{0}'", _pendingScriptAttachmentType));
                    }
                    else
                    {
                        part.gameObject.AddComponent(type);
                    }

					_pendingScriptAttachmentType = null;
                }
            }

            if (part.Initialized)
            {
                ShowInitializedGUI(part);
            }
            else
            {
                ShowUninitializedGUI(part);
            }
        }

        private void ShowInitializedGUI(Part part)
        {
            // Pulls current component values into serializedObject so the fields below show them;
            // ApplyModifiedProperties at the end writes edits back.
            serializedObject.Update();

            EditorGUILayout.PropertyField(serializedObject.FindProperty("Name"));
            EditorGUILayout.PropertyField(serializedObject.FindProperty("Mass"));
            EditorGUILayout.PropertyField(serializedObject.FindProperty("CombineMeshes"));
            EditorGUILayout.PropertyField(serializedObject.FindProperty("SharesRigidBody"));
            EditorGUILayout.PropertyField(serializedObject.FindProperty("DisconnectForce"));
            EditorGUILayout.PropertyField(serializedObject.FindProperty("UnderwaterDragScalar"));

            EditorGUILayout.LabelField(new GUIContent("Default Material Color Index Values", "Configuration of the default color values for the part."));
            EditorGUI.indentLevel++;
            // The slider limits each colour index to the range -1 to 14 inclusive.
            EditorGUILayout.IntSlider(serializedObject.FindProperty("PrimaryColorIndex"), -1, 14, new GUIContent("Primary"));
            EditorGUILayout.IntSlider(serializedObject.FindProperty("Trim1ColorIndex"), -1, 14, new GUIContent("Trim 1"));
            EditorGUILayout.IntSlider(serializedObject.FindProperty("Trim2ColorIndex"), -1, 14, new GUIContent("Trim 2"));
            EditorGUILayout.IntSlider(serializedObject.FindProperty("Trim3ColorIndex"), -1, 14, new GUIContent("Trim 3"));
            EditorGUI.indentLevel--;

            EditorGUILayout.PropertyField(serializedObject.FindProperty("DesignerInfo"), true);

            EditorGUILayout.Separator();

            EditorGUILayout.Separator();

            // Modifiers
            EditorGUILayout.BeginHorizontal();
            _modifierSelectedIndex = EditorGUILayout.Popup(new GUIContent("Add Modifiers", "Add new or existing modifiers to the part. Modifiers affect the behaviour of parts."), _modifierSelectedIndex, _modifierList.Select(x => new GUIContent(x.DisplayText)).ToArray());
            // An index outside the list yields null, so the Add button below ignores the click.
            ModifierListEntry selectedModifier = _modifierSelectedIndex >= 0 && _modifierSelectedIndex < _modifierList.Count ? _modifierList[_modifierSelectedIndex] : null;
            var addButtonContent = new GUIContent("Add", "Add new or existing modifiers to the part. Modifiers affect the behaviour of parts.");
            if (GUILayout.Button(addButtonContent, GUILayout.Width(60)) && selectedModifier != null && !selectedModifier.IsPlaceholderText)
            {
                // Script types are added directly as components. The create-new row has no type
                // and is recognised by its text. Any other non-placeholder row is a predefined
                // modifier name.
                if (selectedModifier.ModifierType != null)
                {
                    // Modifier script.
                    part.gameObject.AddComponent(selectedModifier.ModifierType);
                }
                else if (selectedModifier.DisplayText == CreateNewModifierDisplayText)
                {
                    // Only the script name is recorded here; attachment happens at the top of a
                    // later OnInspectorGUI call.
                    var result = PartModifierCreator.CreatePartModifier();
                    if (result != null && result.ModifierScriptType != null)
                    {
                        // Automatically attach the new script.
                        _pendingScriptAttachmentType = result.ModifierScriptType;
                    }
                }
                else
                {
                    // Predefined modifier script.
                    var reference = part.gameObject.AddComponent<PartModifierReferenceScript>();
                    // The reference is keyed by the predefined name, with one property per
                    // reported attribute. Each property starts with an empty value, a read-only
                    // name and a description listing the example values line by line.
                    reference.IsReadOnlyId = true;
                    reference.PartModifierId = selectedModifier.DisplayText;
                    reference.Properties = PartTypes.GetModifierAttributeInfo(selectedModifier.DisplayText).Select(x => new PartModifierReferenceProperty(
                        x.Name,
                        string.Empty,
                        "Example Values: " + Environment.NewLine + string.Join(Environment.NewLine, x.ExampleValues.ToArray()),
                        readOnlyName: true)).ToArray();
                }
            }
            EditorGUILayout.EndHorizontal();

            EditorGUILayout.BeginHorizontal();
            var attachPointsTooltip = "Add attachment points to the part. Parts can only be attached at attachment points facing each other.";
            EditorGUILayout.PrefixLabel(new GUIContent("Attach Points", attachPointsTooltip));
            if (GUILayout.Button(new GUIContent("Add Attach Point", attachPointsTooltip)))
            {
                var attachPoints = part.GetComponentsInChildren<PartAttachPoint>();
                // Numbering counts the attach points already under the part, so with two present
                // the new one is "Attach Point 3"; names are not checked for uniqueness.
                var attachPointObject = new GameObject("Attach Point " + (attachPoints.Length + 1));
                attachPointObject.AddComponent<PartAttachPoint>();

                // Parents the new object under the part and aligns it, registers it for undo, then
                // selects it so it can be positioned straight away.
                GameObjectUtility.SetParentAndAlign(attachPointObject, part.gameObject);
                Undo.RegisterCreatedObjectUndo(attachPointObject, "Create " + attachPointObject.name);
                Selection.activeObject = attachPointObject;
            }
            EditorGUILayout.EndHorizontal();

            serializedObject.ApplyModifiedProperties();
        }

        private void ShowUninitializedGUI(Part part)
        {
            EditorGUILayout.Separator();

            EditorGUILayout.BeginHorizontal();
            GUILayout.FlexibleSpace();
            if (GUILayout.Button(new GUIContent("Create New Part", "Create a brand new custom part from scratch."), GUILayout.MaxWidth(400)))
            {
                // Setting the flag switches the next redraw to the full property inspector.
                part.Initialized = true;
            }
            GUILayout.FlexibleSpace();
            EditorGUILayout.EndHorizontal();

            EditorGUILayout.Separator();

            EditorGUILayout.BeginHorizontal();
            GUILayout.FlexibleSpace();
            EditorGUILayout.LabelField("OR", GUILayout.ExpandWidth(true), GUILayout.Width(30));
            GUILayout.FlexibleSpace();
            EditorGUILayout.EndHorizontal();

            EditorGUILayout.Separator();

            EditorGUILayout.BeginHorizontal();
            _existingPartSelectedIndex = EditorGUILayout.Popup(_existingPartSelectedIndex, _existingPartList.Select(x => new GUIContent(x.DisplayText)).ToArray(), GUILayout.MaxWidth(200), GUILayout.ExpandWidth(true));
            if (GUILayout.Button(new GUIContent("Clone Existing Part", "Clone an existing part in SimplePlanes and then modify it."), GUILayout.MaxWidth(200), GUILayout.ExpandWidth(true)))
            {
                var partName = _existingPartList[_existingPartSelectedIndex].DisplayText;
                string partId = DesignerParts.GetPartId(partName);

                if (string.IsNullOrEmpty(partId))
                {
                    throw new Exception("Unable to find part id for part: " + partName);
                }

                // Initialized is set only once a part id is found, so a failed lookup leaves the
                // clone picker in place.
                part.Initialized = true;

                // PartTypes.ClonePart runs first with the part id. DesignerParts.ClonePart then
                // fills designer info and writes values only into modifier reference components
                // already present on the part.
                PartTypes.ClonePart(partId, part);
                DesignerParts.ClonePart(partName, part);
            }
            EditorGUILayout.EndHorizontal();

            EditorGUILayout.Separator();
        }
    }
}

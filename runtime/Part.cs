/*
 * Holds a custom part's settings on its root object and turns them into the two XML forms the game
 * reads. The first is a PartType element with the part's attach points and modifier settings
 * gathered from its children. The second is a DesignerPart element that places a single part of
 * that type. Both use GetPartTypeId, so the designer entry's partType matches the PartType id.
 * Vectors are written through Text, so every number uses a dot as its decimal separator.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;
using UnityEngine;

namespace Dorteria.SimplePlanes.ModTools.Parts
{
    /// <summary>How a part shows in the designer's part list.</summary>
    [Serializable]
    public class PartDesignerInfo
    {
        public string DisplayName;
        public string Category;
        public string Description;
        /// <summary>
        /// Position and Rotation are written as the position and rotation of the single part in the
        /// designer entry.
        /// </summary>
        public Vector3 Position;
        public Vector3 Rotation;
    }

    /// <summary>The root of a custom part: its part type settings and its designer entry.</summary>
    public class Part : MonoBehaviour
    {
        [Tooltip("The name of the part.")]
        public string Name;

        [Tooltip("The mass of the part.")]
        public float Mass;

        [Tooltip("Whether the meshes of the part are combined.")]
        public bool CombineMeshes;

        [Tooltip("Whether the part shares the rigid body of the part it is attached to.")]
        public bool SharesRigidBody;

        [Tooltip("The force needed to disconnect the part.")]
        public float DisconnectForce = 10;

        [Tooltip("Scales the drag of the part under water.")]
        public float UnderwaterDragScalar = 30;

        /// <summary>
        /// Color indexes below zero mean unset; only the leading non-negative ones reach
        /// defaultMaterials.
        /// </summary>
        public short PrimaryColorIndex = -1;
        public short Trim1ColorIndex = -1;
        public short Trim2ColorIndex = -1;
        public short Trim3ColorIndex = -1;

        public PartDesignerInfo DesignerInfo = new PartDesignerInfo();

        [HideInInspector]
        public bool Initialized;

        /// <summary>The part type id in the game: the part's name within the mod.</summary>
        public string GetPartTypeId(string modName) => modName + "-" + Name;

        /// <summary>The part type definition, in the form of the game's part type list.</summary>
        public XElement GeneratePartTypeXml(string modName, string prefabPath)
        {
            // TakeWhile stops at the first negative index, so 2, 5, -1, 7 gives "2,5" and Trim3 is
            // dropped; an unset primary color gives an empty string.
            var colors = new[] { PrimaryColorIndex, Trim1ColorIndex, Trim2ColorIndex, Trim3ColorIndex }.TakeWhile(x => x >= 0);
            // XElement skips null content, so a null prefabPath or SurfaceColliderName leaves that
            // attribute out, and the children searches include inactive objects and the root
            // itself. The normal is the attach point's local up axis in part space, so an identity
            // rotation gives "0,1,0". Attribute "a" packs the hard edges top, right, bottom and
            // left as digits, so hard top and bottom edges give "1010". Each modifier's
            // PartModifierId becomes an element name, so it must be a valid XML name. Properties
            // with an empty name are skipped, and a null value is written as empty.
            return new XElement("PartType",
                new XAttribute("id", GetPartTypeId(modName)),
                new XAttribute("name", Name),
                new XAttribute("mass", Mass),
                new XAttribute("sharesRigidBody", SharesRigidBody),
                new XAttribute("combineMeshes", CombineMeshes),
                new XAttribute("disconnectForce", DisconnectForce),
                new XAttribute("underwaterDragScalar", UnderwaterDragScalar),
                new XAttribute("defaultMaterials", string.Join(",", colors)),
                prefabPath == null ? null : new XAttribute("prefabPath", prefabPath),
                new XElement("AttachPoints", GetComponentsInChildren<PartAttachPoint>(true).Select(x => new XElement("AttachPoint",
                    new XAttribute("position", Text(x.transform.localPosition)),
                    new XAttribute("normal", Text(x.transform.localRotation * Vector3.up)),
                    new XAttribute("allowRotation", x.AllowAutoRotation),
                    new XAttribute("display", x.Display),
                    new XAttribute("displayWhenDragged", x.DisplayWhenDragged),
                    new XAttribute("fuselageConnection", x.FuselageConnection),
                    new XAttribute("ignoreGrid", x.IgnoreGrid),
                    new XAttribute("ignoreSurface", x.IgnoreSurface),
                    new XAttribute("jointType", x.JointType),
                    x.SurfaceColliderName == null ? null : new XAttribute("surface", x.SurfaceColliderName),
                    new XAttribute("wingAttach", x.WingAttach),
                    new XAttribute("adaptiveIgnore", x.AdaptiveBlockHandling.AdaptiveIgnore),
                    new XAttribute("a", string.Concat(new[] { x.AdaptiveBlockHandling.HardEdgeTop, x.AdaptiveBlockHandling.HardEdgeRight, x.AdaptiveBlockHandling.HardEdgeBottom, x.AdaptiveBlockHandling.HardEdgeLeft }.Select(e => e ? '1' : '0')))))),
                new XElement("Modifiers", GetComponentsInChildren<PartModifierReferenceScript>(true).Select(x => new XElement(x.PartModifierId,
                    x.Properties.Where(p => !string.IsNullOrEmpty(p.Name)).Select(p => new XAttribute(p.Name, p.Value ?? string.Empty))))));
        }

        /// <summary>The designer entry of the part, in the form of the game's designer part list.</summary>
        public XElement GenerateDesignerPartXml(string modName, Func<UnityEngine.Object, string> getAssetPath)
        {
            // Only a null DisplayName falls back to Name; an empty one is written empty.
            return new XElement("DesignerPart",
                new XAttribute("name", DesignerInfo.DisplayName ?? Name),
                new XAttribute("category", DesignerInfo.Category ?? string.Empty),
                new XAttribute("description", DesignerInfo.Description ?? string.Empty),
                new XElement("Assembly", new XElement("Parts", new XElement("Part",
                    new XAttribute("id", 1),
                    new XAttribute("partType", GetPartTypeId(modName)),
                    new XAttribute("position", Text(DesignerInfo.Position)),
                    new XAttribute("rotation", Text(DesignerInfo.Rotation))))));
        }

        private static string Text(Vector3 value)
        {
            // For example, (1.5, 0, -2) becomes "1.5,0,-2" under any culture.
            return string.Join(",", new[] { value.x, value.y, value.z }.Select(x => x.ToString(CultureInfo.InvariantCulture)));
        }
    }
}

/*
 * Reads a part-type catalog embedded as an XML resource and turns one entry into a configured mod
 * part. ClonePart finds a PartType by id and copies its scalar attributes and color indices onto
 * the Part. It then adds a prefab link, one child GameObject per attach point with its joint and
 * edge rules, and one modifier reference component per modifier element. The two query methods
 * scan the Modifiers block of every PartType, to list modifier names and to gather each modifier
 * attribute's distinct values, which ClonePart shows as example values. All access goes through
 * XDoc, which parses the catalog once and keeps it in a static field.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Dorteria.SimplePlanes.ModTools.Editor.Extensions;
using Dorteria.SimplePlanes.ModTools.Parts;
using UnityEngine;

namespace Dorteria.SimplePlanes.ModTools.Editor
{
    internal static class PartTypes
    {
        /// <summary>
        /// Null until XDoc is first read; after that every call reuses the same parsed tree.
        /// </summary>
        private static XDocument _xdoc;

        public static XDocument XDoc
        {
            get
            {
                if (_xdoc == null)
                {
                    // The stream is disposed right after parsing, because the XDocument holds the
                    // whole tree in memory and later queries never reopen the resource.
                    using (var resourceStream = Assembly.GetExecutingAssembly().GetManifestResourceStream("Dorteria.SimplePlanes.ModTools.Editor.Resources.PartTypes.xml"))
                    {
                        _xdoc = XDocument.Load(resourceStream);
                    }
                }

                return _xdoc;
            }
        }

        public static void ClonePart(string partId, Part part)
        {
            // Only the first PartType in document order whose id attribute equals partId is used.
            var partTypeElement = XDoc.Elements("PartTypes").Elements("PartType").Where(x => (string) x.Attribute("id") == partId).FirstOrDefault();

            if (partTypeElement == null)
            {
                throw new Exception("Unable to find part type with id: " + partId);
            }

            part.Name = (string) partTypeElement.Attribute("name");
            // Missing attributes fall back to defaults: mass 0, both flags false, disconnect force
            // 10, underwater drag scalar 30. A present value that cannot be converted to the cast
            // type makes the cast throw.
            part.Mass = (float?) partTypeElement.Attribute("mass") ?? 0.0f;
            part.SharesRigidBody = (bool?) partTypeElement.Attribute("sharesRigidBody") ?? false;
            part.CombineMeshes = (bool?) partTypeElement.Attribute("combineMeshes") ?? false;
            part.DisconnectForce = (float?) partTypeElement.Attribute("disconnectForce") ?? 10.0f;
            part.UnderwaterDragScalar = (float?) partTypeElement.Attribute("underwaterDragScalar") ?? 30.0f;
            // defaultMaterials is a comma list of color indices. Empty entries are dropped, so
            // "3,,12" gives [3, 12], and short.Parse throws on any other entry that is not a
            // number.
            var defaultMaterials = ((string) partTypeElement.Attribute("defaultMaterials") ?? string.Empty).Split(new[] {','}, StringSplitOptions.RemoveEmptyEntries).Select(x => short.Parse(x)).ToList();

            // Slots beyond the list length get -1. For [3, 12], primary is 3, trim 1 is 12, and
            // trims 2 and 3 are -1.
            part.PrimaryColorIndex = defaultMaterials.Count > 0 ? defaultMaterials[0] : (short) -1;
            part.Trim1ColorIndex = defaultMaterials.Count > 1 ? defaultMaterials[1] : (short) -1;
            part.Trim2ColorIndex = defaultMaterials.Count > 2 ? defaultMaterials[2] : (short) -1;
            part.Trim3ColorIndex = defaultMaterials.Count > 3 ? defaultMaterials[3] : (short) -1;

            // Each call adds a new link component, so cloning twice onto the same part leaves two.
            // PrefabId is null when the attribute is absent.
            var prefabLink = part.gameObject.AddComponent<PartPrefabLink>();
            prefabLink.PrefabId = (string) partTypeElement.Attribute("prefabId");

            var attachPointElements = partTypeElement.Elements("AttachPoints").Elements("AttachPoint").ToList();

            for (int i = 0; i < attachPointElements.Count; i++)
            {
                var attachPointElement = attachPointElements[i];

                // Names count from 1 in catalog order. The object is parented to the part, so the
                // position and rotation set below are local to the part.
                var attachPointObject = new GameObject("Attach Point " + (i + 1));
                attachPointObject.transform.parent = part.transform;
                var attachPoint = attachPointObject.AddComponent<PartAttachPoint>();

                // A missing position, or one without exactly three parts, puts the point at the
                // part origin.
                attachPoint.transform.localPosition = attachPointElement.Attribute("position").ToVector3() ?? new Vector3(0, 0, 0);
                // Turns the point's local up axis onto the catalog normal. With no normal the
                // rotation is identity; a normal of 0,0,1 tips up onto forward.
                attachPoint.transform.localRotation = Quaternion.FromToRotation(Vector3.up, attachPointElement.Attribute("normal").ToVector3() ?? new Vector3(0, 1, 0));
                attachPoint.AllowAutoRotation = (bool?) attachPointElement.Attribute("allowRotation") ?? false;
                attachPoint.Display = (bool?) attachPointElement.Attribute("display") ?? false;
                attachPoint.DisplayWhenDragged = (bool?) attachPointElement.Attribute("displayWhenDragged") ?? false;
                attachPoint.FuselageConnection = (bool?) attachPointElement.Attribute("fuselageConnection") ?? false;
                attachPoint.IgnoreGrid = (bool?) attachPointElement.Attribute("ignoreGrid") ?? false;
                attachPoint.IgnoreSurface = (bool?) attachPointElement.Attribute("ignoreSurface") ?? false;
                // A missing jointType means Fixed; text that is not a JointType member name makes
                // Enum.Parse throw.
                attachPoint.JointType = (JointType) Enum.Parse(typeof (JointType), (string) attachPointElement.Attribute("jointType") ?? "Fixed");
                attachPoint.SurfaceColliderName = (string) attachPointElement.Attribute("surface");
                attachPoint.WingAttach = (bool?) attachPointElement.Attribute("wingAttach") ?? false;

                var adaptiveIgnore = (bool?) attachPointElement.Attribute("adaptiveIgnore");
                // When this is true, the four hard-edge flags below are left untouched and keep
                // the component's starting values.
                attachPoint.AdaptiveBlockHandling.AdaptiveIgnore = adaptiveIgnore ?? false;

                if (!attachPoint.AdaptiveBlockHandling.AdaptiveIgnore)
                {
                    var adaptive = (string) attachPointElement.Attribute("a");

                    // Falls back to all four hard edges when a is missing, empty, "1", not four
                    // characters long (other than "0"), or holds any character besides 0 and 1.
                    // Trim strips 0s and 1s only from the ends and stops at the first other
                    // character, so any leftover means such a character exists. A valid
                    // four-character value is read as top, right, bottom, left: "1010" makes top
                    // and bottom hard and leaves right and left open.
                    if (string.IsNullOrEmpty(adaptive) || adaptive == "1" || (adaptive.Length != 4 && adaptive != "0") || adaptive.Trim(new[] {'0', '1'}).Length != 0)
                    {
                        // Support actual edges.
                        attachPoint.AdaptiveBlockHandling.HardEdgeTop = true;
                        attachPoint.AdaptiveBlockHandling.HardEdgeRight = true;
                        attachPoint.AdaptiveBlockHandling.HardEdgeBottom = true;
                        attachPoint.AdaptiveBlockHandling.HardEdgeLeft = true;
                    }
                    else if (adaptive == "0")
                    {
                        // No edges at all.
                        attachPoint.AdaptiveBlockHandling.HardEdgeTop = false;
                        attachPoint.AdaptiveBlockHandling.HardEdgeRight = false;
                        attachPoint.AdaptiveBlockHandling.HardEdgeBottom = false;
                        attachPoint.AdaptiveBlockHandling.HardEdgeLeft = false;
                    }
                    else
                    {
                        // Mixture of "edge" and "no edge" areas.
                        attachPoint.AdaptiveBlockHandling.HardEdgeTop = adaptive[0] == '1';
                        attachPoint.AdaptiveBlockHandling.HardEdgeRight = adaptive[1] == '1';
                        attachPoint.AdaptiveBlockHandling.HardEdgeBottom = adaptive[2] == '1';
                        attachPoint.AdaptiveBlockHandling.HardEdgeLeft = adaptive[3] == '1';
                    }
                }
            }

            // Each child of Modifiers becomes its own read-only reference component, with the
            // element name as its id.
            foreach (var modifierElement in partTypeElement.Elements("Modifiers").Elements())
            {
                var referenceScript = part.gameObject.AddComponent<PartModifierReferenceScript>();
                referenceScript.IsReadOnlyId = true;
                referenceScript.PartModifierId = modifierElement.Name.LocalName;

                // Example values come from this modifier across every PartType in the catalog, and
                // this element is part of that scan, so each of its attributes has a key and the
                // lookup below finds it.
                var modifierAttributeInfo = GetModifierAttributeInfo(referenceScript.PartModifierId).ToDictionary(x => x.Name, x => x.ExampleValues.ToArray());

                // Each property keeps its catalog value and gets a description listing the
                // catalog's distinct values, one per line.
                referenceScript.Properties = modifierElement.Attributes().Select(x => new PartModifierReferenceProperty(x.Name.LocalName, x.Value,
                    "Example Values: " + Environment.NewLine + string.Join(Environment.NewLine, modifierAttributeInfo[x.Name.LocalName]), true)).ToArray();
            }
        }

        /// <summary>
        /// Groups the attributes of every element named modifierName across all PartTypes by local
        /// name, with each group keeping its distinct values, and sorts the groups by attribute
        /// name. An unknown modifier name gives an empty list.
        /// </summary>
        public static List<PartModifierAttributeInfo> GetModifierAttributeInfo(string modifierName)
        {
            return XDoc.Elements("PartTypes").Elements("PartType").Elements("Modifiers").Elements().Where(x => x.Name.LocalName == modifierName).Attributes().GroupBy(x => x.Name.LocalName)
                .Select(x => new PartModifierAttributeInfo(x.Key, x.Select(y => y.Value).Distinct())).OrderBy(x => x.Name).ToList();
        }

        /// <summary>
        /// Sorted distinct element names of the modifiers in every PartType. A modifier used by
        /// several part types appears once.
        /// </summary>
        public static List<string> GetModifierNames()
        {
            return XDoc.Elements("PartTypes").Elements("PartType").Elements("Modifiers").Elements().Select(x => x.Name.LocalName).Distinct().OrderBy(x => x).ToList();
        }
    }
}

/*
 * Reads an XML catalogue of designer parts embedded in the assembly and answers three queries on
 * it. It lists the sorted part names, finds the part type id for a name, and clones an entry's
 * designer info and modifier state onto a Part. Every query matches the DesignerPart element's
 * name attribute and uses the first Part element under that entry's Assembly/Parts.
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
    internal static class DesignerParts
    {
        /// <summary>
        /// Parsed catalogue, loaded on first access and then reused by every later query.
        /// </summary>
        private static XDocument _xdoc;

        public static XDocument XDoc
        {
            get
            {
                if (_xdoc == null)
                {
                    using (var stream = Assembly.GetExecutingAssembly().GetManifestResourceStream("Dorteria.SimplePlanes.ModTools.Editor.Resources.DesignerParts.xml"))
                    {
                        _xdoc = XDocument.Load(stream);
                    }
                }

                return _xdoc;
            }
        }

        public static void ClonePart(string partName, Part part)
        {
            // First look for the root part in question in the XML.
            var designerPart = XDoc.Elements("DesignerParts").Elements("DesignerPart").Where(x => (string)x.Attribute("name") == partName).FirstOrDefault();

            if (designerPart == null)
            {
                throw new Exception("Unable to find designer part with name: " + partName);
            }

            var partElement = designerPart.Elements("Assembly").Elements("Parts").Elements("Part").FirstOrDefault();

            if (partElement == null)
            {
                throw new Exception("Unable to find the part in the designer part xml with name: " + partName);
            }

            // The display name gets a suffix, so "Wing" becomes "Wing (Clone)"; position and
            // rotation are parsed from the first Part element's attributes.
            part.DesignerInfo.DisplayName = (string)designerPart.Attribute("name") + " (Clone)";
            part.DesignerInfo.Category = (string)designerPart.Attribute("category");
            part.DesignerInfo.Description = (string)designerPart.Attribute("description");
            part.DesignerInfo.Position = partElement.Attribute("position").ToVector3().Value;
            part.DesignerInfo.Rotation = partElement.Attribute("rotation").ToVector3().Value;

            // Modifier state is stored in child elements whose names end in ".State". The text
            // before the first dot is the modifier id, so "Engine.State" maps to the reference
            // with id "Engine".
            var modifierElements = partElement.Elements().Where(x => x.Name.LocalName.EndsWith(".State")).ToList();

            // Do modifiers next.
            if (modifierElements.Count > 0)
            {
                var references = part.gameObject.GetComponents<PartModifierReferenceScript>();

                foreach (var modifierElement in modifierElements)
                {
                    var modifierId = modifierElement.Name.LocalName.Split('.')[0];
                    // No component is created here, so elements with no matching reference
                    // component on the part are skipped.
                    var modifier = references.FirstOrDefault(x => x.PartModifierId == modifierId);
                    if (modifier != null)
                    {
                        // Set property values.
                        foreach (var attribute in modifierElement.Attributes())
                        {
                            var attributeName = attribute.Name.LocalName;
                            var attributeValue = attribute.Value;

                            // Known properties take the catalogue value. Unknown attributes are
                            // appended as read-only-name properties, and the array is re-sorted by
                            // name after each append.
                            var property = modifier.Properties.FirstOrDefault(x => x.Name == attributeName);
                            if (property != null)
                            {
                                property.Value = attributeValue;
                            }
                            else
                            {
                                var list = new List<PartModifierReferenceProperty>(modifier.Properties);
                                list.Add(new PartModifierReferenceProperty(attributeName, attributeValue, string.Empty, true));
                                modifier.Properties = list.OrderBy(x => x.Name).ToArray();
                            }
                        }
                    }
                }
            }
        }

        public static string GetPartId(string partName)
        {
            // Returns null when no entry matches, which the editor treats as a failed clone.
            return XDoc.Elements("DesignerParts").Elements("DesignerPart").Where(x => (string)x.Attribute("name") == partName)
                .Elements("Assembly").Elements("Parts").Elements("Part").Select(x => (string)x.Attribute("partType")).FirstOrDefault();
        }

        public static List<string> GetPartNames()
        {
            // Entries without a name attribute are left out, duplicate names are kept, and the
            // result is sorted alphabetically.
            return XDoc.Elements("DesignerParts").Elements("DesignerPart").Attributes("name").Select(x => x.Value).OrderBy(x => x).ToList();
        }
    }
}

/*
 * Turns an "x, y, z" XML attribute into a Vector3.
 */
using System.Xml.Linq;
using UnityEngine;

namespace Dorteria.SimplePlanes.ModTools.Editor.Extensions
{
    public static class XAttributeExtensions
    {
        /// <summary>
        /// Returns null for a missing attribute or one without exactly three comma parts.
        /// float.Parse follows the current culture and throws on non-numbers.
        /// </summary>
        public static Vector3? ToVector3(this XAttribute attribute)
        {
            if (attribute != null)
            {
                var values = attribute.Value.Split(',');

                if (values.Length == 3)
                {
                    return new Vector3(float.Parse(values[0].Trim()), float.Parse(values[1].Trim()), float.Parse(values[2].Trim()));
                }
            }

            return null;
        }
    }
}

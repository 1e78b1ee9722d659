/*
 * Turns an "x, y, z" XML attribute into a Vector3.
 */
using System.Globalization;
using System.Xml.Linq;
using UnityEngine;

namespace Dorteria.SimplePlanes.ModTools.Editor.Extensions
{
    public static class XAttributeExtensions
    {
        /// <summary>
        /// Returns null for a missing attribute or one without exactly three comma parts.
        /// The numbers are read with a dot as decimal separator, whatever the culture; non-numbers throw.
        /// </summary>
        public static Vector3? ToVector3(this XAttribute attribute)
        {
            if (attribute != null)
            {
                var values = attribute.Value.Split(',');

                if (values.Length == 3)
                {
                    return new Vector3(float.Parse(values[0].Trim(), CultureInfo.InvariantCulture), float.Parse(values[1].Trim(), CultureInfo.InvariantCulture), float.Parse(values[2].Trim(), CultureInfo.InvariantCulture));
                }
            }

            return null;
        }
    }
}

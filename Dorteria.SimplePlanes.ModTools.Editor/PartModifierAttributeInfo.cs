/*
 * Stores a modifier attribute's name with its own copy of the example values, widening a lone
 * boolean example to both boolean choices.
 */
using System.Collections.Generic;

namespace Dorteria.SimplePlanes.ModTools.Editor
{
    internal class PartModifierAttributeInfo
    {
        public PartModifierAttributeInfo(string name, IEnumerable<string> exampleValues)
        {
            Name = name;
            ExampleValues = new List<string>(exampleValues);

            // Only a single example equal to "true" or "false" in any letter case is widened, so
            // ["TRUE"] becomes ["False", "True"]; two or more values stay unchanged.
            if (ExampleValues.Count == 1)
            {
                if (ExampleValues[0].ToLower() == "false" || ExampleValues[0].ToLower() == "true")
                {
                    // Convert to a bool.
                    ExampleValues = new List<string> {false.ToString(), true.ToString()};
                }
            }
        }

        public List<string> ExampleValues { get; private set; }

        public string Name { get; private set; }
    }
}

using System;
using UnityEngine;

namespace Dorteria.SimplePlanes.ModTools.Parts
{
    /// <summary>A part modifier: attaches its behaviour to the part's game objects when the part is created.</summary>
    [Serializable]
    public abstract class PartModifier
    {
        /// <summary>Called while the part's game object is created; returns the behaviour it added, or null.</summary>
        public abstract PartModifierBehaviour Initialize(GameObject partRootObject);
    }

    /// <summary>The behaviour a part modifier adds to a part.</summary>
    public class PartModifierBehaviour : MonoBehaviour
    {
    }

    /// <summary>The editor-side component that holds a part modifier on a part.</summary>
    public abstract class PartModifierScript : MonoBehaviour
    {
    }

    /// <summary>The editor-side component that holds a part modifier of type T on a part.</summary>
    public abstract class PartModifierScript<T> : PartModifierScript where T : PartModifier
    {
        public T PartModifier;
    }
}

namespace Dorteria.SimplePlanes.ModTools.Parts.Attributes
{
    /// <summary>Marks a field of a part modifier as one of its properties; the part modifier script template imports this namespace.</summary>
    [AttributeUsage(AttributeTargets.Field)]
    public class PartModifierPropertyAttribute : Attribute
    {
    }
}

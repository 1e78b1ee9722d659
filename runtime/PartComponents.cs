using System;
using UnityEngine;

namespace Dorteria.SimplePlanes.ModTools.Parts
{
    /// <summary>How an attach point joins the part attached to it.</summary>
    public enum JointType
    {
        Fixed,
        Rotating,
        Sliding
    }

    /// <summary>Which edges of an adaptive block an attach point keeps hard.</summary>
    [Serializable]
    public class AdaptiveBlockHandling
    {
        public bool AdaptiveIgnore;
        public bool HardEdgeTop;
        public bool HardEdgeRight;
        public bool HardEdgeBottom;
        public bool HardEdgeLeft;
    }

    /// <summary>A point where other parts can be attached to a part.</summary>
    public class PartAttachPoint : MonoBehaviour
    {
        public bool AllowAutoRotation;
        public bool Display;
        public bool DisplayWhenDragged;
        public bool FuselageConnection;
        public bool IgnoreGrid;
        public bool IgnoreSurface;
        public JointType JointType;
        public string SurfaceColliderName;
        public bool WingAttach;
        public AdaptiveBlockHandling AdaptiveBlockHandling = new AdaptiveBlockHandling();
    }

    /// <summary>Links a part to a prefab of the game by its id.</summary>
    public class PartPrefabLink : MonoBehaviour
    {
        public string PrefabId;
    }

    /// <summary>Configures a collider of a part.</summary>
    public class PartColliderConfiguration : MonoBehaviour
    {
        public bool IsPrimaryCollider;
    }

    /// <summary>Configures a mesh of a part.</summary>
    public class PartMeshConfiguration : MonoBehaviour
    {
    }

    /// <summary>A name/value setting of a referenced part modifier.</summary>
    [Serializable]
    public class PartModifierReferenceProperty
    {
        public PartModifierReferenceProperty()
        {
        }

        public PartModifierReferenceProperty(string name, string value, string tooltip, bool readOnlyName)
        {
            Name = name;
            Value = value;
            Tooltip = tooltip;
            IsReadOnlyName = readOnlyName;
        }

        public string Name;
        public string Value;
        public string Tooltip;
        public bool IsReadOnlyName;
    }

    /// <summary>References a part modifier of the game by its id, with its settings.</summary>
    public class PartModifierReferenceScript : MonoBehaviour
    {
        public bool IsReadOnlyId;
        public string PartModifierId;
        public PartModifierReferenceProperty[] Properties = new PartModifierReferenceProperty[0];
    }
}

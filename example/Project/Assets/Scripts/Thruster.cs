using System;
using Dorteria.SimplePlanes.ModTools.Parts;

/// <summary>An example part modifier of the mod.</summary>
[Serializable]
public class Thruster : PartModifier
{
    public float Power = 1;

    public override PartModifierBehaviour Initialize(UnityEngine.GameObject partRootObject)
    {
        return null;
    }
}

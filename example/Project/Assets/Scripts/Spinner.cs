using UnityEngine;

/// <summary>Turns its object; an example script of the mod.</summary>
public class Spinner : MonoBehaviour
{
    public float Speed = 10;

    /// <summary>A prefab the spinner shows, if any.</summary>
    public GameObject Model;

    /// <summary>Shown in the inspector without its label.</summary>
    [Dorteria.ModTools.Attributes.HideInspectorLabel]
    public string Caption = "Spins the part";
}

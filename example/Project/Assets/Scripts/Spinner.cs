using UnityEngine;

/// <summary>Turns its object; an example script of the mod.</summary>
public class Spinner : MonoBehaviour
{
    public float Speed = 10;
}

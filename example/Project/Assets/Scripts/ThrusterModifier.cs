#if UNITY_EDITOR
public sealed class ThrusterModifier : Dorteria.SimplePlanes.ModTools.Parts.PartModifierScript<Thruster>
{
}
#endif

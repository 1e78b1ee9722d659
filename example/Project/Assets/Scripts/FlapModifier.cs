#if UNITY_EDITOR
public sealed class FlapModifier : Dorteria.SimplePlanes.ModTools.Parts.PartModifierScript<Flap>
{
}
#endif

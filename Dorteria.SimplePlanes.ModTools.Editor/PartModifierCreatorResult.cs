/*
 * Holds the three class names returned by PartModifierCreator.CreatePartModifier. They are set
 * once in the constructor and are read-only afterwards through private setters.
 */
namespace Dorteria.SimplePlanes.ModTools.Editor
{
    /// <summary>
    /// Represents the result of <see cref="PartModifierCreator.CreatePartModifier"/>.
    /// </summary>
    internal class PartModifierCreatorResult
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="PartModifierCreatorResult"/> class.
        /// </summary>
        /// <param name="modifierType">The created modifier type.</param>
        /// <param name="modifierScriptType">The created modifier script type.</param>
        /// <param name="behaviourType">The created behaviour type.</param>
        public PartModifierCreatorResult(string modifierType, string modifierScriptType, string behaviourType)
        {
            // For a saved file named Wing.cs, ModifierType is Wing and ModifierScriptType is
            // WingModifier.
            this.ModifierType = modifierType;
            this.ModifierScriptType = modifierScriptType;
            // Null when the user declined the behaviour script, because the creator passes null
            // rather than an empty string in that case.
            this.BehaviourType = behaviourType;
        }

        /// <summary>
        /// Gets the behaviour type
        /// </summary>
        public string BehaviourType { get; private set; }

        /// <summary>
        /// Gets the modifier script type.
        /// </summary>
        public string ModifierScriptType { get; private set; }

        /// <summary>
        /// Gets the modifier type.
        /// </summary>
        public string ModifierType { get; private set; }
    }
}

using UnityEditor;

namespace Dorteria.ModTools.Editor
{
    /// <summary>
    /// Progress bar helper for use while building &amp; launching mods.
    /// </summary>
    public class ProgressBar
    {
        /// <summary>
        /// Constructs a new progress bar helper.
        /// </summary>
        /// <param name="title">Window title to display.</param>
        /// <param name="stepCount">The number of steps to complete.</param>
        public ProgressBar(string title, int stepCount)
        {
            Title = title;
            StepCount = stepCount;
            CurrentDescription = string.Empty;
            // Starts at -1 so the first Update without a step moves to step 0, the first step, and
            // shows 0 of StepCount done.
            CurrentStep = -1;
        }

        /// <summary>
        /// Description of the current step.
        /// </summary>
        public string CurrentDescription { get; private set; }

        /// <summary>
        /// The current step in the sequence (indexed at zero).
        /// </summary>
        public int CurrentStep { get; private set; }

        /// <summary>
        /// The number of steps to complete.
        /// </summary>
        public int StepCount { get; }

        /// <summary>
        /// The progress bar window title, such as "Launching 'My Test Mod'".
        /// </summary>
        public string Title { get; }

        /// <summary>
        /// Updates progress bar with the given description, incrementing the
        /// current step count and/or setting it to specific value.
        /// </summary>
        /// <param name="description">Description of the current step.</param>
        /// <param name="step">New step count to set, or if omitted, the current step count is incremented
        /// by one.</param>
        public void Update(string description, int? step = null)
        {
            CurrentDescription = description;
            // An explicit step replaces the count, and later calls continue from it. No range
            // check is made, so a step at or past StepCount shows a full bar.
            CurrentStep = step ?? (CurrentStep + 1);
            Refresh();
        }

        private void Refresh()
        {
            EditorUtility.ClearProgressBar();
            // Fraction is step over count, e.g. step 2 of 5 gives 0.4. Float division avoids
            // integer truncation to zero; a StepCount of zero gives infinity or NaN rather than an
            // exception.
            EditorUtility.DisplayProgressBar(Title, CurrentDescription, (float) CurrentStep / StepCount);
        }
    }
}

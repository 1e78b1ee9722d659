/*
 * Bit flags that choose which parts of a list an editor draws. Default is 7, and All is 15, which
 * leaves AddDeleteButtonsOnly out.
 */
using System;

namespace Dorteria.SimplePlanes.ModTools.Editor
{
    [Flags]
    public enum EditorListOption
    {
        None = 0,
        ListSize = 1,
        ListLabel = 2,
        ElementLabels = 4,
        Buttons = 8,
        AddDeleteButtonsOnly = 16,
        Default = ElementLabels | ListLabel | ListSize,
        NoElementLabels = ListLabel | ListSize,
        All = Buttons | ElementLabels | ListLabel | ListSize
    }
}

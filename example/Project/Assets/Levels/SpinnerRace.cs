using Dorteria.SimplePlanes.ModTools;

/// <summary>An example level of the mod.</summary>
public class SpinnerRace : Level
{
    public SpinnerRace()
        : base("Spinner Race", "Wright Isles", "Fly through the spinning gates.")
    {
    }

    /// <summary>The gate script, from the mod's other script assembly.</summary>
    public System.Type GateScript => typeof(Spinner);
}

/// <summary>A level the game can't create: it has no parameterless constructor.</summary>
public class TimedRace : Level
{
    public TimedRace(float seconds)
        : base("Timed Race", "Wright Isles", "Beat the clock.")
    {
    }
}

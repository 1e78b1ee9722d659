using System.Collections.Generic;
using UnityEngine;

namespace Dorteria.SimplePlanes.ModTools
{
    /// <summary>Marks the root of a custom map.</summary>
    public class Map : MonoBehaviour
    {
        [Tooltip("The name of the map.")]
        public string MapName;

        [Tooltip("A short description of the map.")]
        public string Description;

        [Tooltip("Whether the map can be played in sandbox mode.")]
        public bool AllowSandbox = true;
    }

    /// <summary>A place on a map where the player's aircraft can start.</summary>
    public class MapStartLocation : MonoBehaviour
    {
    }

    /// <summary>An object the mod adds to the designer.</summary>
    public class DesignerPlugin : MonoBehaviour
    {
    }

    /// <summary>An object the mod adds to maps.</summary>
    public class MapPlugin : MonoBehaviour
    {
        [Tooltip("The names of the maps the plugin is added to; empty for all maps.")]
        public List<string> SupportedMapNames = new List<string>();
    }

    /// <summary>An object the mod keeps alive for the whole game.</summary>
    public class PersistentObject : MonoBehaviour
    {
    }
}

namespace Dorteria.SimplePlanes.ModTools.AI
{
    /// <summary>Spawns an AI aircraft on a map.</summary>
    public class AIAircraftSpawner : UnityEngine.MonoBehaviour
    {
    }

    /// <summary>Spawns a convoy on a map.</summary>
    public class ConvoySpawner : UnityEngine.MonoBehaviour
    {
    }
}

namespace Dorteria.SimplePlanes.ModTools.PrefabProxies
{
    /// <summary>Stands in a map for a missile defense base of the game.</summary>
    public class MissileDefenseBaseProxy : UnityEngine.MonoBehaviour { }

    /// <summary>Stands in a map for a laser defense turret of the game.</summary>
    public class RotatingLaserDefenseProxy : UnityEngine.MonoBehaviour { }

    /// <summary>Stands in a map for a missile launcher of the game.</summary>
    public class RotatingMissileLauncherProxy : UnityEngine.MonoBehaviour { }

    /// <summary>Stands in a map for an anti-aircraft tank of the game.</summary>
    public class AntiAircraftTankProxy : UnityEngine.MonoBehaviour { }

    /// <summary>Stands in a map for a destroyer of the game.</summary>
    public class DestroyerProxy : UnityEngine.MonoBehaviour { }

    /// <summary>Stands in a map for the USS Beast of the game.</summary>
    public class UssBeastProxy : UnityEngine.MonoBehaviour { }

    /// <summary>Stands in a map for the USS Tiny of the game.</summary>
    public class UssTinyProxy : UnityEngine.MonoBehaviour { }

    /// <summary>Stands in a map for a bridge of the game.</summary>
    public class BridgeProxy : UnityEngine.MonoBehaviour { }
}

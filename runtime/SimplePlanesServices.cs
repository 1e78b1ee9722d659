using System.Collections.Generic;
using System.Text;
using Dorteria.ModTools.Core;

namespace Dorteria.SimplePlanes.ModTools
{
    /// <summary>The services through which a SimplePlanes mod interacts with the game.</summary>
    public interface ISimplePlanesModServiceProvider : IModServiceProvider
    {
    }

    /// <summary>The base of a mod's service provider; the game registers its services on it.</summary>
    public abstract class SimplePlanesModServiceProvider : ISimplePlanesModServiceProvider
    {
        /// <summary>Registers stand-in services so the mod's scripts can run in the editor's play mode.</summary>
        protected void RegisterMockServices()
        {
        }
    }
}

namespace Dorteria.SimplePlanes.ModTools.Core
{
    public static class ModManager
    {
        /// <summary>Starts a mod file whose asset bundle follows gzip-compressed.</summary>
        public static byte[] CompressedModByteHeader => Encoding.ASCII.GetBytes("SPMODGZ1");
    }

    public static class Layers
    {
        /// <summary>The game's layers, by layer slot.</summary>
        public static readonly Dictionary<int, string> LayerNames = new Dictionary<int, string>
        {
            { 8, "Parts" },
            { 9, "Terrain" },
            { 10, "Water" },
            { 11, "Projectiles" },
            { 12, "Ground Vehicles" },
        };
    }
}

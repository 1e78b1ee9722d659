using System.Collections.Generic;

namespace Dorteria.SimplePlanes.ModTools
{
    /// <summary>The platforms a level can be played on.</summary>
    public enum LevelPlatform
    {
        All,
        Desktop,
        Mobile
    }

    /// <summary>A custom level of a mod, made by a subclass with a public parameterless constructor.</summary>
    public abstract class Level
    {
        protected Level(string levelName, string mapName, string description)
        {
            LevelName = levelName;
            MapName = mapName;
            Description = description;
        }

        public string LevelName { get; }
        public string MapName { get; }
        public string Description { get; }
        public virtual LevelPlatform SupportedPlatform => LevelPlatform.All;
    }
}

namespace Dorteria.SimplePlanes.ModTools.Core
{
    /// <summary>A level of the mod as the manifest lists it.</summary>
    public struct ModLevelInfo
    {
        public ModLevelInfo(string name, string description, string mapName, string levelTypeName, LevelPlatform supportedPlatform)
        {
            Name = name;
            Description = description;
            MapName = mapName;
            LevelTypeName = levelTypeName;
            SupportedPlatform = supportedPlatform;
        }

        public string Name;
        public string Description;
        public string MapName;
        public string LevelTypeName;
        public LevelPlatform SupportedPlatform;
    }

    /// <summary>A map of the mod as the manifest lists it.</summary>
    public struct MapInfo
    {
        public MapInfo(string name, string description, string prefabPath, bool allowSandbox)
        {
            Name = name;
            Description = description;
            PrefabPath = prefabPath;
            AllowSandbox = allowSandbox;
        }

        public string Name;
        public string Description;
        public string PrefabPath;
        public bool AllowSandbox;
    }

    /// <summary>A part of the mod as the manifest lists it.</summary>
    public struct ModPartInfo
    {
        public ModPartInfo(string name, string prefabPath, string xmlPath)
        {
            Name = name;
            PrefabPath = prefabPath;
            XmlPath = xmlPath;
        }

        public string Name;
        public string PrefabPath;
        public string XmlPath;
    }

    /// <summary>A designer plugin object of the mod, by its object name.</summary>
    public struct DesignerPluginInfo
    {
        public DesignerPluginInfo(string name)
        {
            Name = name;
        }

        public string Name;
    }

    /// <summary>A map plugin object of the mod, by its object name, with the maps it supports.</summary>
    public struct MapPluginInfo
    {
        public MapPluginInfo(string name, List<string> supportedMapNames)
        {
            Name = name;
            SupportedMapNames = supportedMapNames;
        }

        public string Name;
        public List<string> SupportedMapNames;
    }

    /// <summary>A persistent object of the mod, by its object name.</summary>
    public struct PersistentObjectInfo
    {
        public PersistentObjectInfo(string name)
        {
            Name = name;
        }

        public string Name;
    }
}

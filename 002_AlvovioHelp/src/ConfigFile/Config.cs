/*
 * Reads plugins.config from a given directory through System.Configuration and returns the Plugin
 * elements of every Platform whose PlatformIds include the requested platform. The element classes
 * mirror the file's layout: a PlatformSection holds Platforms keyed by Name, each Platform holds
 * Plugins keyed by Dll, and each Plugin holds PluginTypes keyed by Interface plus Type. PluginType
 * also carries runtime state, the created plugin instance, which is kept on the element and is not
 * a configuration property.
 */
namespace Alvovio.Help.ConfigFile
{
using System.Collections.Generic;
using System.ComponentModel;
using System.Configuration;
using System.IO;
using Alvovio.Help.Globals;

public class Config
    {
    /// <summary>
    /// The directory that holds plugins.config, not the path of the file itself.
    /// </summary>
    private readonly string _ConfigPath;
    private readonly PlatformId _PlatformId;

    public Config(string configPath, PlatformId platformId)
        {
        _ConfigPath = configPath;
        _PlatformId = platformId;
        }

    public List<Plugin> Read()
        {
        List<Plugin> list = new List<Plugin>();
        PlatformSection section = GetPlatformSection();
        // A missing or mistyped section gives an empty list instead of an exception.
        if (null == section)
            return list;

        foreach (Platform platform in section.Platforms)
            {
            // Matching compares each listed id with the enum value's name as a string. A plugin
            // under two matching platforms is added twice.
            if (!platform.PlatformIds.Contains(_PlatformId.ToString())) continue;
            foreach (Plugin plugin in platform.Plugins)
                list.Add(plugin);
            }

        return list;
        }

    private PlatformSection GetPlatformSection()
        {
        ExeConfigurationFileMap configMap	=	new ExeConfigurationFileMap();
        // The file name is fixed; only its directory comes from the constructor.
        configMap.ExeConfigFilename	= Path.Combine(_ConfigPath, "plugins.config");
        Configuration config = ConfigurationManager.OpenMappedExeConfiguration(configMap, ConfigurationUserLevel.None);

        // The as cast gives null when the section is absent or is not a PlatformSection, and Read
        // handles that null.
        return config.GetSection("PlatformSection") as PlatformSection;
        }
    }

/// <summary>
/// Turns a configuration string into a value of enum T, ignoring case.
/// </summary>
public class CaseInsensitiveEnumConfigConverter<T> : ConfigurationConverterBase
    {
    public override object ConvertFrom(System.ComponentModel.ITypeDescriptorContext ctx, System.Globalization.CultureInfo ci, object data)
        {
        // A missing value falls back to the first declared name. For T = Plugin.ThreadingType,
        // null gives Single and "multi" gives Multi.
        data = data ?? System.Enum.GetNames(typeof(T))[0];

        // A non-string value fails the cast, and a name that is not in the enum makes Enum.Parse
        // throw.
        return System.Enum.Parse(typeof(T), (string)data, true);
        }
    }

[ConfigurationCollection(typeof(Platform), CollectionType = ConfigurationElementCollectionType.BasicMap)]
public class Platforms : ConfigurationElementCollection
        {
        /// <summary>
        /// An empty, shared property collection, so the collection itself declares no attributes of
        /// its own.
        /// </summary>
        private static readonly ConfigurationPropertyCollection _Properties;

        static Platforms()
            {
            _Properties = new ConfigurationPropertyCollection();
            }

        protected override ConfigurationPropertyCollection Properties
            {
            get { return _Properties; }
            }

        public override ConfigurationElementCollectionType CollectionType
            {
            get { return ConfigurationElementCollectionType.BasicMap; }
            }

        protected override string ElementName
            {
            get { return "Platform"; }
            }

        public Platform this[int index]
            {
            get { return (Platform)BaseGet(index); }
            // Replaces the element at the given position: any element there is removed first, then
            // the new one is inserted at that index.
            set
                {
                if (BaseGet(index) != null)
                    BaseRemoveAt(index);
                BaseAdd(index, value);
                }
            }

        public Platform this[string name]
            {
            get { return (Platform)BaseGet(name); }
            }
        protected override ConfigurationElement CreateNewElement() { return new Platform(); }

        /// <summary>
        /// Platform elements are keyed by Name, which is what the string indexer looks up.
        /// </summary>
        protected override object GetElementKey(ConfigurationElement element) { return ((Platform)element).Name; }
        }

    public class Platform : ConfigurationElement
        {
        [ConfigurationProperty("Name", IsRequired = true)]
        public string Name
            {
            get { return (string)this["Name"]; }
            set { this["Name"] = value; }
            }

        /// <summary>
        /// The attribute is a comma-separated list that is converted into a string collection,
        /// which Read searches for the platform id.
        /// </summary>
        [TypeConverter(typeof(CommaDelimitedStringCollectionConverter))]
        [ConfigurationProperty("PlatformIds", IsRequired = true)]
        public CommaDelimitedStringCollection PlatformIds
            {
            get { return (CommaDelimitedStringCollection)this["PlatformIds"]; }
            set { this["PlatformIds"] = value; }
            }

        [ConfigurationProperty("Plugins", IsRequired = true)]
        public Plugins Plugins
            {
            get { return (Plugins)this["Plugins"]; }
            set { this["Plugins"] = value; }
            }
        }


    public class PlatformSection : ConfigurationSection
        {
        [ConfigurationProperty("Platforms", IsRequired = true)]
        public Platforms Platforms
            {
            get { return (Platforms)this["Platforms"]; }
            set { this["Platforms"] = value; }
            }
        }

    [ConfigurationCollection(typeof(Plugin), CollectionType = ConfigurationElementCollectionType.BasicMap)]
    public class Plugins : ConfigurationElementCollection
        {
        public override ConfigurationElementCollectionType CollectionType
            {
            get { return ConfigurationElementCollectionType.BasicMap; }
            }

        protected override string ElementName
            {
            get { return "Plugin"; }
            }

        public Plugin this[int index]
            {
            get { return (Plugin)BaseGet(index); }
            set
                {
                if (BaseGet(index) != null)
                    BaseRemoveAt(index);
                BaseAdd(index, value);
                }
            }

        public Plugin this[string name]
            {
            get { return (Plugin)BaseGet(name); }
            }
        protected override ConfigurationElement CreateNewElement() { return new Plugin(); }

        /// <summary>
        /// Plugins are keyed by their Dll value, so this[string] looks a plugin up by its Dll.
        /// </summary>
        protected override object GetElementKey(ConfigurationElement element) { return ((Plugin)element).Dll; }
        }

    public class Plugin : ConfigurationElement
        {
        public enum ThreadingType { Single, Multi }

        [ConfigurationProperty("Dll", IsRequired = true)]
        public string Dll
            {
            get { return (string)this["Dll"]; }
            set { this["Dll"] = value; }
            }
        [ConfigurationProperty("PluginTypes", IsRequired = false)]
        public PluginTypes PluginTypes
            {
            get { return (PluginTypes)this["PluginTypes"];  }
            set { this["PluginTypes"] = value;  }
            }

        /// <summary>
        /// Copies the configuration collection into a List so callers can use FindAll and Exists.
        /// Changing the returned list does not change the configuration.
        /// </summary>
        public List<PluginType> PluginTypeList()
            {
            List<PluginType> list = new List<PluginType>();

            foreach (PluginType pluginType in PluginTypes)
                list.Add(pluginType);

            return list;
            }
        }

    [ConfigurationCollection(typeof(PluginType), CollectionType = ConfigurationElementCollectionType.BasicMap)]
    public class PluginTypes : ConfigurationElementCollection
        {
        public override ConfigurationElementCollectionType CollectionType
            {
            get { return ConfigurationElementCollectionType.BasicMap; }
            }

        protected override string ElementName
            {
            get { return "PluginType"; }
            }

        public PluginType this[int index]
            {
            get { return (PluginType)BaseGet(index); }
            set
                {
                if (BaseGet(index) != null)
                    BaseRemoveAt(index);
                BaseAdd(index, value);
                }
            }

        public PluginType this[string name]
            {
            get { return (PluginType)BaseGet(name); }
            }

        protected override ConfigurationElement CreateNewElement() { return new PluginType(); }

        /// <summary>
        /// The key is the plain concatenation of both values: Interface "IPlugin" and Type "A.B"
        /// give "IPluginA.B".
        /// </summary>
        protected override object GetElementKey(ConfigurationElement element) { return ((PluginType)element).Key; }
        }

    public class PluginType : ConfigurationElement
        {
        /// <summary>
        /// Runtime-only instance created from the plugin's assembly; it is neither read from nor
        /// saved to the file.
        /// </summary>
        private IPlugin _IPlugin;
        public string Key
            {
            get { return Interface + Type;  }
            }

        public bool IsCreated { get; private set;}
        public IPlugin IPlugin
            {
            get
                {
                return _IPlugin;
                }
            // Any assignment marks the type as created, even when the value is null.
            set
                {
                _IPlugin = value;
                IsCreated = true;
                }
            }

        [ConfigurationProperty("Interface", IsRequired = true)]
        public string Interface
            {
            get { return (string)this["Interface"]; }
            set { this["Interface"] = value; }
            }

        [ConfigurationProperty("Type", IsRequired = true)]
        public string Type
            {
            get { return (string)this["Type"]; }
            set { this["Type"] = value; }
            }
        }
    }

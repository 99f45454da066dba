/*
 * Maps an application configuration section to a required collection of plugin groups, each with a
 * purpose, a threading mode and a comma-separated DLL list. LoadDlls resolves each DLL against the
 * execution directory and loads it either one after another on the calling thread or through a
 * thread pool sized to the list, then sends a status ping.
 */
using System;
using System.ComponentModel;
using System.Configuration;
using Alvovio.Diag.Framework;
using Alvovio.Help.ProgressCmds;

namespace Alvovio.Help.DC
{
  public class DcPluginsSection : ConfigurationSection
  {
    [ConfigurationProperty("DcPlugins", IsRequired = true)]
    public DcPlugins Plugins
    {
      get { return (DcPlugins)base["DcPlugins"]; }
      set { base["DcPlugins"] = value; }
    }
  }

  [ConfigurationCollection(typeof(DcPlugin), CollectionType=ConfigurationElementCollectionType.BasicMap)]
  public class DcPlugins : ConfigurationElementCollection
  {
    /// <summary>
    /// Empty: the collection element declares no attributes of its own, only DcPlugin children.
    /// </summary>
    private static readonly ConfigurationPropertyCollection _Properties;

    static DcPlugins()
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
      get { return "DcPlugin"; }
    }

    public DcPlugin this[int index]
    {
      get { return (DcPlugin)BaseGet(index); }
      set
      {
        // Setting an index replaces the element at that position rather than shifting the others.
        if (BaseGet(index) != null)
          BaseRemoveAt(index);
        BaseAdd(index, value);
      }
    }

    public new DcPlugin this[string name]
    {
      get { return (DcPlugin)BaseGet(name); }
    }

    protected override ConfigurationElement CreateNewElement()
    {
      return new DcPlugin();
    }

    protected override object GetElementKey(ConfigurationElement element)
    {
      // Elements are keyed by purpose, which is what the string indexer looks up.
      return ((DcPlugin)element).Purpose;
    }
  }

  public class DcPlugin : ConfigurationElement
  {
    [ConfigurationProperty("purpose", IsRequired = true)]
    public string Purpose
    {
      get { return (string)base["purpose"]; }
      set { base["purpose"] = value; }
    }

    public enum ThreadType
    {
      Single,
      Multi
    };
    [ConfigurationProperty("threading", IsRequired = true)]
    public ThreadType Threading
    {
      get { return (ThreadType)base["threading"]; }
      set { base["threading"] = value; }
    }

    /// <summary>
    /// Parsed from a comma-delimited attribute: "a.dll,b.dll" gives two names, each combined with
    /// ExecutionDir before loading.
    /// </summary>
    [ConfigurationProperty("dlls", IsRequired = true)]
    [TypeConverter(typeof(System.Configuration.CommaDelimitedStringCollectionConverter))]
    public CommaDelimitedStringCollection Dlls
    {
      get { return (CommaDelimitedStringCollection)base["dlls"]; }
      set { base["dlls"] = value; }
    }

    public void LoadDlls(ProgressReport progressReport, bool isNewSdbCreated)
    {
      // A freshly created SDB runs the plugins' Init method; an existing one runs InitRelaunch.
      string methodName = isNewSdbCreated ? "Init" : "InitRelaunch";

      // Single leaves the pool null, which selects the sequential path below.
      SymThreadPool tp = (Threading == ThreadType.Multi ? new SymThreadPool(Dlls.Count) : null);
      foreach(string dllName in Dlls)
      {
        string dllPathName = System.IO.Path.Combine(UiProperties.Current.ExecutionDir, dllName);
        Plugin<IPlugin> plugin = new Plugin<IPlugin>(dllPathName, methodName, progressReport);

        if(tp == null)
          plugin.Load();
        else
          tp.Begin(new SymThreadPool.WorkFunction(plugin.Load));
      }
      if(tp != null)
        tp.Wait(-1);

      ProductStatusPings.Current.Send();
    }
  }
}

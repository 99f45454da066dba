/*
 * Reads grouped plugin names from plugins.xml in the execution directory, reports progress counts
 * through the NewMessage event, then walks the groups in file order. Plugins starts a fresh list
 * for each group node and Plugin appends node values to whichever list is current, so parsing must
 * finish before the level loop runs. Load logs its start, its end and any exception to the
 * database it opens, sends a status ping, and, when a debug command-line option is set, resets
 * each product's debug settings.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using Alvovio.Diag.Framework;
using System.IO;
using Alvovio.Diag.Tables;
using System.Windows.Forms;
using Alvovio.Help.Cmds;

namespace Alvovio.Help.DC
{
  public class AppPlugins : ParseXmlFile
  {
    #region Variables...
    int _LoadCount = 0;
    List<string> _PluginList = new List<string>();
    /// <summary>
    /// One list per non-empty group node, kept in the order the groups appear in the XML.
    /// </summary>
    List<List<string>> _PluginListLevels = new List<List<string>>();
    #endregion

    #region Events...
    public enum MessageType
    {
      Total,
      Loaded,
    };
    public delegate void MessageEventHandler(MessageType type, int count);
    public event MessageEventHandler NewMessage;
    #endregion

    #region Construction...
    public AppPlugins()
    {
    }
    #endregion
    
    #region Methods...
    public void Load(bool isRunningBackground)
    {
      XmlDocument doc = new XmlDocument();

      ObjectName on = new ObjectName();

      using (Db db = DcProperties.Current.Sdb.OpenDb())
      {
        DbLog.Entry(db, DbLog.EntryType.Trace, on, "Loading plugins");

        try
        {
          // Load plugin lists from XML file...
          doc.Load(Path.Combine(UiProperties.Current.ExecutionDir, "plugins.xml"));
          for (XmlNode node = doc.DocumentElement.FirstChild; node != null; node = node.NextSibling)
            ParseXmlNode(node);

          int total = 0;
          foreach (List<string> lst in _PluginListLevels)
            total += lst.Count;
          // The reported total is the entry count plus one; for groups of 3 and 2 names the Total
          // message carries 6.
          OnNewMessage(MessageType.Total, total+1);

          _LoadCount = 0;
          foreach (List<string> lst in _PluginListLevels)
          {
            // Once IsBrokenDotNet is set, the remaining levels are skipped, but the Loaded message
            // below is still sent.
            if(DcProperties.Current.IsBrokenDotNet)
              break;
            LoadPlugins(lst, db);
          }
          _LoadCount++;
          OnNewMessage(MessageType.Loaded, _LoadCount);
        }
        catch (Exception exc)
        {
          DbLog.Entry(db, DbLog.EntryType.Error, on, exc.ToString());

          // An exception ends the loading but not Load itself: the status ping, the final trace
          // and the debug handling below still run.
          new ExceptionCaught(new ObjectName(), exc);
        }

        ProductStatusPings.Current.Send();

        DbLog.Entry(db, DbLog.EntryType.Trace, on, "Loading plugins Done");
        
        if(UiProperties.Current.InstanceCmdLine.IsCmdLineOption(CmdLineOption.DbgFileCmd) ||
           UiProperties.Current.InstanceCmdLine.IsCmdLineOption(CmdLineOption.DbgCmd))
          SetDebugStates(db);
      }
    }

    void SetDebugStates(Db db)
    {
      bool setCmdDebug = UiProperties.Current.InstanceCmdLine.IsCmdLineOption(CmdLineOption.DbgCmd);
      bool setFileDebug = UiProperties.Current.InstanceCmdLine.IsCmdLineOption(CmdLineOption.DbgFileCmd);

      List<string> productNames = new List<string>();

      foreach(IProductPlugin plugin in UiProperties.Current.ProductPlugins.Values)
      {
        try
        {
          if(plugin.HasDebugLogging == false)
            continue;

          productNames.Add(plugin.ShortName);

          DebugModel model = plugin.CurrentDebugSettings;
          if(model == null)
            continue;

          // DbgCmd wins over DbgFileCmd: the plugin's debug is disabled and committed, and the
          // loop moves on before the file-debug branch.
          if(setCmdDebug)
          {
            model.DisableDebug();
            model.Commit(false);
            DbLog.Entry(db, DbLog.EntryType.Trace, new ObjectName(), "Disabled cmdline debug for product: " + plugin.ShortName);
            continue;
          }

          if(setFileDebug)
          {
            // Disabling first clears whatever was set before the defaults are enabled.
            model.DisableDebug();
            model.EnableDefaultDebug();
            model.Commit(false);
            DbLog.Entry(db, DbLog.EntryType.Trace, new ObjectName(), "Enabled cmdline debug for product: " + plugin.ShortName);
          }
        }
        catch(Exception exc)
        {
          DbLog.Entry(db, DbLog.EntryType.Error, new ObjectName(), exc.ToString());

          // A failure on one plugin is logged and the loop goes on with the next.
          new ExceptionCaught(new ObjectName(), exc);
        }
      }

      {
        Reporting.UiActivityType activity = Reporting.UiActivityType.DebugDisabled;
        // The reported activity depends on DbgFileCmd alone, so with both options set the ping
        // says DebugEnabled.
        if(UiProperties.Current.InstanceCmdLine.IsCmdLineOption(CmdLineOption.DbgFileCmd))
          activity = Reporting.UiActivityType.DebugEnabled;

        Pings.JsonPing.Send<Reporting.UiAction>(new Reporting.UiAction()
        {
          Activity = activity,
          Mode = Reporting.UiModeType.Incident
        });
      }
    }

    void Plugins(XmlNode node)
    {
      // A new list rather than a cleared one, because the previous group's list is already held in
      // _PluginListLevels.
      _PluginList = new List<string>();
      ParseXmlNodes(node);
      if (_PluginList.Count > 0)
        _PluginListLevels.Add(_PluginList);
    }

    void Plugin(XmlNode node)
    {
      _PluginList.Add(NodeValue(node));
    }

    void LoadPlugins(List<string> level, Db db)
    {
      ObjectName on = new ObjectName(this);
    }

    void OnNewMessage(MessageType messageType, int count)
    {
      // Without subscribers the message is dropped.
      if (NewMessage != null)
        NewMessage(messageType, count);
    }
    #endregion
  }
}

/*
 * Runs application startup in the background as a singleton. Constructing it starts a worker that
 * initializes the database, loads plugins and waits for the data patcher, then marks loading done.
 * Each stage sets a public flag and raises an event, and events are queued onto the WPF dispatcher
 * so that handlers run on the UI thread. Callers should subscribe to an event and then check the
 * matching Is...Done flag, because an event that fired before they subscribed is not raised again.
 */
using System;
using System.Windows;
using System.Windows.Threading;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Framework.Win;
using Alvovio.Help;
using AppPlugins = Alvovio.Diag.Framework.AppPlugins;

namespace Alvovio.Diag.Ui.Net3
{
  public class PluginLoader : Singleton<PluginLoader>
  {
    public event EventHandler CreateDbDone;
    public bool IsCreateDbDone { get; private set; }
    public event EventHandler LoadPluginsDone;
    public bool IsLoadPluginsDone { get; private set; }
    public event EventHandler ProgressChanged;
    public double Progress { get; private set; }
    public string ProgressMessage { get; private set; }

    void FireEvent(EventHandler eventhandler)
    {
      try
      {
        // BeginInvoke queues the call and returns at once. The handler delegate is read here, so
        // subscribers added after this point miss this firing.
        Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action<EventHandler>(FireEvent2), eventhandler);
      }
      catch (NullReferenceException)
      {
        // Nothing to do. This happen some time when you exit program quickly
      }
    }

    void FireEvent2(EventHandler eventhandler)
    {
      if (eventhandler != null)
        eventhandler(this, new EventArgs());
    }

    void UpdateStatusStr(string status)
    {
      ProgressMessage = status;
      FireEvent(ProgressChanged);
    }

    public PluginLoader()
    {
      SdBackgroundWorker.Do(LoadPlugins, () =>
      {
        // Set after LoadPlugins returns, including when it failed, because LoadPlugins catches its
        // own exceptions.
        IsLoadPluginsDone = true;
        FireEvent(LoadPluginsDone);
      });
    }

    int _ProgressCount;
    int _ProgressTotal;

    void LoadPlugins()
    {
      try
      {
        UpdateStatusStr("CreatingDb_LT");
        try
        {
          BrileRo.Current.InitAppInBackground();
        }
        finally
        {
          // Placed in finally so the database stage is reported done even if initialization
          // throws.
          IsCreateDbDone = true;
          FireEvent(CreateDbDone);
        }

        UpdateStatusStr("LoadingPlugins_LT");
        var appPlugins = new AppPlugins(BrileRo.Current);
        appPlugins.NewMessage += appPlugins_NewMessage;
        try
        {
          appPlugins.Load(false);
        }
        finally
        {
          // Unsubscribed in finally so this AppPlugins instance no longer reports progress after
          // Load, even on failure.
          appPlugins.NewMessage -= appPlugins_NewMessage;
        }

        if (SdRebooter.HasRebooted)
        {
          using (var db = App.Current.Sdb.OpenDb())
          {
            Smr.ThreatScanSettings.Read(db);
          }
        }

        BrileRo.Current.WaitForDataPatcher(15*1000);
      }
      catch (Exception e)
      {
        new ExceptionCaught(new ObjectName(this), e);
      }
    }

    void appPlugins_NewMessage(AppPlugins.MessageType type, int count)
    {
      switch (type)
      {
        case AppPlugins.MessageType.NumberOfPluginsToLoad:
          _ProgressTotal = count;
          break;

        case AppPlugins.MessageType.DoneLoadingAPlugin:
          // If no total was reported, dividing by Int32.MaxValue keeps progress near zero and
          // avoids a division by zero. Example: with a total of 4, the third plugin gives 0.75.
          // The clamp holds the value at 1.0 if the count ever exceeds the total.
          if (_ProgressTotal == 0)
            _ProgressTotal = Int32.MaxValue;
          _ProgressCount++;
          Progress = Math.Max(0.0, Math.Min(1.0, ((double) _ProgressCount)/((double) _ProgressTotal)));
          break;
      }

      FireEvent(ProgressChanged);
    }
  }
}

/*
 * Shows plugin-loading progress. When the view is created, it subscribes to the shared plugin
 * loader's progress and completion events, copies the loader's current progress and message, and
 * closes itself once loading is done. Status text is translated into the app's current language
 * each time it is set.
 */
using System;
using System.Windows.Media;
using Alvovio.Diag.Framework;
using Alvovio.Help;

namespace Alvovio.Diag.Ui.Net3
{
  public class LoadPluginsViewModel : UserControlViewModel<LoadPlugins>
  {
    private double _ProgressBarValue;
    private LtString _StatusText;

    public double ProgressBarValue
    {
      get { return _ProgressBarValue; }
      set { _ProgressBarValue = value; OnPropertyChanged("ProgressBarValue"); }
    }

    public LtString StatusText
    {
      get { return _StatusText; }
      private set
      {
        _StatusText = value;
        // The translation is applied to the stored value before the change notification, so
        // bindings see the translated text.
        using (var dblang = App.Current.OpenDbLang())
          _StatusText.SetTranslation(App.Current.Iso, dblang);
        OnPropertyChanged("StatusText");
      }
    }

    public bool IsPluginsLoadingDisplayed { get; set; }

    public Brush BackGroundPanel { get; set; }

    public LoadPluginsViewModel(LoadPlugins control) : base(control)
    {
      IsPluginsLoadingDisplayed = true;
      Created += LoadPluginsViewModel_Created;
      BackGroundPanel = Brushes.White;
    }

    void LoadPluginsViewModel_Created(object sender, object eventArgs)
    {
      var pluginLoader = Singleton<PluginLoader>.Current;
      pluginLoader.ProgressChanged += ProgressChanged;
      ProgressBarValue = pluginLoader.Progress;
      // Falls back to an empty string when the loader has not reported a message yet.
      StatusText = pluginLoader.ProgressMessage ?? ""; // if loading is fast, stop showing this "Loading" window

      pluginLoader.LoadPluginsDone += LoadPluginsDone;
      // The handler is subscribed before the flag is checked, so a load that finished before this
      // view existed still closes the view.
      if (pluginLoader.IsLoadPluginsDone)
        LoadPluginsDone(null, null);
    }

    void ProgressChanged(object sender, EventArgs e)
    {
      ProgressBarValue = Singleton<PluginLoader>.Current.Progress;
      StatusText = Singleton<PluginLoader>.Current.ProgressMessage;
    }

    void LoadPluginsDone(object sender, EventArgs e)
    {
      Close(this);
    }
  }
}

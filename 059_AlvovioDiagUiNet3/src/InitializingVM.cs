using System;
using Alvovio.Diag.Framework;
using Alvovio.Help;
using AppPlugins = Alvovio.Diag.Framework.AppPlugins;

namespace Alvovio.Diag.Ui.Net3
{
  public class InitializingVM : UserControlViewModel<Initializing>
  {
    private bool _IsChoiceUiDisplayed;
    private LoadType _LoadType;
    private ProductBrand _InstalledBrands;
    private bool _LoadDone;

    public bool IsChoiceUiDisplayed
    {
      get { return _IsChoiceUiDisplayed; }
      set { _IsChoiceUiDisplayed = value; OnPropertyChanged("IsChoiceUiDisplayed"); }
    }

    [Flags]
    public enum LoadType
    {
      CreateDb = 0x01,
      LoadPlugins = 0x02,
    }

    /// <summary>
    /// Choosing a brand hides the chooser and only then waits for loading, so the screen closes
    /// after the choice.
    /// </summary>
    internal void OnBrandClicked(ProductBrand brand)
    {
      UiProperties.Current.UiProductDisplayMode = brand;
      IsChoiceUiDisplayed = false;
      HookPluginLoaderEvents();
    }

    public InitializingVM(LoadType loadType)
    {
      _LoadType = loadType;
      Created += ViewCreated;
    }

    private void ViewCreated(object sender, object eventArgs)
    {
      // Touching Current forces the PluginLoader singleton to exist, which starts background
      // loading immediately.
      var _ = Singleton<PluginLoader>.Current;

      if (App.Current.IsSilentMode)
      {
        HookPluginLoaderEvents(); // if silent mode, proceed as the current app
        return;
      }

      // Preload runs off the UI thread; PreloadDone runs when it finishes.
      SdBackgroundWorker.Do(() => // does not update the UI so can run in the background
      {
        // also run for "one" UI to discover what brands are installed
        var appPlugins = new AppPlugins(BrileRo.Current);
        appPlugins.Preload();
        // Stored but only read here, so the brand shown after preload is always Alvovio.
        _InstalledBrands = appPlugins.InstalledBrands;
      }, PreloadDone);
    }

    void PreloadDone ()
    {
      UiProperties.Current.UiProductDisplayMode = ProductBrand.Alvovio;

      HookPluginLoaderEvents();
    }

    void LoadDone(object sender, EventArgs e)
    {
      // LoadDone can arrive twice, from the event and from the already-done check, so the flag
      // keeps Close to one call.
      if (_LoadDone) return; // ensure this is only done once
      _LoadDone = true;
      Close(this);
    }

    void HookPluginLoaderEvents()
    {
      var pluginLoader = Singleton<PluginLoader>.Current;
      // With both flags set, waiting on plugin loading covers database creation too, since it
      // finishes first; a zero or unknown value closes at once.
      switch (_LoadType)
      {
        case LoadType.CreateDb:
          // Subscribe before checking the done flag so a completion between the two is not missed.
          pluginLoader.CreateDbDone += LoadDone;
          if (pluginLoader.IsCreateDbDone)
            LoadDone(null, null);
          break;

        case LoadType.LoadPlugins:
        case LoadType.CreateDb | LoadType.LoadPlugins:
          pluginLoader.LoadPluginsDone += LoadDone;
          if (pluginLoader.IsLoadPluginsDone)
            LoadDone(null, null);
          break;

        default:
          LoadDone(null, null);
          break;
      }
    }
  }
}

/*
 * Builds the language submenu. The static constructor creates one item per language code, and
 * every item uses SetLanguage as its click handler. InitMenuItems replaces each header with a
 * display name and checks the item that matches the current language, ignoring case.
 */
using Alvovio.Diag.Framework;
using System.Collections.Generic;
using System.IO.IsolatedStorage;
using System.Windows.Controls;

namespace Alvovio.Diag.Ui.Net3
{
  /// <summary>
  /// Lang sub menu
  /// </summary>
  class LangMenu : MenuHandler
  {
    static string[] m_languages = new[] { "EN", "DE", "ES", "FR", "IT", "PT", "JA", "ZH", "RU" };
    /// <summary>
    /// Static, so every LangMenu instance shares the same item list.
    /// </summary>
    static List<MenuItem> m_items = new List<MenuItem>();

    public override string Name
    {
      get { return "Lang"; }
    }

    static LangMenu()
    {
      foreach (var lang in m_languages)
        m_items.Add(new MenuHandler.MenuItem(lang, SetLanguage));
    }

    public override List<MenuItem> Items
    {
      get { return m_items; }
    }

    /// <summary>
    /// switch icons and state when clicked
    /// </summary>
    static void SetLanguage(WindowMenuItem item)
    {
      foreach (WindowMenuItem menu in item.ParentMenu.Items)
        menu.IsChecked = false;
      item.IsChecked = true;
      // Example: clicking the item named "FR" unchecks its siblings, checks it, and sets Iso to
      // "fr".
      Alvovio.Help.UiProperties.Current.Iso = item.Name.ToLower();

    }

    public override void InitMenuItems()
    {
      var langNames = new LangMenuNames();
      foreach (WindowMenuItem item in WindowMenuItem.Items)
      {
        var lang = Language.Strip(item.Name, Language.Type.Menu);
        item.Header = langNames.Find(lang);  // convert "en_DEMO" to "English - Demo"
        item.IsHeaderTranslated = true;
        if (lang.Equals(BrileRo.Current.Iso, System.StringComparison.OrdinalIgnoreCase))
          item.IsChecked = true;
        else
          item.IsChecked = false;
      }
    }
  }
}

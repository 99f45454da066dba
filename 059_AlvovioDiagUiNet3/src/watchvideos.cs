/*
 * Menu with two video entries. Each click sends a watch-videos UI ping, then opens a
 * knowledge-base link built from the entry's video id.
 */
using System.Collections.Generic;
using Alvovio.Diag.Framework;
using Alvovio.Help;
using Alvovio.Help.Pings;
using Alvovio.Help.Reporting;
using KbClickType = Alvovio.Diag.Reporting.KbClickType;

namespace Alvovio.Diag.Ui.Net3
{
  class WatchVideos : MenuHandler
  {
    public override string Name { get { return "WatchVideos"; } }
    /// <summary>
    /// Static list shared by all instances; both entries call WatchVideo, each with its own id.
    /// </summary>
    private static List<MenuItem> m_items = new List<MenuItem>()
    {
      new MenuItem("WatchVideoHealthCheck", 
      item => WatchVideo("brilero.video.reports")),
      new MenuItem("WatchVideoCollectData", 
      item => WatchVideo("brilero.video.collectdata")),
    };
    public override List<MenuItem> Items { get { return m_items; } }

    internal static void WatchVideo(string id)
    {
      JsonPing.Send(new UiAction {Activity = UiActivityType.WatchVideos, Mode = default(UiModeType)});
      new CedUrlClicked(CED.UrlForCed("kbclick", id), KbClickType.MenuClicked).Display();
    }
  }
}

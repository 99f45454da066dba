/*
 * Constructing this object sets its module to "FileOpened" and immediately sends the ping.
 */
using Alvovio.Diag.Ui;
using Alvovio.Help;
using Alvovio.Help.Globals;

namespace Alvovio.Diag.Ui {
  public class FileOpened : Ping {
    public FileOpened() {
      Module = "FileOpened";
      Send();
    }
  }
}

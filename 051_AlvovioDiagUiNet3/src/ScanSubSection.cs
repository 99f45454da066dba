/*
 * A titled, colored link in a scan section that remembers which menu button to open and which
 * sub-command to send. The three constructors chain, so each one also sets the fields of the
 * shorter ones. Clicked presses that button through the AppUi3 menu and passes ButtonSubCommand
 * wrapped in MenuButtonArgs.
 */
using Alvovio.Diag.Framework;
using Alvovio.Diag.Framework.Language;
using System.Windows.Media;
using static Alvovio.Diag.Ui.AppUi;

namespace Alvovio.Diag.Ui.Net3
{
   [Localize]
   public class ScanSubSection : NotifyPropertyChanged
   {
      public LtString SubSectionTitle { get; set; }
      public Button Button { get; set; }
      public string ButtonSubCommand { get; set; }
      public SolidColorBrush Color { get; set; }

      public ScanSubSection(Button button, string buttonSubCommand) : base()
      {
         Button = button;
         ButtonSubCommand = buttonSubCommand;
      }

      public ScanSubSection(Button button, string buttonSubCommand, string title) : this(button, buttonSubCommand)
      {
         SubSectionTitle = new LtString(title);
      }

      public ScanSubSection(Button button, string buttonSubCommand, string title, SolidColorBrush color) : this(button, buttonSubCommand, title)
      {
         Color = color;
      }

      public void Clicked()
      {
         (AppUi.Current as AppUi3).MenuButtons.OnButtonClick(Button.ToString(), false).OnSubCommand(this, new MenuButtonArgs(ButtonSubCommand));
      }
   }
}

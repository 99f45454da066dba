using System.Collections.Generic;
using System.Windows;
using Alvovio.Diag.Framework;
using Alvovio.Help;

namespace Alvovio.Diag.Ui.Net3
{
    /// <summary>Lists the debug actions that did not pass, translated, until the user closes it.</summary>
    public partial class DebugActionFailed : Window
    {
        public DebugActionFailed(List<LtString> failedActions)
        {
            InitializeComponent();
            Title = LtStringEx.Translate(UiNames.ThisApp);
            var texts = new List<string>();
            foreach (var action in failedActions)
                texts.Add(LtStringEx.Translate(action.Id));
            DataContext = new { OkStr = LtStringEx.Translate("Ok_LT"), FailedActions = texts };
        }

        private void Ok_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}

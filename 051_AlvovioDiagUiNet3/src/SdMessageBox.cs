/*
 * Static wrappers around MessageBox.Show. When the framework's SdMessageBox reports
 * IsDisplayedByConsole, they write the text to the console instead and return OK without waiting
 * for any input.
 */
using System.Text;
using System.Windows;
using Alvovio.Diag.Framework;

namespace Alvovio.Diag.Ui.Net3
{
    /// <summary>
    /// Display message box based on run context/localse
    /// </summary>
    public static class SdMessageBox
    {
        public static MessageBoxResult Show(string text)
        {
            return Alvovio.Diag.Framework.SdMessageBox.IsDisplayedByConsole ? WriteLine(text) : MessageBox.Show(text);
        }

        public static MessageBoxResult Show(string text, string caption)
        {
            // In console mode the caption is printed on the line before the text. The button and
            // icon arguments are ignored.
            return  Alvovio.Diag.Framework.SdMessageBox.IsDisplayedByConsole ? WriteLine(caption, text) : MessageBox.Show(text, caption);
        }

        public static MessageBoxResult Show(string text, string caption, MessageBoxButton buttons)
        {
            return Alvovio.Diag.Framework.SdMessageBox.IsDisplayedByConsole ? WriteLine(caption, text) : MessageBox.Show(text, caption, buttons);
        }

        public static MessageBoxResult Show(string text, string caption, MessageBoxButton buttons, MessageBoxImage icon)
        {
            return Alvovio.Diag.Framework.SdMessageBox.IsDisplayedByConsole ? WriteLine(caption, text) : MessageBox.Show(text, caption, buttons, icon);
        }

        /// <summary>
        /// Each string gets its own line ending, and a single Console.Write outputs them together.
        /// It always returns OK, so a caller asking Yes/No in console mode receives OK.
        /// </summary>
        private static MessageBoxResult WriteLine(params string[] texts)
        {
            var sb = new StringBuilder();
            foreach (var text in texts)
            {
                sb.AppendLine(text);
            }
            global::System.Console.Write(sb.ToString());

            return MessageBoxResult.OK;
        }
    }
}

/*
 * Sends message-box calls either to a Windows Forms dialog or, when IsDisplayedByConsole is set,
 * to standard output, so the same calls work with or without a desktop. In console mode the
 * caption, when one is given, is written on its own line before the text. The buttons and icon are
 * dropped, and OK is returned without waiting for input.
 */
using System;
using System.Windows.Forms;

namespace Alvovio.Diag.Framework
{
    public static class SdMessageBox
    {
        /// <summary>
        /// This is static and shared by every caller, and each Show call reads it again at the time
        /// of the call.
        /// </summary>
        public static bool IsDisplayedByConsole
        {
            get;
            set;
        }
        public static DialogResult Show(string text)
        {
            if (IsDisplayedByConsole)
                return WriteLine(text);

            return MessageBox.Show(text);
        }

        public static DialogResult Show(string text, string caption)
        {
            if (IsDisplayedByConsole)
                return WriteLine(caption, text);

            return MessageBox.Show(text, caption);
        }

        public static DialogResult Show(string text, string caption, MessageBoxButtons buttons)
        {
            if (IsDisplayedByConsole)
                return WriteLine(caption, text);

            return MessageBox.Show(text, caption, buttons);
        }

        public static DialogResult Show(string text, string caption, MessageBoxButtons buttons, MessageBoxIcon icon)
        {
            if (IsDisplayedByConsole)
                return WriteLine(caption, text);
            return MessageBox.Show(text, caption, buttons, icon);
        }

        static private DialogResult WriteLine(params string[] texts)
        {
            var toWrite = new System.Text.StringBuilder();
            foreach (string text in texts)
            {
                toWrite.AppendLine(text);
            }

            Console.Write(toWrite.ToString());
            return DialogResult.OK;
        }
    }
}

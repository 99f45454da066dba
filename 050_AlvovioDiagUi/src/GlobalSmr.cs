/*
 * Gives the history folder path: the constant folder name under the user's local application data
 * folder.
 */
using System;
using System.IO;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Framework.Win.SMR;

namespace Alvovio.Diag.Ui
{
    public class GlobalSmr  {
        public const string SpeFolder = "Alvovio Power Eraser";
        public static string GetSpeHistoryFolder() {
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), SpeFolder);
        }
    }
}

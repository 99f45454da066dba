/*
 * Builds a localized display title for a restore file by taking fields from its
 * underscore-separated file name.
 */
using Alvovio.Diag.Framework;
using Alvovio.Help;
using System;
using System.Collections.Generic;
using System.IO;

namespace Alvovio.Diag.Ui
{
    public class RestoreFile
    {
        public string FileName { get; set; }
        public string Title { get; set; }
        
        public RestoreFile(string fileName)
        {
            FileName = fileName;
            SetTitle();
        }

        void SetTitle()
        {
            // The name needs at least eight underscore-separated parts, or split[7] throws. Part 7
            // loses its first character, so "R_1_2_3_4_5_6_X7.bak" passes "1" to "6" and "7".
            var split = Path.GetFileNameWithoutExtension(FileName).Split('_');
            Title = LtStringEx.Translate(LtString.Format("RestoreFile_Removed_LT", split[1], split[2], split[3], split[4], split[5], split[6], split[7].Remove(0, 1)));
        }
    }
}

/*
 * Shows a report status in a grid as a square icon and as translated text. The icon size sets
 * Width and Height together, and IconName is built from the status and that size.
 */
#region

using System;
using System.Drawing;
using Alvovio.Diag.Tables;

#endregion

namespace Alvovio.Diag.Framework.Grid
{
    [Serializable]
    public class StatusCell : Cell
    {
        /// <summary>
        /// Pixel counts used both as the width and height and as the suffix of some icon names.
        /// </summary>
        public enum SizeType
        {
            Sizteen = 16,

            TwentyFour = 24
        }

        public SdRptTbl.StatusType Status { get; set; }

        public Thickness Margin { get; set; }

        public SizeType Size { get; set; }

        public int Width { get; set; }

        public int Height { get; set; }


        /// <summary>
        /// Ok, Error and Warning always use the 48 suffix whatever Size is, so Warning gives
        /// "Warning48". NoData gives "Unknown48". The combined Error|Warning and every other value
        /// take the status's string form followed by the numeric Size, ending in 24 by default.
        /// </summary>
        public string IconName
        {
            get
            {
                switch (Status)
                {
                    case SdRptTbl.StatusType.Ok:
                    case SdRptTbl.StatusType.Error:
                    case SdRptTbl.StatusType.Warning:
                        return string.Format("{0}48", Status);
                    case SdRptTbl.StatusType.NoData:
                        return "Unknown48";
                    case SdRptTbl.StatusType.Error  | SdRptTbl.StatusType.Warning:
                    {
                        return string.Format("{0}{1}", Status, (int)Size);    
                    }
                }
                return string.Format("{0}{1}", Status, (int)Size);    
            }
        }


        public StatusCell()
        {
            // Defaults to 24 so Width and Height are set even when only a status is given.
            SetIconSize(SizeType.TwentyFour);
        }

        public StatusCell(SdRptTbl.StatusType status)
            : this()
        {
            Status = status;
        }

        public StatusCell(SdRptTbl.StatusType status, SizeType size):this()
        {
            Status = status;
            // Runs after this() has set 24, replacing it with the requested size.
            SetIconSize(size);
        }

        public StatusCell(SdRptTbl.StatusType status, Thickness margin)
            : this()
        {
            Status = status;
            // Margin is set only here; the other constructors leave it null.
            Margin = margin;
        }

        /// <summary>
        /// Keeps Size, Width and Height in step. Assigning Size directly would leave Width and
        /// Height stale.
        /// </summary>
        public void SetIconSize(SizeType size)
        {
            Size = size;
            Width = (int) size;
            Height = (int) size;
        }

        public override string GetCellText(DbLang local, DbLang sdb, ITranslate translate)
        {
            // Translates the status through LtString into the sdb language; the local language is
            // not used.
            return translate.TranslateString(LtString.Format(Status), sdb);
        }
    }
}

/*
 * EVForSupportViewModel assigns its localized label keys and runs UpdateIsoText. It then selects
 * every archive type flag, adding IMAP and showing its control only when the caller passes true.
 * ArchiveTypeConverter turns a flags value into a bool for the single flag given as its converter
 * parameter. On conversion back, it flips that flag in the last value it converted.
 */
using System;
using System.Windows.Data;
using Alvovio.Diag.Ui.Net3;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Framework.Language;
using System.Globalization;
using System.Windows;

namespace Alvovio.Diag.Products
{

    [Localize]
    public class EVForSupportViewModel : UserControlViewModel<EVForSupport>
    {
        #region Local properties
        public EVArchiveType ArchiveType { get; set; }

        public LtString LtExchange { get; set; }
        public LtString LtFSA { get; set; }
        public LtString LtLotus { get; set; }
        public LtString LtSharept { get; set; }
        public LtString LtPST { get; set; }
        public LtString LtIndexing { get; set; }
        public LtString LtIMAP { get; set; }
        public Visibility IMAPVisibility { get; set; }

        public LtString TitleEventDays { get; set; }
        public LtString TitleEventDaysEnd { get; set; }
        public LtString EventDayToolTip { get; set; }
        #endregion

        #region Constructor
        //**Constructor for Forsuport to enable the advanced options for EV 11.0 and above only**
        public EVForSupportViewModel(Boolean ShowIMAP)
        {
            LtExchange = "ExchangeArch_LT";
            LtFSA = "FSAArch_LT";
            LtLotus = "LotusArch_LT";
            LtSharept = "SharePointArch_LT";
            LtPST = "PSTFileArch_LT";
            LtIndexing = "Indexing_LT";
            LtIMAP = "IMAP";
            TitleEventDays = "TitleEventDays_LT";
            EventDayToolTip = "EventDayToolTip_LT";
            TitleEventDaysEnd = "TitleEventDaysEND_LT";

            // Runs after every label key is assigned and before the archive flags and IMAP
            // visibility are set.
            UpdateIsoText();

            // All six non-IMAP archive types start selected.
            ArchiveType = EVArchiveType.Exch | EVArchiveType.FSA | EVArchiveType.Lotus | 
                EVArchiveType.SharePoint | EVArchiveType.PST | EVArchiveType.Indexing;

            
            if (ShowIMAP)
            {
                ArchiveType |= EVArchiveType.IMAP;
                IMAPVisibility = Visibility.Visible;
            }
            else
            {
                IMAPVisibility = Visibility.Collapsed;
            }
        }

        #endregion
    }

    public class ArchiveTypeConverter : IValueConverter
    {
        /// <summary>
        /// Holds the last value passed to Convert, and ConvertBack edits this stored value. Every
        /// binding that shares one converter instance also shares this field.
        /// </summary>
        private EVArchiveType target;

        public ArchiveTypeConverter()
            : base()
        {
        }

        public Object Convert(Object value, Type targetType, Object parameter, CultureInfo culture)
        {
            EVArchiveType reference = (EVArchiveType)parameter;
            target = (EVArchiveType)value;

            // Returns true when the parameter's flag is set: for parameter FSA and value Exch|FSA,
            // the AND is FSA, which is non-zero, so the result is true.
            return (reference & target) != 0;
        }
        public Object ConvertBack(Object value, Type targetType, Object parameter, CultureInfo culture)
        {
            // The XOR toggles the parameter's flag in the stored value and ignores the incoming
            // bool: target Exch|FSA with parameter FSA becomes Exch.
            target ^= (EVArchiveType)parameter;
            return target;
        }
    }
}

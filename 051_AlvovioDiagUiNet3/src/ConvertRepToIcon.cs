using System;
using Alvovio.Diag.Tables;

namespace Alvovio.Diag.Ui.Net3
{
    /// <summary>
    /// Converts reporter result values for consumption by XAML Ui images.
    /// </summary>
    public class ConvertRepToIcon
    {
        /// <summary>
        /// Returns the image path for the icon located in the SdUi3 Images directory.
        /// </summary>
        /// <param name="rep"></param>
        /// <returns></returns>
        public static string Convert(SmrRepTbl.RepType rep)
        {
            // The short overload always asks for 24-pixel icons.
            return Convert(rep, IconSize.Size24);
        }

        /// <summary>
        /// Returns the image path for the icon located in the SdUi3 Images directory.
        /// </summary>
        /// <param name="rep"></param>
        /// <param name="size"></param>
        /// <returns></returns>
        public static string Convert(SmrRepTbl.RepType rep, IconSize size)
        {
            // The size argument is not used; every case returns the 48-pixel image path.
            switch (rep)
            {
                case SmrRepTbl.RepType.ERROR:
                    return "/SharedUi3;component/Images/Error48.png";
                case SmrRepTbl.RepType.WARNING:
                    return "/SharedUi3;component/Images/Warning48.png";
                // UNAVAILABLE shares the OK icon, so it shows the same as a clean result.
                case SmrRepTbl.RepType.OK:
                case SmrRepTbl.RepType.UNAVAILABLE:
                    return "/SharedUi3;component/Images/Ok48.png";

                // Any unlisted reporter value shows the unknown icon.
                default:
                    return "/SharedUi3;component/Images/Unknown48.png";
            }
        }
    }
}

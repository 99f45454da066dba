using System.Collections.Generic;
using Alvovio.Diag.Tables;

namespace Alvovio.Diag.Framework {
    /// <summary>
    /// Title to use for a given report status
    /// </summary>
    public class TitleForRpt {

        /// <summary>
        /// ISO Title 
        /// </summary>
        public string IsoTitle {
            get; set;
        }

        /// <summary>
        /// Status associated with this title
        /// </summary>
        public SdRptTbl.StatusType Status {
            get; set;
        }

        /// <summary>
        /// Find the title in the list given the Status
        /// </summary>
        /// <param name="titleList"></param>
        /// <param name="status"></param>
        /// <returns></returns>
        static public string FindTitle(List<TitleForRpt> titleList, SdRptTbl.StatusType status) {
            // The first entry with the status wins, so a duplicate status entry later in the list
            // is ignored.
            foreach (var item in titleList) {
                if (item.Status == status) {
                    return item.IsoTitle;
                }
            }
            // When no entry matches, or the list is empty, the result is an empty string rather
            // than null, so callers need no null check.
            return "";
        }
    }
}

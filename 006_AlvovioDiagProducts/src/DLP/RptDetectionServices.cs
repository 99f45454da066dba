/*
 * Reports whether the detection services are running by passing the platform-specific service list
 * to the RptServices base. The title's localization key is chosen from the resulting status.
 */
using System.Collections.Generic;
using Alvovio.Diag.Database;

namespace Alvovio.Diag.Products.DLP {
    public class RptDetectionServices : RptServices {
        const string TitleStr = "Are the Data Loss Detection services running?";

        public override string TitleForReporting {
            get { return TitleStr; }
        }

        public RptDetectionServices()
            : base(new DetectionServices().List) {
            SetCategory = ProdScan.CategoryType.Daemons;
            Name = "RptDetectionServices";
            SetShortName = "Detection";
            LTPrefix = "RptDetectionServices";
        }

        public override string Title {
            get {
                // Any status other than Ok, including a warning, selects the error title key.
                if (Status != Tables.SdRptTbl.StatusType.Ok) {
                    return "RptDetectionServices_Title_Error_LT";
                }
                return "RptDetectionServices_Title_Ok_LT";
            }
        }
    }
}

/*
 * Reports whether the console's services are running. It builds on the shared services reporter,
 * which gets the console service set for this system, and the constructor sets the category, the
 * localization prefix, the names and one knowledge-base entry. Title and overview text come from
 * BuildPluginLT, using a suffix and a product-name key that depends on the major release.
 */
using System;
using Alvovio.Diag.Database;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Products;
using Alvovio.Diag.Tables;
using L = Alvovio.Diag.Framework.LtString;

namespace Alvovio.Diag.Products
{
    public class RHC_ConsoleServices : RptServices
    {
        #region Overrides for reporters

        public override string TitleForReporting
        {
            get
            {
                return "Are Endpoint Protection Console Services running correctly?";
            }
        }

        public string ProductNameLTID
        {
            get
            {
                // Every release other than SEP_12_0 uses the SEPM product-name key, and only 12.0
                // uses the SPC key.
                if (EPConsole.Local.MajorRelease != EPConsole.MajorRelease.SEP_12_0)
                    return "EPConsole_SEPM_LT";
                return "EPConsole_SPC_LT";
            }
        }

        public override string Title
        {
            get
            {
				// Error and Ok have their own title keys. Warning, Unknown and any other status
				// fall back to the plain "Title" key.
				switch (Status)
				{
					case SdRptTbl.StatusType.Error:
						return BuildPluginLT("Title_Error", ProductNameLTID);
					case SdRptTbl.StatusType.Ok:
						return BuildPluginLT("Title_Ok", ProductNameLTID);
				}
				return BuildPluginLT("Title", ProductNameLTID);
            }
        }

        public override string Overview
        {
            get
            {
                return BuildPluginLT("Overview", ProductNameLTID);
            }
        }

        #endregion

        #region Constructors

        public RHC_ConsoleServices() : base(EPConsoleServices.ForThisSystem )
        {
            SetCategory = ProdScan.CategoryType.Config;
            LTPrefix = "EPConsole_Report_ConsoleServices";
            SetShortName = "EPConsole";
            Name = "RHC_ConsoleServices";
            AddKb("EPConsole_Report_ConsoleServices_KBTitle_LT", 0,
                "Are the Alvovio Endpoint Protection drivers loaded and services running?",
                "TECH92415");
        }
        #endregion
    }
}

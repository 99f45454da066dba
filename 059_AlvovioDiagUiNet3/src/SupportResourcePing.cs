/*
 * Turns a dotted support-resource link into a UI action JSON ping. The second part of the link
 * gives the activity. For FAQ and instruction-panel activities, a third part names the product,
 * and "All" is used when that part is missing. The product is renamed if needed, looked up in the
 * database and sent with the session id; unknown products and "All" send an empty list. Any
 * failure is logged and reported rather than thrown.
 */
using System;
using System.Collections.Generic;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Reporting;
using Alvovio.Diag.Tables;
using Alvovio.Help;
using Alvovio.Help.Pings;
using Alvovio.Help.UI;

namespace Alvovio.Diag.Ui.Net3
{
    class SupportResourcePing
    {
        const string AllStr = "All";
        static internal void Send(string link)
        {
            try
            {               
                DebugLog.Current.WriteAlways(DebugLog.EntryType.UI, "SendUiResourceActionPing Link = " + link);
                // For example, a link "A.B.C" splits into A, B and C: B is converted to the
                // activity, and for the product activities C names the product. A link without a
                // dot throws at parts[1] and ends in the catch below.
                string[] parts = link.Split('.');
                UiActivityType activityType = SdConvert.GetEnumItem<UiActivityType>(parts[1]);
                DebugLog.Current.WriteAlways(DebugLog.EntryType.UI, "SendUiResourceActionPing activityType = " + Enum.GetName(typeof(UiActivityType), activityType));

                string product = string.Empty;
                if (activityType == UiActivityType.FaqsClicked || activityType == UiActivityType.FaqsViewed || activityType == UiActivityType.InstructionPanelOpened)
                {
                    product = (parts.Length == 2) ? AllStr : parts[2];
                    DebugLog.Current.WriteAlways(DebugLog.EntryType.UI, "SendUiResourceActionPing product = " + product);
                }

                JsonPing.Send<UiActionResource>(new UiActionResource
                {
                    Activity = activityType,
                    Mode = UiModeType.Advanced,
                    Products = GetReportingProduct(product),
                    Link = link                    
                });
            }
            catch(Exception ex)
            {
                DebugLog.Current.WriteAlways(DebugLog.EntryType.UI, "SendUiResourceActionPing exception = " + ex.Message);
                ex.ReportToAlvovio();
            }
        }

        static List<ProductShortName> GetReportingProduct(string shortname)
        {
            if (shortname == AllStr || string.IsNullOrEmpty(shortname))
            {
                return new List<ProductShortName>();
            }
            else
            {
                // Two short names are renamed before the lookup: DLP becomes EDPA and BE becomes
                // BE_RA.
                if (shortname == "DLP")
                    shortname = "EDPA";
                else if (shortname == "BE")
                    shortname = "BE_RA";
            }

            using (Db db = App.Current.Sdb.OpenDb())
            {
                // A NullReferenceException is reported and gives an empty list. Other exceptions
                // are swallowed, and they, like a null lookup result, also end in an empty list.
                try
                {
                    var prod = SdProd.Lookup(db, shortname);
                    if (prod != null)
                    {
                        var ps = new List<ProductShortName>();
                        ps.Add(new ProductShortName() 
                        { 
                            ShortName = prod.ShortName, 
                            SessionId = Globals.UserSdb.Current.Sdb.Settings.SessionId 
                        });
                        return ps;
                    }
                }
                catch(NullReferenceException nex)
                {
                    nex.ReportToAlvovio(string.Format("Ui2SupportResourceVM:GetReportingProduct product {0} not found in SdProd", shortname));
                    return new List<ProductShortName>();
                }
                catch { }
            }
            return new List<ProductShortName>();
        }       
    }
}

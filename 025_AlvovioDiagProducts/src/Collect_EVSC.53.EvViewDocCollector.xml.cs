/*
 * Loads the Outlook information XAML embedded in this assembly, stores it as a FlowDoc named
 * EVOutlookInfo, and registers a view for it under the EV Outlook info path, always returning
 * Successful.
 */
using System.Reflection;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Tables;
using Alvovio.Diag.Products;

namespace Alvovio.Diag.Products
{
    public class ScEVFlowDocViews : Collector
    {
        public override string ProgressOperation
        {
            get { return "ScEVFlowDocViews_LT"; }
        }

        public override SdCmdTbl.Status Run()
        {
            long id = new FlowDoc("EVOutlookInfo", SdResource.GetString(Assembly.GetExecutingAssembly(), "Alvovio.Diag.Products.Scripts.Information.INFO_Outlook.xaml"), new ObjectName()).Write(Db);
            // The id returned by writing the FlowDoc links the view to it, so the document must be
            // written first.
            new FlowDocView(new ObjectName(this), "DataByApplication_LT\\Alvovio_LT\\EV_LT\\OutlookInfo_LT", id).Write(Db);

            return SdCmdTbl.Status.Successful;
        }
    }
}

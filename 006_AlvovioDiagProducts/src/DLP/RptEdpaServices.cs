/*
 * Reports whether the EDPA drivers and services are running. It hands the base services report the
 * list built by EdpaServices and sets its category, short name and localized-string prefix.
 */
namespace Alvovio.Diag.Products.DLP
{
  public class RptEdpaServices : RptServices
  {
    private const string TitleStr = "Are the Data Loss Prevention Endpoint Prevent drivers and services running?";
    public override string TitleForReporting
    {
      get
      {
        return TitleStr;
      }
    }

    public RptEdpaServices()
      : base(new EdpaServices().List)
    {
      SetCategory = Database.ProdScan.CategoryType.Basic;
      Name = "RptEdpaServices";
      SetShortName = "EDPA";
      LTPrefix = "RptEdpaServices";
    }

    public override string Title
    {
      get
      {
        // Any status other than Ok selects the error title.
        return Status != Alvovio.Diag.Tables.SdRptTbl.StatusType.Ok ? "RptEdpaServices_Title_Error_LT" : "RptEdpaServices_Title_Ok_LT";
      }
    }
  }
}

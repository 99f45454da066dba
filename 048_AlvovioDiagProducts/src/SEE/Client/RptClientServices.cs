namespace Alvovio.Diag.Products.SEE.Client
{
    using System.Collections.Generic;
    using Database;
    using Framework;
    using Os;

    public class RptClientServices : RptServices
    {
        public RptClientServices()
            : base(ClientServices.List)
        {
            SetCategory = ProdScan.CategoryType.SdProductServices;
            Name = "RptSeeClientServices";
            SetShortName = SeeClient.ProductShortName;
            LTPrefix = "RptSeeClientServices";
        }

        private const string TitleStr = "Are the Endpoint Encryption drivers and services running?";
        public override string TitleForReporting
        {
            get { return TitleStr; }
        }

    }
}

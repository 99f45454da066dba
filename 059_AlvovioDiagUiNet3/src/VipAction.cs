namespace Alvovio.Diag.Ui.Net3
{
    /// <summary>
    /// Shown to the Consumer brand; a click opens the certificate test tool loaded from its own
    /// assembly.
    /// </summary>
    public class VipAction : ActionButtonVM
    {
        protected override bool IsReportDisplayed { get { return true; } }       

        public VipAction()
            : base("ValmebexCertTest_LT", "ValmebexCertTestDescription_LT")
        {
            Brand = Alvovio.Help.ProductBrand.Consumer;
        }

        public override void Clicked(string arg)
        {
            new ProductTool("ValmebexCertTest_LT", "ValmebexCertTestDescription_LT", "ValmebexUi3.dll", "Alvovio.Diag.Products.TestCertUi3VM", null).Display();
        }
    }
}

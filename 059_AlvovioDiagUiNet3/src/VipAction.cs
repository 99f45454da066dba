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

        /// <summary>
        /// A tool assembly that is missing (no part builds ValmebexUi3.dll) is reported to the user,
        /// as a menu entry's class that cannot be made is (Ui3MenuItem.RunAction), and the click
        /// does nothing more.
        /// </summary>
        public override void Clicked(string arg)
        {
            try
            {
                new ProductTool("ValmebexCertTest_LT", "ValmebexCertTestDescription_LT", "ValmebexUi3.dll", "Alvovio.Diag.Products.TestCertUi3VM", null).Display();
            }
            catch (System.Exception ex)
            {
                ex.ReportToUser();
            }
        }
    }
}

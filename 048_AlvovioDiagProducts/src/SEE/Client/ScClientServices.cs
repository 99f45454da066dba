namespace Alvovio.Diag.Products.SEE.Client
{
    using System.Collections.Generic;
    using Os;

    public class ScClientServices : ScProductServices
    {
        protected override List<ScService> Services
        {
            get { return ClientServices.List; }
        }
    }
}

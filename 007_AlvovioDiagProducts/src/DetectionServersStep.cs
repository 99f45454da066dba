/*
 * A scan wizard step titled with the detection servers text, holding one page that lists the
 * detection servers.
 */
using System.Xml.Serialization;
using Alvovio.Diag;
using Alvovio.Diag.Ui.Net3;


namespace Alvovio.Diag.Products
{
    public class DetectionServersStep : ScanStep
    {
        public DetectionServersStep(ScanOverlayVM dialog)
            : base(dialog)
        {
            Title = "DetectionServers_LT";
            AddPage(new DetectionServersVM(this));
        }
    }
}

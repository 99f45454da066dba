/*
 * Exposes a DisplayFont that implementers store and hand back.
 */
using System.Drawing.Text;

namespace Alvovio.Diag.Framework
{
    public interface IFontForDisplay
    {
        DisplayFont DisplayFont { get; set; }
    }
}

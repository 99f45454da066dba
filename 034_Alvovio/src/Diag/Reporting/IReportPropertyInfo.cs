/*
 * Contract exposing a reflection PropertyInfo as a settable property.
 */
using System.Reflection;

namespace Alvovio.Diag.Reporting
{
    public interface IReportPropertyInfo
    {
        PropertyInfo PropertyInfo { get; set; }
    }
}

/*
 * Attribute allowed once per property and inherited by overrides, holding a settable PropertyInfo
 * and a TelemetryFieldType that is either None or Error.
 */
using System;
using System.Reflection;

namespace Alvovio.Diag.Reporting
{
    [AttributeUsage(AttributeTargets.Property, Inherited = true, AllowMultiple = false)]
    public class ReportParseForKeyValue : Attribute, IReportPropertyInfo
    {
        public PropertyInfo PropertyInfo { get; set; }
        public TelemetryFieldType TelemetryField { get; set; }
        public enum TelemetryFieldType
        {
            None,
            Error
        }
    }

}

using System.Globalization;

namespace Alvovio.Diag.Framework
{
    /// <summary>
    /// Links to the CED redirector: the telemetry address of this run (product, version), with the
    /// link id as its error and the kind of link as its module.
    /// </summary>
    public static class CED
    {
        public static string UrlForCed(string module, string id)
        {
            return new EnttTelemetry(PingSingleton.Current.Product, PingSingleton.Current.Version, id, module, null,
                CultureInfo.CurrentUICulture.TwoLetterISOLanguageName).getCEDURL();
        }

        /// <summary>
        /// A knowledge-base link: the id is the report's KB id and its sub guid, for example "Disk.Space.2".
        /// </summary>
        public static string UrlForCedKb(string kbid, int reportSubGuid)
        {
            return UrlForCed("kb", kbid + "." + reportSubGuid);
        }
    }
}

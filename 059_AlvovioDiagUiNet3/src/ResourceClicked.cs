using Alvovio.Diag.Framework;
using Alvovio.Diag.Tables;
using Alvovio.Help;

namespace Alvovio.Diag.Ui.Net3
{
    class ResourceClicked : Alvovio.Help.Ping
    {
        internal const string BrileRoDot = "BrileRo.";
        /// <summary>
        /// Resource becomes "BrileRo.&lt;link&gt;" with no suffix, and a Language parameter is added
        /// after it.
        /// </summary>
        internal ResourceClicked(BrileRoLink.Key link) 
            :this(CreateError(link, string.Empty))
        {
            base.ParameterList.Add(new Parameter("Language", App.Current.Iso));
        }

        internal ResourceClicked(string resource)
        {
            base.Module = "ResourceClicked";
            base.ParameterList.Add(new Parameter("Resource", resource));
        }

        /// <summary>
        /// Gives "BrileRo.&lt;link&gt;", plus "." and the cedid when cedid is non-empty.
        /// </summary>
        internal static string CreateError(BrileRoLink.Key link, string cedid)
        {
            string append = string.IsNullOrEmpty(cedid) ? string.Empty : "." + cedid;
            return BrileRoDot + link.ToString() + append;
        }
    }
}

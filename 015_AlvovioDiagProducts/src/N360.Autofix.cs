/*
 * Maps an autofix id to a new handler instance. The id must exactly match one of three
 * case-sensitive strings; any other id, including null, falls to the default branch and yields
 * null.
 */
using Alvovio.Help;
using Alvovio.Diag.Framework;
using SDF = Alvovio.Diag.Framework;

namespace Alvovio.Diag.Products
{
    public partial class N360
    {
        public IAutofixHandler LookupFix(string id)
        {
            switch (id)
            {
                case "RHC_N360MultipleTrayIcons":
                    return new RHC_N360MultipleTrayIcons.Autofix();

                case "RHC_SystemDateTime":
                    return new RHC_SystemDateTime.Autofix();

                case "RHC_NISProfileList":
                    return new RHC_NISProfileList.Autofix();

                default:
                    break;
            }
            return null;
        }
    }
}

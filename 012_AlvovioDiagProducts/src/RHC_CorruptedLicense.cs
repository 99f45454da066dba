using Alvovio.Diag.Framework;
using Alvovio.Help;

namespace Alvovio.Diag.Products
{
    /// <summary>
    /// The corrupted licence check's fix, as EPMP.LookupFix hands it out for "RHC_CorruptedLicense"
    /// </summary>
    public class RHC_CorruptedLicense
    {
        private const string _AutofixId = "RHC_CorruptedLicense";

        public class Autofix : IAutofixHandler
        {
            /// <summary>
            /// Done once the fix has set its flag in the session database.
            /// </summary>
            public bool IsCompleted
            {
                get
                {
                    try
                    {
                        using (Db db = Help.Globals.UserSdb.Current.OpenDb())
                        {
                            return DbVar.Get<bool>(db, "Autofix_" + _AutofixId, false);
                        }
                    }
                    catch
                    {
                        return false;
                    }
                }
            }
        }
    }
}

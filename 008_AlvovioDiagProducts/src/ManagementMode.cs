using System;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Tables;

namespace Alvovio.Diag.Products
{
    /// <summary>
    /// Whether the client is managed: the product's collection stores its group as
    /// EPClient.Policy.CurrentGroup, and the self-managed label when it has none.
    /// </summary>
    public class ManagementMode
    {
        public bool IsManaged { get; private set; }

        public ManagementMode(ScriptCmd scriptCmd)
        {
            string group = DbVar.Get<string>(scriptCmd.Db, "EPClient.Policy.CurrentGroup", string.Empty);
            IsManaged = !string.IsNullOrEmpty(group) && group != "EPClient_Policy_SelfManaged_LT";
        }
    }
}

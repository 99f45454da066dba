/*
 * Reports a list of open databases as a ping: constructing the object sets the module name, adds
 * an Opens parameter joining the list with ", ", and sends at once.
 */
using System.Collections.Generic;
using Alvovio.Help;

namespace Alvovio.Diag.Framework
{
    internal class DbOpensWhenSave : Ping
    {
        public static void SendPing(List<string> dbOpens)
        {
            new DbOpensWhenSave(dbOpens);
        }
        internal DbOpensWhenSave(List<string> dbOpens)
        {
            base.Module = "DbOpensWhenSave";
            base.ParameterList.Add(new Parameter("Opens", SqlInst.Delimit(dbOpens, ", ")));
            this.Send();
        }
    }
}

/*
 * Sends a "Run" ping carrying the machine and session ids, the CLR type, whether the run is silent
 * or GUI, and whether the user is a local administrator. The constructor builds and sends it, so
 * SendPing only creates an instance.
 */
using Alvovio.Help;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography;

namespace Alvovio.Diag.Framework
{
    class Run : Ping
    {
        internal static void SendPing(Alvovio.Help.Globals.BrileRoProperties.ClrType clrType, bool isSilent, bool isAdmin)
        {
            new Run(clrType, isSilent, isAdmin);
        }
        internal Run(Alvovio.Help.Globals.BrileRoProperties.ClrType clrType, bool isSilent, bool isAdmin)
        {
            Module = "Run";
            ParameterList.Add(new Parameter("Machine_Id", MachineId));
            ParameterList.Add(new Parameter("Session_Id", SessionId));
            ParameterList.Add(new Parameter("DotNetCLR", clrType.ToString()));
            ParameterList.Add(new Parameter("RunType", isSilent ? "silent" : "gui"));
            ParameterList.Add(new Parameter("IsLocalAdmin", isAdmin ? "yes" : "no"));
            Send();
        }
    }
}

/*
 * Sends a Relaunch ping as soon as it is constructed, with the operation name as its Operation
 * parameter; the enum overload passes the member's name.
 */
using System;
using Alvovio.Help;
using System.Xml.Serialization;

namespace Alvovio.Diag.Framework
{
    public class PingRelaunch : Help.Ping
    {
        public PingRelaunch(Enum operation)
            : this(operation.ToString())
        {
        }

        public PingRelaunch(string operation)
        {
            base.Module = "Relaunch";
            base.ParameterList.Add(new Parameter("Operation", operation));
            Send();
        }
    }
}

using System;

namespace Alvovio.Diag.Framework.NativeApi
{
    /// <summary>What a packet between NativeApiServer and the NativeApi host asks or answers.</summary>
    public enum CmdAction
    {
        // client to host
        RUN_COMMAND,
        CANCEL,
        STOP,
        // host to client
        STARTED,
        RESPONSE,
        EXCEPTION,
        CANCELED,
    }

    /// <summary>
    /// One message over the host's standard input or output (BinaryFormatter): the action, the command
    /// (by id), the instance it runs for, and its parameter or result.
    /// </summary>
    [Serializable]
    public class CmdPacket
    {
        public CmdAction action;
        public int cmdId;
        public int InstanceId;
        public object data;

        public CmdPacket(CmdAction action, int cmdId, int instanceId, object data)
        {
            this.action = action;
            this.cmdId = cmdId;
            InstanceId = instanceId;
            this.data = data;
        }

        public static CmdPacket Started()
        {
            return new CmdPacket(CmdAction.STARTED, 0, 0, null);
        }

        public static CmdPacket RunCommand(NativeApiCmd cmd, object parameter)
        {
            return new CmdPacket(CmdAction.RUN_COMMAND, cmd.CmdId, cmd.ServerThread, parameter);
        }

        /// <summary>Cancel the commands of one instance, or all with -1.</summary>
        public static CmdPacket Cancel(int instanceId)
        {
            return new CmdPacket(CmdAction.CANCEL, 0, instanceId, null);
        }

        public static CmdPacket Stop()
        {
            return new CmdPacket(CmdAction.STOP, 0, 0, null);
        }

        public static CmdPacket Response(NativeApiCmd cmd, object response)
        {
            return new CmdPacket(CmdAction.RESPONSE, cmd.CmdId, cmd.ServerThread, response);
        }

        public static CmdPacket Canceled(NativeApiCmd cmd)
        {
            return new CmdPacket(CmdAction.CANCELED, cmd.CmdId, cmd.ServerThread, null);
        }

        public static CmdPacket Exception(NativeApiCmd cmd, Exception ex)
        {
            return Exception(cmd.CmdId, cmd.ServerThread, ex);
        }

        public static CmdPacket Exception(int cmdId, int instanceId, Exception ex)
        {
            return new CmdPacket(CmdAction.EXCEPTION, cmdId, instanceId, ex);
        }

        /// <summary>The result a response packet carries; throws what an exception or cancel packet reports.</summary>
        public object GetResult()
        {
            switch (action)
            {
                case CmdAction.RESPONSE:
                    return data;
                case CmdAction.EXCEPTION:
                    throw new InvalidOperationException("The NativeApi command failed.", data as System.Exception);
                case CmdAction.CANCELED:
                    throw new OperationCanceledException();
                default:
                    throw new InvalidOperationException("Unexpected packet " + action);
            }
        }
    }
}

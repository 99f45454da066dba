using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using Alvovio.Diag.Framework.NativeApi;
using Alvovio.Diag.Framework.NativeApi.Cmd;
using Xunit;

namespace Alvovio.Tests
{
    /// <summary>The packets NativeApiServer and the NativeApi host (041 Program) pass over the host's stdin/stdout.</summary>
    public class NativeApiTests
    {
        private static CmdPacket OverPipe(CmdPacket packet)
        {
            var formatter = new BinaryFormatter();
            using (var pipe = new MemoryStream())
            {
                formatter.Serialize(pipe, packet);
                pipe.Position = 0;
                return (CmdPacket)formatter.Deserialize(pipe);
            }
        }

        [Fact]
        public void CommandRunsInHostAndResultReachesClient()
        {
            var client = new GetWinFolders();
            CmdPacket request = OverPipe(CmdPacket.RunCommand(client, null));

            // what Program.RunCommand does with the packet
            Assert.Equal(CmdAction.RUN_COMMAND, request.action);
            NativeApiCmd host = NativeApiCmd.FromId(request.cmdId, request.InstanceId);
            Assert.IsType<GetWinFolders>(host);
            Assert.Equal(client.ServerThread, host.ServerThread);
            CmdPacket response = OverPipe(CmdPacket.Response(host, host.ExecuteCommand<object>(request.data)));

            Assert.Equal(client.ServerThread, response.InstanceId);
            var folders = (List<GetWinFolders.WinFolderInfo>)response.GetResult();
            Assert.Contains(folders, f => f.Name == "ApplicationData" && f.Path == Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData));
        }

        [Fact]
        public void UnknownCommandAndFailuresReachClientAsExceptions()
        {
            Assert.Throws<ArgumentException>(() => NativeApiCmd.FromId(12345, 1));

            var cmd = new GetWinFolders();
            var failed = OverPipe(CmdPacket.Exception(cmd, new IOException("boom")));
            var e = Assert.Throws<InvalidOperationException>(() => failed.GetResult());
            Assert.IsType<IOException>(e.InnerException);
            Assert.Throws<OperationCanceledException>(() => OverPipe(CmdPacket.Canceled(cmd)).GetResult());
        }
    }
}

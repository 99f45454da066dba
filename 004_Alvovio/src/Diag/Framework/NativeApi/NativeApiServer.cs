using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using System.Threading;

namespace Alvovio.Diag.Framework.NativeApi
{
    /// <summary>
    /// The client of the NativeApi host (NativeApi.exe beside the program): starts it on first use and
    /// passes commands and their results as CmdPackets over its standard input and output.
    /// </summary>
    public sealed class NativeApiServer
    {
        public const string HostExe = "NativeApi.exe";

        private static readonly object s_lock = new object();
        private static NativeApiServer s_current;

        private readonly Process m_process;
        private readonly Stream m_in;
        private readonly Stream m_out;
        private readonly BinaryFormatter m_formatter = new BinaryFormatter();
        private readonly Dictionary<int, CmdPacket> m_responses = new Dictionary<int, CmdPacket>();
        private bool m_closed;

        /// <summary>The running host; a new one is started if there is none or it has ended.</summary>
        public static NativeApiServer Current
        {
            get
            {
                lock (s_lock)
                {
                    if (s_current == null || s_current.m_closed)
                        s_current = new NativeApiServer(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, HostExe));
                    return s_current;
                }
            }
        }

        /// <summary>Stop the running host, if any.</summary>
        public static void Dispose()
        {
            lock (s_lock)
            {
                if (s_current != null)
                    s_current.Stop();
                s_current = null;
            }
        }

        private NativeApiServer(string host_exe)
        {
            var info = new ProcessStartInfo(host_exe)
            {
                UseShellExecute = false,
                CreateNoWindow = true,
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
            };
            m_process = Process.Start(info);
            m_in = m_process.StandardOutput.BaseStream;
            m_out = m_process.StandardInput.BaseStream;

            var started = (CmdPacket)m_formatter.Deserialize(m_in);
            if (started.action != CmdAction.STARTED)
                throw new InvalidOperationException("The NativeApi host did not start.");
            new Thread(ReadResponses) { IsBackground = true, Name = "NativeApiServer" }.Start();
        }

        /// <summary>Run a command in the host and wait for its result.</summary>
        internal object Execute(NativeApiCmd cmd, object parameter, int timeout_ms)
        {
            Send(CmdPacket.RunCommand(cmd, parameter));

            CmdPacket response;
            lock (m_responses)
            {
                DateTime end = DateTime.UtcNow.AddMilliseconds(timeout_ms);
                while (!m_responses.TryGetValue(cmd.ServerThread, out response))
                {
                    int left = (int)(end - DateTime.UtcNow).TotalMilliseconds;
                    if (m_closed)
                        throw new InvalidOperationException("The NativeApi host has ended.");
                    if (left <= 0)
                    {
                        Send(CmdPacket.Cancel(cmd.ServerThread));
                        throw new TimeoutException("NativeApi command timed out after " + timeout_ms + " ms.");
                    }
                    Monitor.Wait(m_responses, left);
                }
                m_responses.Remove(cmd.ServerThread);
            }
            return response.GetResult();
        }

        private void Send(CmdPacket packet)
        {
            lock (m_out)
            {
                m_formatter.Serialize(m_out, packet);
                m_out.Flush();
            }
        }

        private void ReadResponses()
        {
            try
            {
                while (true)
                {
                    var packet = (CmdPacket)new BinaryFormatter().Deserialize(m_in);
                    lock (m_responses)
                    {
                        m_responses[packet.InstanceId] = packet;
                        Monitor.PulseAll(m_responses);
                    }
                }
            }
            catch (Exception)
            {
                // the host has ended or closed its output
            }
            lock (m_responses)
            {
                m_closed = true;
                Monitor.PulseAll(m_responses);
            }
        }

        private void Stop()
        {
            try
            {
                Send(CmdPacket.Stop());
                if (!m_process.WaitForExit(5000))
                    m_process.Kill();
            }
            catch (Exception)
            {
                // already ended
            }
            m_closed = true;
        }
    }
}

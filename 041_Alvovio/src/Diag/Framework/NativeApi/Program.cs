using System;
using System.Collections.Generic;
using System.Threading;
using System.Runtime.InteropServices;
using System.Runtime.Serialization.Formatters.Binary;
using System.Windows.Forms;
using System.IO;

namespace Alvovio.Diag.Framework.NativeApi
{
	/// <summary>
	/// Host process driven over stdin/stdout: each request and reply is a
	/// BinaryFormatter-serialized CmdPacket, and each RUN_COMMAND runs on its own thread.
	/// </summary>
	class Program
	{
		private static System.IO.Stream _PipeIn = null;
		private static System.IO.Stream _PipeOut = null;
		
		private static IntPtr N = IntPtr.Zero; //Declares a NULL value for use with Windows API COM calls
		private static BinaryFormatter bin = new BinaryFormatter(); //Declares a BinaryFormatter for use with Deserialize/Serialize
		private static List<NativeApiCmd> running_cmds = new List<NativeApiCmd>(); //Declares an empty List<> for maintenance
		private static Dictionary<int, object> persistentState = new Dictionary<int, object>();
		
		//The following code provides the Windows API structures and methods used to initialize security on the COM calls later
		
		[Flags]
		private enum ComCapabilities
		{
			None = 0x0000,
			MutualAuth = 0x0001,
			SecureRefs = 0x0002,
			AccessControl = 0x0004,
			AppId = 0x0008,
			Dynamic = 0x0010,
			StaticCloaking = 0x0020,
			DynamicCloaking = 0x0040,
			AnyAuthority = 0x0080,
			MakeFullsic = 0x0100,
			RequireFullsic = 0x0200,
			AutoImpersonate = 0x0400,
			Default = 0x0800,
			DisableAAA = 0x1000,
			Marshal = 0x2000
		}
		
		private enum ComAuthenticationLevel
		{
			Default = 0,
			None = 1,
			Connect = 2,
			Call = 3,
			Packet = 4,
			PacketIntegrity = 5,
			PacketPrivacy = 6
		}

		private enum ComImpersonationLevel
		{
			Default = 0,
			Anonymous = 1,
			Identify = 2,
			Impersonate = 3,
			Delegate = 4
		}

		[DllImport("ole32.dll")]
		private static extern uint CoInitializeSecurity(IntPtr pSecDesc, int cAuthSvc, IntPtr asAuthSvc, IntPtr pReserved1, ComAuthenticationLevel dwAuthnLevel, ComImpersonationLevel dwImpLevel, IntPtr pAuthList, ComCapabilities dwCapabilities, IntPtr pReserved3);

		// The main function is the first thing run
		static void Main(string[] args)
		{
			try // If the DLLs don't verify, leave the main function
			{
				Alvovio.Help.DllVerify.Verify("NativeApiCmdWin.dll");
				Alvovio.Help.DllVerify.Verify("LibShared.dll");
				Alvovio.Help.DllVerify.Verify("MonoLinq.dll");
				Alvovio.Help.DllVerify.Verify("MonoXaml.dll");
				Alvovio.Help.DllVerify.Verify("Mono.Posix.dll");
			}
			catch (Alvovio.Help.DllVerifyException ex)
			{
				Alvovio.Diag.Framework.SdMessageBox.Show(ex.GetAlertString(), "Alvovio Diagnostic Tool");
				return; // have to leave main() or else the application may still try to work.
			}
			// Must run before COM marshals any interface, and only once per process. -1 lets COM
			// pick the authentication services. Failure is ignored so the tool still starts with
			// default security.
			try{ CoInitializeSecurity(N, -1, N, N, ComAuthenticationLevel.Default, ComImpersonationLevel.Impersonate, N, ComCapabilities.None, N); }
			catch {} // try to initialize COM security but don't do anything if an exception is thrown.
			try {
				_PipeIn = System.Console.OpenStandardInput();	// Set up the pipes over which we'll get COM instructions
				_PipeOut = System.Console.OpenStandardOutput();	// and with which we'll send COM instructions

				// Sent with a null command, so Unregister removes nothing.
				SendResponse(null, CmdPacket.Started());

				if ((_PipeIn != null) && (_PipeOut != null))
					do { }
					while (processCommand());	// Until we are closed from the other end, process the COM calls being made and then resume waiting for a new command
			}
			catch {}
			// Any read or write failure, including the other end closing the pipe, falls through
			// to here and ends the process.
			return; // Return from the main function and therefore close the application.
		}
		
		private static bool processCommand()
		{
			CmdPacket packet = Receive<CmdPacket>();
			
			// Unlisted actions are ignored and the loop keeps reading.
			switch (packet.action)
			{
				case CmdAction.STOP:
					CancelAll();
					return false; // returning false ends the command loop
				case CmdAction.CANCEL:
					// -1 cancels every running command.
					if (packet.InstanceId == -1)
						CancelAll();
					else
						Cancel(packet.InstanceId);
					break;
				case CmdAction.RUN_COMMAND:
					// Runs off the read loop so a CANCEL can arrive while the command is still
					// executing.
					new Thread(RunCommandFunc).Start(packet);
					break;
			}
			
			return true;

		}

		public static T Receive<T>()
		{
			object received = bin.Deserialize(_PipeIn);
			// A received null yields default(T). Any other wrong type throws, which ends the loop.
			if (received == null)
				return default(T);
			
			if(typeof(T).IsAssignableFrom(received.GetType()))
				return (T) received;
			else
				throw new InvalidOperationException("Unexpected type received");
		}

		private static void RunCommandFunc(object packet)
		{
			CmdPacket p;
			try{
				p = (CmdPacket) packet; // make packet into a CmdPacket object
			}
			catch (Exception ex)
			{
				// Ids are 0 because the packet itself could not be read.
				SendResponse(null, CmdPacket.Exception(0, 0, ex)); // report the failed packet conversion
				return;
			}
			
			try{	RunCommand(p);	}
			catch {}
			return;
		}

		private static void RunCommand(CmdPacket p)
		{
			NativeApiCmd cmd = null;
			
			try{ cmd =  NativeApiCmd.FromId(p.cmdId, p.InstanceId); }
			catch (Exception ex)
			{
				SendResponse(null, CmdPacket.Exception(p.cmdId, p.InstanceId, ex));
				return;
			}
			
			// Only commands that were created successfully enter the list.
			Register(cmd); // pushes to the maintenance list
			
			RunCommand(cmd, p.data);
		}
		
		private static void RunCommand(NativeApiCmd cmd, object parameter)
		{
			object response = null;
			
			try 
			{
				// State is keyed by ServerThread. It is saved only when ExecuteCommand returns, so
				// a run that throws keeps the previous state.
				cmd.PersistentState = GetPersistentState(cmd.ServerThread);
				response = cmd.ExecuteCommand<object>(parameter);
				SavePersistentState(cmd.ServerThread, cmd.PersistentState);
			}
			catch (OperationCanceledException)
			{
				SendResponse(cmd, CmdPacket.Canceled(cmd));
				return;
			}
			catch (Exception ex)
			{
				SendResponse(cmd, CmdPacket.Exception(cmd, ex));
				return;
			}
			
			// A command can return normally after being canceled. It is still reported as
			// canceled.
			if (cmd.IsCanceled)
				SendResponse(cmd, CmdPacket.Canceled(cmd));
			else
				SendResponse(cmd, CmdPacket.Response(cmd, response));
		}
		
		private static void SendResponse(NativeApiCmd cmd, CmdPacket response)
		{
			// Every reply removes the command, so a finished command can no longer be canceled.
			Unregister(cmd);
			// Replies come from several threads, and the lock keeps their packets from
			// interleaving.
			lock (_PipeOut)
			{
				bin.Serialize(_PipeOut, response); // send the response
				_PipeOut.Flush();
			}
		}

		private static void Register(NativeApiCmd cmd)
		{
			lock (running_cmds)
			{
				running_cmds.Add(cmd);
			}
		}
		
		private static void Unregister(NativeApiCmd cmd)
		{
			lock (running_cmds)
			{
				running_cmds.Remove(cmd);
			}
		}
		
		private static void CancelAll()
		{
			lock (running_cmds)
			{
				// Unregister takes the same lock, so the list cannot change during this loop.
				foreach (var c in running_cmds)
				{
					c.Cancel();
				}
			}
		}
		
		private static void Cancel(int id)
		{
			lock (running_cmds)
			{
				foreach (var c in running_cmds)
				{
					if (c.ServerThread == id)
						c.Cancel();
				}
			}
		}
		
		private static object GetPersistentState(int id)
		{
			object val;
			lock (persistentState)
			{
				if (persistentState.TryGetValue(id, out val))
					return val;
			}
			return null;
		}
		
		private static void SavePersistentState(int id, object o)
		{
			lock (persistentState)
			{
				persistentState[id] = o;
			}
		}
	}
}

/*
 * Collects the services in NISServices.CurrentServices through a ScServices command run under this
 * collector's name, or "NISSepServices" when the name is null. Success returns Collected whatever
 * the command reports; exceptions are logged and return Error.
 */
using System;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Os;
using Alvovio.Diag.Products;
using Alvovio.Diag.Tables;

namespace Alvovio.Diag.Products
{
	public class ScNISServices : Collector
	{
		public ScNISServices()
		{ }

		public override SdCmdTbl.Status Run()
		{
			ScServices cmd;
			string msg;

			try
			{
				cmd = new ScServices(NISServices.CurrentServices);

				cmd.DirectCmd(new ObjectName(this), Name ?? "NISSepServices", null);

				return SdCmdTbl.Status.Collected;
			}
			catch (Exception ex)
			{
				msg = ex.Message + "\n" + ex.Source + "\n" + ex.StackTrace;
				Log(new CmdLogEntry(new ObjectName(this), SdCmdLogTbl.EntryType.Error, "ScNISServices exception: \n" + msg));
				return SdCmdTbl.Status.Error;
			}
		}
	}
}

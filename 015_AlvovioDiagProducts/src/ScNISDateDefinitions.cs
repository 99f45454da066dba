/*
 * Collects two NIS registry subtrees, SharedDefs and ProductInfo, under a path built from a silo
 * ID. One ScRegKeys command does this, and its status is returned; any exception is logged with
 * its stack trace and reported as Error.
 */
using System;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Os;
using Alvovio.Diag.Products;
using Alvovio.Diag.Tables;

namespace Alvovio.Diag.Products
{
	public class ScNISDateDefinitions : Collector
	{
		public override SdCmdTbl.Status Run()
		{
			ScRegKeys cmd;
			string silo;

			try
			{
				cmd = new ScRegKeys();

				// The silo ID becomes a path segment, so a value X gives Selsarex\X\SharedDefs and
				// Selsarex\X\ProductInfo.
				silo = SdProdVar.Get<string>(Db, "NIS.SiloID", "NIS");

				ScRegKey key1 = new ScRegKey();
				key1.SystemView = SystemView.All;
				key1.Collect = ScRegKey.CollectType.Recursive;
				key1.ExpandBy = ExpandBy.None;
				key1.Key = @"HKLM\SOFTWARE\Selsarex\" + silo + @"\SharedDefs";

				ScRegKey key2 = new ScRegKey();
				key2.SystemView = SystemView.All;
				key2.Collect = ScRegKey.CollectType.Recursive;
				key2.ExpandBy = ExpandBy.None;
				key2.Key = @"HKLM\SOFTWARE\Selsarex\" + silo + @"\ProductInfo";

				cmd.Keys.Add(key1);
				cmd.Keys.Add(key2);

				cmd.DirectCmd(new ObjectName(this), Name, null);

				// The command's own status is returned, not a fixed Collected.
				return cmd.CmdStatus;

			}
			catch (Exception ex)
			{
				string msg = ex.Message + "\n" + ex.Source + "\n" + ex.StackTrace;
				Log(new CmdLogEntry(new ObjectName(this), SdCmdLogTbl.EntryType.Error, msg));
				return SdCmdTbl.Status.Error;
			}
		}
	}
}

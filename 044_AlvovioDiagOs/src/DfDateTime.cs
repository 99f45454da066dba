using System;
using System.Linq;
using Alvovio.Diag.Framework;

namespace Alvovio.Diag.Os
{
	/// <summary>
	/// Convert number to another value type
	/// </summary>
	public class DfDateTime : DataFormatter
	{
		public enum ConversionType
		{
			/// <summary>
			/// Convert Filetime to DateTime
			/// </summary>
			Filetime,
		}

		/// <summary>
		/// The format type
		/// </summary>
		public ConversionType Conversion { get; set; }

		/// <summary>
		/// Name of value to set
		/// </summary>
		public string Lookup {get; set;}

		public override Tables.SdCmdTbl.Status Run()
		{
			try
			{
				#region get the value
				// Nothing is written unless the item named by ForName exists, is a registry value,
				// and has exactly one uid. Any exception, including a non-registry item, is
				// swallowed.
				ScriptItem si;
				if (ScriptItemList.TryGetValue(ForName, out si))
				{
					ScRegValue reg = si as ScRegValue;
					if (reg.Uids.Count == 1)
					{
						// The date is stored as its Ticks count in text, so a later reader must
						// parse it back as ticks.
						System.DateTime dt = StRegValue.Lookup(Db, reg.Uids[0].uid).FiletimeValue;
						// write result
						new Tables.SdProdSetting(Lookup, dt.Ticks.ToString(), ShortName, Tables.SdProdSettingTbl.Type.DateTime).Write(Db);
					}
				}
				#endregion
			}
			catch(Exception)
			{ }
			// Reported as finished even when no setting was written.
			return Tables.SdCmdTbl.Status.Finished;
		}
	}
}

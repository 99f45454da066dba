using System;
using System.Collections.Generic;
using System.Linq;

using Alvovio.Diag.Framework;
using Alvovio.Diag.Tables;

namespace Alvovio.Diag.Os
{
	public class ExpandFromReg
	{
		/// <summary>
		/// expand value using delimeter of expandBy %name1%\%name.reg2%
		/// </summary>
		public static string Value(Db db, ExpandBy expandBy, string strValue)
		{
			return ExpandFromReg.Value(db, expandBy, strValue, "%", "%");
		}

		/// <summary>
		/// expand value using delimeter of expandBy dStart+%name1%+dEnd\dStart+%name.reg2%+dEnd
		/// </summary>
		public static string Value(Db db, ExpandBy expandBy, string strValue, string delimStart, string delimEnd)
		{
			string strRtn = strValue;
			List<SdString.StrVar> l;
			// With ExpandBy.None the input is returned unchanged.
			if (ExpandBy.None != expandBy)
			{
				l = SdString.StrVarList(strValue, delimStart, delimEnd);
				foreach (SdString.StrVar sv in l)
				{
					switch (expandBy)
					{
						case ExpandBy.RegKeyLocal:
							// Reg variables carry key path and value name together. GetRegValue
							// splits them at the last backslash.
							sv.Value = ExpandFromReg.GetRegValue(db, sv.Var, SystemView.Sys32Bit);
							break;
						case ExpandBy.RegKey64Local:
							sv.Value = ExpandFromReg.GetRegValue(db, sv.Var, SystemView.Sys64Bit);
							break;
						case ExpandBy.RegForFileWow6432Node:
							// Wow6432Node expansion reads with SystemView.Both32, so 32-bit registry
							// redirection applies.
							sv.Value = GetFolderPathFromRegValue(db, sv.Var, SystemView.Both32);
							break;
						case ExpandBy.RegForFile:
							sv.Value = GetFolderPathFromRegValue(db, sv.Var, SystemView.Native);
							break;
					}
				}
				// Values are checked only after all lookups, so one missing or empty placeholder
				// value makes the whole result empty rather than partly expanded.
				foreach (SdString.StrVar sv in l)
				{
					if (string.IsNullOrEmpty(sv.Value))
					{
						return string.Empty;
					}
					strRtn = strRtn.Replace(sv.VarInStr, sv.Value);
				}
			}
			return strRtn;
		
		}

		/// <summary>
		/// Get value from reg.  bitness to be only applied if theh reg item doesn't already specify it
		/// </summary>
		private static string GetRegValue(Db db, string reg, SystemView systemView)
		{
			string valueName = string.Empty;
			string path = reg.BisectAtLast('\\', out valueName);
			try
			{
				StRegValue regValue = StRegValue.LookupByPath(db, path, valueName, systemView);
				return regValue.Value;
			}
			catch
			{
				// Lookup failures become an empty string, which the caller treats as an expansion
				// failure.
				return "";
			}
		}

		/// <summary>
		/// Treats reg as "key\valueName". The part after the last separator is the value name and
		/// the rest is the key; the value is collected and read unquoted. Any failure yields "".
		/// </summary>
		private static string GetFolderPathFromRegValue(Db db, string reg, SystemView view)
		{
			string key = System.IO.Path.GetDirectoryName(reg);
			string valueName = System.IO.Path.GetFileName(reg);
			try
			{
				RegistryCollector regColl = new RegistryCollector(db);
				long uidFk = regColl.CollectValue(key, valueName, view);
				StRegValue regVale = StRegValue.Lookup(db, uidFk);
				if (regVale.IsPresent())
				{
					return Framework.WinApi.Path.UnquoteSpaces(regVale.ExpandedValue);
				}
			}
			catch
			{
			}
			return "";
		}

		/// <summary>
		/// Calls Value() and writes a log if string is expanded to String.Empty
		/// </summary>
		public static string Value(Db db, ExpandBy expandBy, string strValue, long cmdIdFk, ObjectName source)
		{
			string strRtn = Value(db, expandBy, strValue);
			// An empty input string also expands to empty, so it is logged as a failure too.
			if (string.IsNullOrEmpty(strRtn))
			{
				new SdCmdLog(cmdIdFk, source, SdCmdLogTbl.EntryType.CommandError, "Unable to expand type " + expandBy.ToString() + " value: " + strValue).Write(db);
			}
			return strRtn;
		}
	}
}

/*
 * Expands delimited variables in a string by treating each variable name as a registry path whose
 * last segment is a value name. It reads that value through a registry collector and substitutes
 * the folder path the value holds. The overloads chain: the logging overload calls the default
 * one, which calls the full one with "%" as both delimiters. If any variable cannot be resolved,
 * the whole result is an empty string, and the logging overload then writes an assert entry to the
 * command log.
 */
using System;
using System.Collections.Generic;

using Alvovio.Diag.Framework.Win;
using Alvovio.Diag.Framework;

namespace Alvovio.Diag.Os
{
    public class ExpandFromReg
    {
        public static string Value(Db db, ExpandBy expandBy, string strValue, long cmdIdFk, ObjectName source)
        {
            // An empty result means a variable could not be resolved, or the input itself was null
            // or empty; both cases are logged.
            string expValue = Value(db, expandBy, strValue);
            if (string.IsNullOrEmpty(expValue))
            {
                new Alvovio.Diag.Tables.SdCmdLog(cmdIdFk, source, 
                    Alvovio.Diag.Tables.SdCmdLogTbl.EntryType.Assert, "Unable to expand type " + expandBy.ToString() + " value: " + strValue).Write(db);
            }
            return expValue;
        }

        public static string Value(Db db, ExpandBy expandBy, string strValue)
        {
            return Value(db, expandBy, strValue, "%", "%");
        }

        public static string Value(Db db, ExpandBy expandBy, string strValue, string delimStart, string delimEnd)
        {
            string expValue = strValue;
            
            // With ExpandBy.None the input is returned unchanged and nothing is parsed.
            if (ExpandBy.None != expandBy)
            {
                List<SdString.StrVar> lstVar = SdString.StrVarList(strValue, delimStart, delimEnd);
                foreach (SdString.StrVar var in lstVar)
                {
					// Only the two registry modes set a value; any other mode leaves each
					// variable's Value unset, so the loop below returns empty as soon as a
					// variable is found.
					switch(expandBy)
					{
					case ExpandBy.RegForFileWow6432Node:
				        // The Wow6432Node mode reads the registry with SystemView.Both32, while
				        // RegForFile reads it with the native view.
				        var.Value = GetFolderPathFromRegValue(db, var.Var, SystemView.Both32);
						break;
                    case ExpandBy.RegForFile:
						var.Value = GetFolderPathFromRegValue(db, var.Var, SystemView.Native);
						break;
					}
				}  
                // Replacement runs only after every lookup is done, and the first variable with no
                // value aborts the whole expansion instead of leaving that variable in place.
                foreach (SdString.StrVar varNew in lstVar)
                {
                    if (string.IsNullOrEmpty(varNew.Value))
                    {
                        return string.Empty;
                    }
                    expValue = expValue.Replace(varNew.VarInStr, varNew.Value);
                }
            }
            return expValue;
        }

        private static string GetFolderPathFromRegValue(Db db, string reg, SystemView view)
        {
            // Path helpers split the registry path on its last separator; for example
            // "HKLM\Software\App\Dir" gives key "HKLM\Software\App" and value name "Dir".
            string key = System.IO.Path.GetDirectoryName(reg);
            string valueName = System.IO.Path.GetFileName(reg);

            try
            {
                
                Alvovio.Diag.Os.RegistryCollector regColl = new RegistryCollector(db);
                // The collector stores the value in the database and returns its uid, which is
                // then looked up to read the stored value back; any exception on this path yields
                // "".
                long uidFk = regColl.CollectValue(key, valueName, view);

                StRegValue regVale = StRegValue.Lookup(db, uidFk);
                if (regVale.IsPresent())
                {
                    // The expanded form of the value is used, with the quotes that surround paths
                    // containing spaces removed.
                    return WinApi.Path.UnquoteSpaces(regVale.ExpandedValue);
                }
            }
            catch
            {
                /// never mind, just return ""
            }
            return "";
        }
    }
}

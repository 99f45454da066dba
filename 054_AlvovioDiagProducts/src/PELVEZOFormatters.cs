/*
 * Module Name: PELVEZOFormatters.cs
 * Module Description: Alvovio Diagnostic Engine plug-in DLL source code, supporting HSD and logging.
 */

using System;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Os;
using Alvovio.Diag.Tables;

namespace Alvovio.Diag.Products
{
    /// <summary>
    /// This class formats PELVEZO data for HSD.
    /// </summary>
    public abstract class HSDEngine : DataFormatter
    {
    }

    #region PELVEZOSummaryFormat class
    /// <summary>
    /// This class formats PELVEZO data for the summary log.
    /// </summary>
    public class PELVEZOSummaryFormat : DataFormatter
    {
        #region Run
        /// <summary>
        /// Gets PELVEZO informations and populates the log table
        /// </summary>
        /// <returns>The success/failure of the operation</returns>
        public override SdCmdTbl.Status Run()
        {
            SdCmdTbl.Status retVal = SdCmdTbl.Status.Ok;

            try
            {
                foreach (ScriptItem item in ScriptItemList.Values)
                {
                    // Names not listed are ignored silently. Items are processed in the
                    // dictionary's enumeration order, and each handler writes its own product
                    // variable.
                    switch (item.Name)
                    {
                        case "AutoProtectStatus":
                            AutoProtectStatus(item);
                            break;
                        case "AutoProtectState":
                            AutoProtectState(item);
                            break;
                        case "ServiceStartTime":
                            ServiceStartTime(item);
                            break;
                        case "VDDate" :
                            VDDate(item);
                            break;
                        case "VDRevision" :
                            VDRevision(item);
                            break;
                        case "VDLastUpdate" :
                            VDLastUpdate(item);
                            break;
                        case "VDCount" :
                            VDCount(item);
                            break;
                        case "SPAEnabled" :
                            SPAEnabled(item);
                            break;
                        case "SPALastUpdate" :
                            SPALastUpdate(item);
                            break;
                    }
                }
                // Reached only if every handler returned. An exception from an unguarded handler
                // (ServiceStartTime, the VD ones, SPA ones) skips the remaining items and returns
                // Cmd_Error.
                retVal = SdCmdTbl.Status.Cmd_Success;
            }
            catch (Exception e)
            {
                retVal = SdCmdTbl.Status.Cmd_Error;
                DebugLog.Current.Write(DebugLog.EntryType.Normal, e.Message);
            }

            return retVal;
        }
        #endregion

        #region AutoProtectStatus
        /// <summary>
        /// Retrieves the AutoProtectStatus and populates the log table
        /// </summary>
        /// <param name="scriptItem">Contains the AutoProtectStatus to be retrieved</param>
        private void AutoProtectStatus(ScriptItem scriptItem)
        {
            try
            {
                // The as cast yields null for an item that is not an ScRegValue. Reading Uid then
                // throws, and the catch records SMSInfoNoData_LT instead of failing Run.
                StRegValue autoProtectStatus = StRegValue.Lookup(Db, (scriptItem as ScRegValue).Uid);
                // BoolValue true maps to the enabled label key; any other value maps to disabled.
                if (autoProtectStatus.BoolValue)
                {
                    new SdProdVar("PELVEZO", "AutoProtectStatus", SdProdVarTbl.ValueType.String, "SMSInfoEnabled_LT").Write(Db);
                }
                else
                {
                    new SdProdVar("PELVEZO", "AutoProtectStatus", SdProdVarTbl.ValueType.String, "SMSInfoDisabled_LT").Write(Db);
                }
            }
            catch (Exception)
            {
                new SdProdVar("PELVEZO", "AutoProtectStatus", SdProdVarTbl.ValueType.String, "SMSInfoNoData_LT").Write(Db);
            }
        }
        #endregion

        #region AutoProtectState
        /// <summary>
        /// Retrieves the AutoProtectState and populates the log table
        /// </summary>
        /// <param name="scriptItem">Contains the AutoProtectState to be retrieved</param>
        private void AutoProtectState(ScriptItem scriptItem)
        {
            try
            {
                StRegValue autoProtectState = StRegValue.Lookup(Db, (scriptItem as ScRegValue).Uid);

                string state;
                // Enum.GetName returns null for a value APState does not define. The ToLower call
                // on the next line then throws, and the catch writes SMSInfoNoData_LT.
                state = Enum.GetName(typeof(APState), (APState)autoProtectState.IntValue);

                // The check ignores case. Only "started" maps to a localisable _LT key; every
                // other state name is written as the raw enum name.
                if (state.ToLower() == "started")
                {
                    new SdProdVar("PELVEZO", "AutoProtectState", SdProdVarTbl.ValueType.String, "Started_LT").Write(Db);
                }
                else
                {
                    new SdProdVar("PELVEZO", "AutoProtectState", SdProdVarTbl.ValueType.String, state).Write(Db);
                }
            }
            catch (Exception)
            {
                new SdProdVar("PELVEZO", "AutoProtectState", SdProdVarTbl.ValueType.String, "SMSInfoNoData_LT").Write(Db);
            }
        }
        #endregion

        #region ServiceStartTime
        /// <summary>
        /// Retrieves the ServiceStartTime and populates the log table
        /// </summary>
        /// <param name="scriptItem">Contains the ServiceStartTime to be retrieved</param>
        private void ServiceStartTime(ScriptItem scriptItem)
        {
            // There is no try/catch here, so a failed lookup propagates to Run and stops the loop,
            // unlike the AutoProtect handlers.
            DateTime serviceStartTime = StRegValue.Lookup(Db, (scriptItem as ScRegValue).Uid).FiletimeValue;
            // ToString uses the current culture's date format, so the text differs between
            // machines with different regional settings.
            new SdProdVar("PELVEZO", "ServiceStartTime", SdProdVarTbl.ValueType.String, serviceStartTime.ToUniversalTime().ToString()).Write(Db);
        }
        #endregion

        #region VDDate
        /// <summary>
        /// Retrieves the VDDate and populates the log table
        /// </summary>
        /// <param name="scriptItem">Contains the VDDate to be retrieved</param>
        private void VDDate(ScriptItem scriptItem)
        {
            DateTime vdDate = StRegValue.Lookup(Db, (scriptItem as ScRegValue).Uid).FiletimeValue;
            // ToShortDateString keeps only the date part of the UTC value, and it follows the
            // current culture's format.
            new SdProdVar("PELVEZO", "VDDate", SdProdVarTbl.ValueType.String, vdDate.ToUniversalTime().ToShortDateString()).Write(Db);
        }
        #endregion

        #region VDRevision
        /// <summary>
        /// Retrieves the VDRevision and populates the log table
        /// </summary>
        /// <param name="scriptItem">Contains the VDRevision to be retrieved</param>
        private void VDRevision(ScriptItem scriptItem)
        {
            // The integer is written as its decimal string, using the String value type like the
            // other variables.
            int vdRevision = StRegValue.Lookup(Db, (scriptItem as ScRegValue).Uid).IntValue;
            new SdProdVar("PELVEZO", "VDRevision", SdProdVarTbl.ValueType.String, vdRevision.ToString()).Write(Db);
        }
        #endregion

        #region VDLastUpdate
        /// <summary>
        /// Retrieves the VDLastUpdate and populates the log table
        /// </summary>
        /// <param name="scriptItem">Contains the VDLastUpdate to be retrieved</param>
        private void VDLastUpdate(ScriptItem scriptItem)
        {
            DateTime vdLastUpdate = StRegValue.Lookup(Db, (scriptItem as ScRegValue).Uid).FiletimeValue;
            new SdProdVar("PELVEZO", "VDLastUpdate", SdProdVarTbl.ValueType.String, vdLastUpdate.ToUniversalTime().ToString()).Write(Db);
        }
        #endregion

        #region VDCount
        /// <summary>
        /// Retrieves the VDCount and populates the log table
        /// </summary>
        /// <param name="scriptItem">Contains the VDCount to be retrieved</param>
        private void VDCount(ScriptItem scriptItem)
        {
            int vdCount = StRegValue.Lookup(Db, (scriptItem as ScRegValue).Uid).IntValue;
            new SdProdVar("PELVEZO", "VDCount", SdProdVarTbl.ValueType.String, vdCount.ToString()).Write(Db);
        }
        #endregion

        #region SPAEnabled
        /// <summary>
        /// Retrieves the SPAEnabled and populates the log table
        /// </summary>
        /// <param name="scriptItem">Contains the SPAEnabled to be retrieved</param>
        private void SPAEnabled(ScriptItem scriptItem)
        {
            // There is no try/catch here, so a failed lookup aborts Run. There is no NoData
            // fallback as in AutoProtectStatus.
            bool spaEnabled = StRegValue.Lookup(Db, (scriptItem as ScRegValue).Uid).BoolValue;
            if (spaEnabled)
            {
                new SdProdVar("PELVEZO", "SPAEnabled", SdProdVarTbl.ValueType.String, "SMSInfoEnabled_LT").Write(Db);
            }
            else
            {
                new SdProdVar("PELVEZO", "SPAEnabled", SdProdVarTbl.ValueType.String, "SMSInfoDisabled_LT").Write(Db);
            }
        }
        #endregion

        #region SPALastUpdate
        /// <summary>
        /// Retrieves the SPALastUpdate and populates the log table
        /// </summary>
        /// <param name="scriptItem">Contains the SPALastUpdate to be retrieved</param>
        private void SPALastUpdate(ScriptItem scriptItem)
        {
            DateTime spaLastUpdate = StRegValue.Lookup(Db, (scriptItem as ScRegValue).Uid).FiletimeValue;
            new SdProdVar("PELVEZO", "SPALastUpdate", SdProdVarTbl.ValueType.String, spaLastUpdate.ToUniversalTime().ToString()).Write(Db);
        }
        #endregion
    }
    #endregion

    #region PELVEZOSharedDir
    /// <summary>
    /// This class formats the shared directory information
    /// </summary>
    public class PELVEZOSharedDir : DataFormatter
    {
        #region Run
        /// <summary>
        /// Gets PELVEZO informations and populates the log table
        /// </summary>
        /// <returns>The success/failure of the operation</returns>
        public override SdCmdTbl.Status Run()
        {
            // This method never changes retVal, so it always returns Ok. Lookup failures propagate
            // as exceptions instead.
            SdCmdTbl.Status retVal = SdCmdTbl.Status.Ok;

            string sharedDir;
            // If SystemDrive is absent, the empty default makes the path start with a bare
            // backslash.
            string systemDrive = OsVarTbl.Get<string>(Db, OsVarTbl.VarType.Environment, "SystemDrive", string.Empty);
            SdSystem sysInfo = DbVarClass<SdSystem>.Lookup(Db, Alvovio.Diag.Framework.App.Current.ExecutionDir);
            // This relies on the OS enum being ordered so that every value from WinVista upward is
            // a later Windows release.
            if (sysInfo.OsType >= SdOs.OsType.WinVista)
            {
                sharedDir = systemDrive + "\\ProgramData\\Alvovio Shared";
            }
            else
            {
                // Pre-Vista systems always get the x86 Common Files path, whatever the machine's
                // bitness.
                sharedDir = systemDrive + "\\Program Files (x86)\\Common Files";
            }

            new SdProdVar("PELVEZO", "SharedDir", SdProdVarTbl.ValueType.String, sharedDir).Write(Db);
            return retVal;
        }
        #endregion
    }
    #endregion

    #region SPAMUpdateDate
    /// <summary>
    /// This class formats the SPAM last update time
    /// </summary>
    public class SPAMUpdateDate : DataFormatter
    {
        #region Run
        /// <summary>
        /// Gets SPAM update time and populates the log table
        /// </summary>
        /// <returns>The success/failure of the operation</returns>
        public override SdCmdTbl.Status Run()
        {
            ScriptItem scriptItem;
            DateTime updateDate = DateTime.MinValue;
            SdCmdTbl.Status retVal = SdCmdTbl.Status.Ok;
            string propertyName = "PELVEZO.SPAM.UpdateDateTime";

            try
            {
                // A missing item is not an error. The method returns Ok and still writes the
                // zero-tick setting.
                if (ScriptItemList.TryGetValue(ForName, out scriptItem))
                {
                    DateTime updated = StRegValue.Lookup(Db, (scriptItem as ScRegValue).Uid).FiletimeValue;

                    // The FILETIME value is converted to UTC, its fields are relabelled as local
                    // time, and line 295 converts to UTC again. The local offset is therefore
                    // applied twice. With the machine at UTC+2, 12:00 local becomes 10:00 UTC,
                    // then 10:00 "local", then 08:00 UTC.
                    DateTime sourceDate = updated.ToUniversalTime();
                    // Only whole seconds are kept, so milliseconds and sub-second ticks are
                    // dropped before Ticks is written.
                    updateDate = new DateTime(sourceDate.Year, sourceDate.Month, sourceDate.Day, sourceDate.Hour, sourceDate.Minute, sourceDate.Second, DateTimeKind.Local);
                    updateDate = updateDate.ToUniversalTime();

                    retVal = SdCmdTbl.Status.Cmd_Success;
                }
            }
            catch (Exception)
            {
                retVal = SdCmdTbl.Status.Cmd_Error;
            }

            // Written on every path. When ForName has no script item or the lookup throws,
            // updateDate is still DateTime.MinValue and the setting is stored as "0" ticks.
            new SdProdSetting(propertyName, updateDate.Ticks.ToString(), "PELVEZO", SdProdSettingTbl.Type.DateTime).Write(Db);
            return retVal;
        }
        #endregion
    }
    #endregion
}

/*
 * Records whether the system is reported as 64-bit, as the product setting "EPClient.ServerOr64".
 * The answer is based on the SdSystem information found for the execution directory.
 */
using System;

using Alvovio.Diag.Framework;
using Alvovio.Diag.Tables;
using Alvovio.Diag.Os;
using static Alvovio.Diag.Tables.TextFileTransform;
using Alvovio.Help.DC;

namespace Alvovio.Diag.Products
{
    public class ServerOr64 : DataFormatter
    {
        public override SdCmdTbl.Status Run()
        {
            
            SdCmdTbl.Status status = SdCmdTbl.Status.Failure;
            String keyName = "EPClient.ServerOr64";
            SdProdSettingTbl.State result = SdProdSettingTbl.State.Undefined;

            try
            {
                SdSystem sysInfo = DbVarClass<SdSystem>.Lookup(Db, App.Current.ExecutionDir);

                // A server platform yields Is64_LT even on a 32-bit architecture. Only a
                // non-server 32-bit system gives Is32_LT.
                if (sysInfo.Architecture == SdOs.OsArchitecture.Bits64 || sysInfo.PlatformType == SdOs.OsPlatformType.Server) //isX64Os_LT
                {
                    result = SdProdSettingTbl.State.Is64_LT;
                }
                else //isX86Os_LT
                {
                    result = SdProdSettingTbl.State.Is32_LT;
                }
                status = SdCmdTbl.Status.Success;
            }
            catch (Exception)
            {
                // When the lookup throws, Undefined is written and Run returns NoData.
                status = SdCmdTbl.Status.NoData;
            }
            new SdProdSetting(keyName, result, "EPClient").Write(Db);
            return status;
        }
    }
}

/*
 * Turns the "EnableIds" attribute from the client configuration into an on/off product setting
 * stored as "EPClient.IPSStatus". The attribute is read through ClientConfigParser at the
 * SecuritySetting XPath. Each return path writes the setting first, so a value is recorded even on
 * failure.
 */
using System;

using Alvovio.Diag.Framework;
using Alvovio.Diag.Tables;
using static Alvovio.Diag.Tables.TextFileTransform;
using Alvovio.Diag.Os;
using Alvovio.Help.DC;

namespace Alvovio.Diag.Products
{
    public class IPSStatus : DataFormatter
    {
        public override SdCmdTbl.Status Run()
        {
            SdCmdTbl.Status status = SdCmdTbl.Status.Success;
            String keyName = "EPClient.IPSStatus";
            SdProdSettingTbl.State result = SdProdSettingTbl.State.Undefined;

            try
            {
                string clientXmlXpath = "/TridentConfig/Profile/GlobalGroups/SecuritySettingZone/SecuritySetting";
                string clientAttribute = "EnableIds";

                ClientConfigParser cCP = new ClientConfigParser(this, clientXmlXpath, clientAttribute);
                // When decryption fails, the setting is written as Undefined and Run returns
                // NoData before the attribute is read.
                if (cCP.DecryptionFailed)
                {
                    result = SdProdSettingTbl.State.Undefined;
                    status = SdCmdTbl.Status.NoData;
                    new SdProdSetting(keyName, result, "EPClient").Write(Db);
                    return status;
                }

                string attribute = cCP.Attribute;
                // "0" gives Off and "1" gives On. Any other value, or an empty one, keeps
                // Undefined and reports NoData.
                if (attribute != string.Empty) 
                {
                    if (attribute.Equals("0"))
                    {
                        result = SdProdSettingTbl.State.Off; //Off
                    }
                    else if (attribute.Equals("1"))
                    {
                        result = SdProdSettingTbl.State.On; //On
                    }
                    else
                        status = SdCmdTbl.Status.NoData;
                }
                else
                    status = SdCmdTbl.Status.NoData;
            }
            catch (Exception)
            {
                // An exception leaves the result at whatever it held, usually Undefined, and that
                // value is still written below.
                status = SdCmdTbl.Status.Error;
            }
            new SdProdSetting(keyName, result, "EPClient").Write(Db);
            return status;
        }
    }
}

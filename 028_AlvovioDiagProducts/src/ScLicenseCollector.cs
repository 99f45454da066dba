/*
 * Runs a license-listing command for the local machine through cmd.exe and has the framework
 * collect its JSON output as NBULicense.JSON in the private collection area, where ScLicenseParser
 * later reads it.
 */
using System;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Os;
using Alvovio.Diag.Tables;

namespace Alvovio.Diag.Products
{
    public class ScLicenseCollector : Collector
    {
        public override SdCmdTbl.Status Run()
        {
             string sd_path = @"%programfiles%\\Gardetec\\NetBackup\\bin\\admincmd";
             // Environment variables in the install path are expanded against Db before the
             // executable name is attached.
             string Query = Expand.Value(Db, Expand.By.EnvVariables, sd_path);  
             ScExternalCmd ExternalCmd = new ScExternalCmd();

             Query = ExternalCmd.SetFilePath(Query, "bpminlicense.exe");
             ExternalCmd.Name = "BpMinLicenseInfo";
             ExternalCmd.ExeName = "cmd.exe";
             ExternalCmd.ExePath = "%windir%\\system32";
             // The whole command, host name flag and -json switch included, sits inside one pair
             // of quotes and follows /C.
             string command_string = string.Format(@"""{0}"""  , Query + " -M " +  System.Environment.MachineName + " -json >");
             ExternalCmd.ExeOptions = " /C " + command_string;
             ExternalCmd.OutputFilename = "NBULicense.JSON";
             ExternalCmd.ExpandBy = Expand.By.SystemVariables;
             ExternalCmd.FileDestination = ScExternalCmd.CollectionDestType.Private;
             ExternalCmd.RunUnrestricted = true;                
             ExternalCmd.Collect(this);
             // Returns Ok once Collect returns, whatever the command itself reported.
             return SdCmdTbl.Status.Ok;
        }
        
    }
}

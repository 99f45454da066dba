/*
 * Writes the Intranet zone's site mappings and its credential logon policy to a text file, then
 * marks the file for collection under the product's text-file group. The script collector is built
 * with no database and is used only for its file methods. These run in order: open, append, close,
 * then collect.
 */
using Alvovio.Diag.Framework;
using Alvovio.Diag.Tables;
using System;
using System.Collections.Generic;
using System.IO;
using Alvovio.Diag.Framework.WinApi.UrlSecurity;
namespace Alvovio.Diag.Products
{
    public class ScTrustedSites: Collector
    {
        #region Public Properties
        public override string ProgressOperation
        {
            get { return "ScTrustedSites_LT"; }
        }
        #endregion
        #region Public Methods
        /// <summary>
        /// Collects trusted sites list and save it to file
        /// </summary>
        public override SdCmdTbl.Status Run()
        {
            // The database argument is null because only the file-handling members are used here.
            SqlScriptCollector sqlScriptCollector = new SqlScriptCollector(null, Db);
            try
            {

                string fullPath = Path.Combine(App.Current.PrivateTempDir, "IntranetTrustedSites.txt");

                if (!sqlScriptCollector.OpenFile(fullPath))
                {
                    return SdCmdTbl.Status.Error;
                }

                // Each returned mapping is written as its own line, in the order returned.
                List<string> content = InternetSecurityManager.GetZoneMapping(UrlZone.UrlzoneIntranet);
                foreach (string line in content)
                {
                    sqlScriptCollector.AppendToFile(line);
                }

                InternetZoneManager zone = new InternetZoneManager();
                CredentailUse policy = zone.GetZonePolicyCredentialUse(UrlZone.UrlzoneIntranet);

                sqlScriptCollector.AppendToFile("User Authentication Set to:");
                // A policy value outside these four cases writes only the heading, with no setting
                // line under it.
                switch (policy)
                {
                    case CredentailUse.UrlPolicyAllow:
                        sqlScriptCollector.AppendToFile("Automatically logon with current username and password");
                        break;
                    case CredentailUse.UrlPolicyDisallow:
                        sqlScriptCollector.AppendToFile("Prompt for user name and password");
                        break;
                    case CredentailUse.UrlPolicyAutologonOnlyinIntranetZone:
                        sqlScriptCollector.AppendToFile("Automatic logon only in Intranet zone (Prompt the user for permission if the resource is not located in the Intranet zone)");
                        break;
                    case CredentailUse.UrlPolicyAutologonWithNoUserName:
                        sqlScriptCollector.AppendToFile("Anonymous Logon (Only allow users to log on anonymously, so their credentials are not exposed)");
                        break;
                }

                sqlScriptCollector.CloseFile();

                // Copy the file.
                sqlScriptCollector.CollectFile(fullPath, String.Empty, ForProduct + "TextFiles");

                return SdCmdTbl.Status.Ok;
            }
            catch (Exception ex)
            {
                // Mark command as corrupted in command log.
                (new CmdLogEntry(Source, SdCmdLogTbl.EntryType.ExpectedOther, ex.Message)).Write(Db);
            }
            // Reached only after an exception is logged. Failures here report Error, not the
            // Corrupt status the policy collectors return.
            return SdCmdTbl.Status.Error;
        }
        #endregion
    }
}

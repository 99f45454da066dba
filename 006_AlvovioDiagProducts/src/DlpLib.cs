/*
 * Provides small version helpers, plus a reporter gate that lets Enforce reporters run only with a
 * usable Oracle credential.
 */
using System;
using System.IO;
using Alvovio.Diag.Database;
using Alvovio.Diag.Framework.SReporter;
using Alvovio.Diag.Tables;
using Alvovio.Help;
using Alvovio.Diag.Database.ProdScan;

namespace Alvovio.Diag.Products
{
    class DlpLib
    {
        /// <summary>
        /// Only the short name "EDPA" selects the agent version. Any other name, including null,
        /// gets the server version.
        /// </summary>
        internal static string GetVersion(string shortName, string agentVersion, string serverVersion)
        {
            if (shortName == "EDPA")
            {
                return agentVersion;
            }
            else return serverVersion;
        }
        /// <summary>
        /// Returns the first line of the file, or null when the file is empty or cannot be opened
        /// or read.
        /// </summary>
        internal static string GetVersionFromFile(string filename)
        {
            try
            {
                using (StreamReader sr = new StreamReader(filename))
                    return sr.ReadLine();

            }
            catch (Exception)
            {
            }
            return null;
        }
    }
    public class IsPsReportRun : IfReporter
    {
        public override string ShortName { get { return "Enforce"; } }

        // this function is used to validate oracle credential
        protected override bool AreReportersRun()
        {
            // False both when no credential is found and when one is found with a status other
            // than Ok.
            return PsEnforce.IsCredValid();
        }
    }
}

using System.Collections.Generic;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Tables;
using Alvovio.Help.DC;
using Microsoft.Win32;

namespace Alvovio.Diag.Os
{
    /// <summary>
    /// Writes the .NET Framework versions installed (the NDP keys of the framework setup), each as
    /// "v" and its version.
    /// </summary>
    public class ScDotNet : Collector
    {
        const string NdpKey = @"SOFTWARE\Microsoft\NET Framework Setup\NDP";

        public override SdCmdTbl.Status Run()
        {
            var dotNet = new DotNet { VersionList = new List<string>() };
            using (RegistryKey ndp = Registry.LocalMachine.OpenSubKey(NdpKey))
            {
                if (ndp != null)
                {
                    foreach (string name in ndp.GetSubKeyNames())
                    {
                        if (!name.StartsWith("v"))
                            continue;
                        using (RegistryKey key = ndp.OpenSubKey(name))
                        {
                            // v4 keeps its version under its Full (or Client) profile key
                            object version = key.GetValue("Version") ?? Registry.GetValue(key.Name + @"\Full", "Version", null)
                                             ?? Registry.GetValue(key.Name + @"\Client", "Version", null);
                            dotNet.VersionList.Add(version != null ? "v" + version : name);
                        }
                    }
                }
            }
            dotNet.IsInstalled = dotNet.VersionList.Count > 0;
            OsInfo.Current.DotNet = string.Join(",", dotNet.VersionList);
            OsInfo.Current.DotNetMax = dotNet.MaxVersion;
            OsInfo.Current.DotNetClr = System.Environment.Version.ToString();
            Sql.TransactionBegin(Db);
            dotNet.Write(Db);
            Sql.TransactionEnd(Db);
            return SdCmdTbl.Status.RanOk;
        }
    }
}

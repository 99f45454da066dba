/*
 * Collects page-file information. Run stores the registry values under the Memory Management key,
 * then reads PagingFiles back and parses each line into a path plus optional initial and maximum
 * sizes in MB. A "?:\" prefix is resolved to the system drive root, and only files that exist are
 * added, with formatted initial, current and maximum sizes. Everything runs in one transaction on
 * the collector's Db, and an error in one entry is reported with the raw value and skipped.
 */
using System;
using System.Security.Principal;
using System.IO;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Framework.WinApi;
using Microsoft.Win32;
using System.Linq;
using Alvovio.Diag.Tables;
using Alvovio.Help;
namespace Alvovio.Diag.Os
{
   public class ScPageFile : Collector
    {
        RegistryCollector rc;
        StRegValue pagefileKeyValue;

        public override SdCmdTbl.Status Run()
        {
            var pf = new PageFile();
           
            Sql.TransactionBegin(Db);
            // Root of the system directory, such as C:\ for C:\Windows\System32; it replaces "?:\"
            // below.
            string systemBootFolder = Directory.GetDirectoryRoot(Environment.SystemDirectory);  
            rc = new RegistryCollector(Db);            
            rc.CollectKeyValues("HKEY_LOCAL_MACHINE\\SYSTEM\\CurrentControlSet\\Control\\Session Manager"+
                                "\\Memory Management", SystemView.NativeView);
            // Reads the value back from what CollectKeyValues just stored, so the collect call
            // must come first.
            pagefileKeyValue = StRegValue.LookupByPath(Db, "HKEY_LOCAL_MACHINE\\SYSTEM\\CurrentControlSet"
                                + "\\Control\\Session Manager\\Memory Management", "PagingFiles", SystemView.NativeView);

            if (pagefileKeyValue != null && !string.IsNullOrEmpty(pagefileKeyValue.Value))
            {
                try
                {
                    string value = pagefileKeyValue.Value;
                    // Entries are separated by newlines, and empty entries from the split are
                    // dropped.
                    string[] filesPath = value.Split(new char[] { '\n' }, StringSplitOptions.RemoveEmptyEntries);
                    foreach (string pageFileSpec in filesPath)
                    {
                        // "?:\pagefile.sys 1024 4096" gives the path C:\pagefile.sys, an initial
                        // size of 1024 MB and a maximum of 4096 MB, stored as 1073741824 and
                        // 4294967296 bytes.
                        string[] fileSpec = pageFileSpec.Split(' ');
                        try
                        {
                            if (fileSpec[0].Contains("?"))
                            {
                                fileSpec[0] = fileSpec[0].Replace("?:\\", systemBootFolder);
                            }
                            System.IO.FileInfo fi = new System.IO.FileInfo("" + fileSpec[0]);
                            long initialSize = 0;
                            long maxSize = 0;
                            // With fewer than three fields, such as a bare path, both sizes stay
                            // 0.
                            if (fileSpec.Length >= 3)
                            {
                                // Convert.ToInt64 throws on non-numeric text, and the inner catch
                                // reports it for this entry only.
                                initialSize = Convert.ToInt64(fileSpec[1]) * 1024 * 1024;
                                maxSize = Convert.ToInt64(fileSpec[2]) * 1024 * 1024;
                            }
                            if (fi.Exists)
                            {
                                // The current size comes from the file's actual length, not from
                                // the registry.
                                pf.PageFileList.Add(new PageFileProperties(fi.FullName,
                                                    SdConvert.FormatSize(initialSize),
                                                    SdConvert.FormatSize(long.Parse(fi.Length.ToString())),
                                                    SdConvert.FormatSize(maxSize)));
                            }
                        }
                        catch (Exception ex)
                        {
                            ex.ReportToAlvovio("Value: " + pagefileKeyValue.Value + " pagefilespec: " + pageFileSpec + " FileInfo: " + fileSpec[0]);
                        }
                        Write(Db, pf);
                    }
                }
                catch (ArgumentException argumentEx)
                {
                    // Reports the whole registry value; the transaction still ends below.
                    argumentEx.ReportToAlvovio(pagefileKeyValue.Value);;
                }
            }
            Sql.TransactionEnd(Db);
            // Returns Complete however many entries failed.
            return SdCmdTbl.Status.Complete;
        }

        void Write(Db db, PageFile pagefile)
        {
            pagefile.Write(db);
        }
    }
}

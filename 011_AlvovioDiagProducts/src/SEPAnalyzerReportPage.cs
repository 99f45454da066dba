/*
 * Builds the SEP analyzer page. The constructor looks for the Word interop assembly under the
 * Windows assembly folder; if it finds it, it tries to load a Word-based ISEPAnalyzerDocView from
 * SdvData.dll. If no assembly is found, loading throws, or it returns null,
 * SEPAnalyzerFlowDocument is used instead. Either way the view goes into a SEPAnalyzerButtonVM
 * along with the Office flag and assembly name, and its View becomes the page content.
 */
using System;
using System.Collections.Generic;
using Alvovio.Diag.Ui.Net3;
using Alvovio.Diag.Framework;
using System.Reflection;
using System.IO;
using Alvovio.Help.Factory;
using Alvovio.Diag.Ui.Net4;
using Alvovio.Diag.SEPAnalyazer;

namespace Alvovio.Diag.Products
{
    class SEPAnalyzerReportPage : NavBarPage
    {
        public const string Name = "SEPAnalyzer_LT";

        private SEPAnalyzerButton _Ui;

        public SEPAnalyzerReportPage()
        {
            base.Name = Name;
            // The outer catch swallows any exception, including one on the fallback path, which
            // leaves PageContent unset.
            try
            {
                bool isOfficePresent = false;
                bool WordDocLoaded = false;
                AssemblyName assemblyName = GetOfficeInteropAssembly();

                ISEPAnalyzerDocView doc = null;
                if (assemblyName != null)
                {
                    isOfficePresent = true;
                    try
                    {
                        // A load failure is swallowed and control falls through to the fallback,
                        // with isOfficePresent still true and assemblyName still set.
                        doc = ObjectFactory.CreateFromFile<ISEPAnalyzerDocView>(Path.Combine(App.Current.ExecutionDir, "SdvData.dll"), "Alvovio.Diag.Ui.Net4.SEPAnalyzerWordDocument");
                        if (doc != null)
                        {
                            SEPAnalyzerButtonVM vm = new SEPAnalyzerButtonVM(doc, isOfficePresent, assemblyName);
                            this.PageContent = _Ui = vm.View;
                            WordDocLoaded = true;
                        }
                    }
                    catch
                    {
                    }
                }
                if (!WordDocLoaded)
                {
                    SEPAnalyzerButtonVM vm = new SEPAnalyzerButtonVM(new SEPAnalyzerFlowDocument(), isOfficePresent, assemblyName);
                    this.PageContent = _Ui = vm.View;
                }
            }
            catch
            {
            }
        }
        /// <summary>
        /// Searches %systemroot%\assembly recursively first. Only if that finds nothing does it try
        /// each listed subdirectory in order, stopping at the first match. Returns the AssemblyName
        /// read from the found file's metadata, or null.
        /// </summary>
        private AssemblyName GetOfficeInteropAssembly()
        {
            List<string> GacSubDirs = new List<string> { 
                   "GAC", "GAC_32", "GAC_64", "GAC_MSIL", 
                   "NativeImages_v2.0.50727_32", 
                   "NativeImages_v2.0.50727_64", 
                   "NativeImages_v4.0.30319_32", 
                   "NativeImages_v4.0.30319_64"
            };
            string windowsDir = Environment.ExpandEnvironmentVariables("%systemroot%\\assembly");
            string outPath;
            bool found = CheckDirectory(windowsDir, out outPath);

            if (!found)
            {
                foreach (var subdir in GacSubDirs)
                {
                    var path = Path.Combine(windowsDir, subdir);
                    found = CheckDirectory(path, out outPath);
                    if (found)
                    {
                        break;
                    }
                }
            }

            if (found)
            {
                return AssemblyName.GetAssemblyName(outPath);
            }
            return null;
        }
        /// <summary>
        /// Searches the directory and all its subdirectories; reports whether a Word interop DLL
        /// was found and puts its full path in dllpath.
        /// </summary>
        private bool CheckDirectory(string path, out string dllpath)
        {
            if (Directory.Exists(path))
            {
                var dirInfo = new DirectoryInfo(path);
                var fileList = dirInfo.GetFiles("*Word.dll", SearchOption.AllDirectories);

                if (fileList != null && fileList.Length >= 1)
                {
                    foreach (var file in fileList)
                    {
                        // The "*Word.dll" pattern only narrows the listing. The exact match uses
                        // case-sensitive EndsWith, so a name differing only in case is skipped,
                        // and the first match in GetFiles order wins.
                        if (file.FullName.EndsWith("Microsoft.Office.Interop.Word.dll"))
                        {
                            dllpath = file.FullName;
                            return true;
                        }
                    }
                }
            }
            // The out parameter must be assigned on every path; it gets an empty string when the
            // directory is missing or nothing matches.
            dllpath = string.Empty;
            return false;
        }
    }
}

/*
 * Runs an executable that is first written out from a named resource, then deletes the written
 * file. The resource comes from an assembly loaded from ExecutionDir. Collect only proceeds when
 * extraction succeeds, and the base class then launches the program through ExePathExpanded.
 * Extraction and deletion use the raw ExePath joined with ExeName.
 */
using System;
using System.IO;
using System.Reflection;

using Alvovio.Help;
using Alvovio.Help.Globals;
using Alvovio.Diag.Framework;

namespace Alvovio.Diag.Os
{
    public class ScBatCmd : ScExternalCmd
    {
        #region Public Instance Properties

        public String ResourceDll { get; set; }
        public String ResourceName { get; set; }

        #endregion

        #region Protected Instance Methods

        protected override void Collect()
        {
            // If extraction fails, nothing is launched and nothing is deleted.
            if (this.ExtractResource())
            {
                base.Collect();
                this.DeleteFile();
            }
        }

        #endregion

        #region Pravits Helper Methods

        private bool ExtractResource()
        {
            try
            {
                string filePath = Path.Combine(BrileRoProperties.Current.ExecutionDir, this.ResourceDll);
                Assembly assembly = VerifiedAssembly.LoadFrom(filePath);

                using (Stream resStream = SdResource.GetStream(assembly, this.ResourceName))
                {
                    try
                    {
                        using (MemoryStream memStream = new MemoryStream())
                        {
                            ShStream.CopyTo(resStream, memStream);
                            // The whole resource is buffered in memory and written in one call,
                            // replacing any existing file at that path.
                            File.WriteAllBytes(this.GetExeFile(), memStream.ToArray());
                        }

                        return true;
                    }
                    catch (Exception e)
                    {
                        // Errors while copying or writing are reported, the resource stream is
                        // disposed, and the method falls through to return false.
                        e.ReportTo(ReportException.To.Nowhere);
                    }   // Ignore error
                }
            }
            catch (Exception e)
            {
                e.ReportTo(ReportException.To.Nowhere);
            }

            return false;
        }

        private String GetExeFile()
        {
            return Path.Combine(this.ExePath, this.ExeName);
        }

        private void DeleteFile()
        {
            try
            {
                File.Delete(this.GetExeFile());
            }
            catch (Exception) { }   // Ignores all exceptions
        }

        #endregion
    }
}

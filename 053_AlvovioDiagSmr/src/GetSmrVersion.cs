/*
 * Records the file version of SMRDll.dll from the execution directory as the text variable
 * "SMR.DllVersion" and reads it back later. Both the write and the read swallow database errors.
 */
namespace Alvovio.Diag.Smr
{
    using System.Diagnostics;
    using System.IO;
    using System.Security.Permissions;
    using Alvovio.Diag.Framework;
    using Alvovio.Diag.Tables;

    public static class GetSmrVersion
    {
        /// <summary>
        /// Callers need unmanaged-code permission. GetVersionInfo runs before the try, so a missing
        /// DLL throws to the caller instead of being swallowed.
        /// </summary>
        [SecurityPermissionAttribute(SecurityAction.Demand, UnmanagedCode=true)]
        public static void CollectSmrDllVersion()
        {
            FileVersionInfo fileVersionInfo = FileVersionInfo.GetVersionInfo(Path.Combine(App.Current.ExecutionDir, "SMRDll.dll"));
            SdVar SmrDllVersion = new SdVar();
            SmrDllVersion.Name = "SMR.DllVersion";
            SmrDllVersion.Source = new ObjectName().ToString();
            SmrDllVersion.Value = fileVersionInfo.FileVersion;
            SmrDllVersion.VarType = SdVarTbl.VarType.Text;
            try
            {
                using (Db db = App.Current.Sdb.OpenDb())
                {
                    SmrDllVersion.Write(db);
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Returns the stored version, or an empty string if the database cannot be opened or the
        /// variable cannot be read.
        /// </summary>
        public static string SmrDllVersion
        {
            get
            {
                try
                {
                    using (Db db = App.Current.Sdb.OpenDb())
                    {
                        return SdVar.Get<string>(db, "SMR.DllVersion", SdVarTbl.VarType.Text);
                    }
                }
                catch
                {
                    return string.Empty;
                }
            }
        }
    }
}

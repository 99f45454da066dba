/*
 * Opens the BrileRo.chm help file, choosing the launch route by the runtime type that
 * App.Current.Clr reports.
 */
using System.Diagnostics;
using System.Reflection;
using System.IO;
using System.Security.Permissions;
using System.Windows.Forms;
using Alvovio.Diag.Framework;

namespace Alvovio.Diag.Ui
{
    public class BrileRoHelp
    {
        [SecurityPermission(SecurityAction.Demand, UnmanagedCode = true)]
        public static void Show()
        {
            if (App.Current.Clr == Alvovio.Help.Globals.BrileRoProperties.ClrType.NETCF)
            {
                // The path comes from the executing assembly's folder, so hh.exe gets a full path
                // to the file whatever the working directory is.
                string curDir = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
                string cmdLine = Path.Combine(curDir, @"BrileRo.chm");
                Process.Start("hh.exe", cmdLine);
            }
            else
            {
                // Otherwise the file name stays relative, with no parent control, and opens at the
                // table of contents.
                System.Windows.Forms.Help.ShowHelp(null, "BrileRo.chm", HelpNavigator.TableOfContents);
            }
        }
    }

}

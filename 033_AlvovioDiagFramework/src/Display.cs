/*
 * A Run that, once DatabaseFullName is called, shows the temp-folder file name of the current user
 * database; any exception while reaching that value leaves the text empty.
 */
using System;
using System.Windows.Documents;

using System.Windows;
using System.Resources;
using Alvovio.Diag.Tables;
using Alvovio.Help;


namespace Alvovio.Diag.Framework
{
    public class Display : Run
    {
        public void DatabaseFullName()
        {
            this.Text = GetDatabaseName();
        }

        static private string GetDatabaseName()
        {
            try
            {
                return Alvovio.Help.Globals.UserSdb.Current.Sdb.FileNameInTemp;
            }
            catch (Exception)
            {
                return string.Empty;
            }
        }
    }
}

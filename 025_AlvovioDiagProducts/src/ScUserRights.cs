/*
 * Writes the rights granted to three accounts into two text files and collects both under
 * EVTextFiles. Run reuses one SqlScriptCollector, held in scriptCollector, for both files.
 * EVUserRights.txt gets the current Windows account and the vault service account, and
 * EVAnonRights.txt gets the anonymous user read from the registry. GetUserRights appends to
 * whichever file is open, so each file must be opened before its calls and closed after them.
 */
using System;
using System.Security.Cryptography;
using System.Security.Principal;
using System.Data;
using System.IO;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Os;
using Alvovio.Diag.Tables;
using Alvovio.Diag.Framework.WinApi;


namespace Alvovio.Diag.Products
    {
    public class ScUserRights : Collector
        {
        /// <summary>
        /// Run and GetUserRights both use this, and it has one file open at a time.
        /// </summary>
        private SqlScriptCollector scriptCollector;
        
        /// <summary>
        /// Executes the collector to gather and package the OS data.
        /// </summary>
        /// <returns>Returns when command was executed.</returns>
        public override SdCmdTbl.Status Run()
            {
            try
                {
                this.scriptCollector = new SqlScriptCollector(null, this.Db);


                //Retrieve User Accounts
                string FileName = Path.Combine(App.Current.PrivateTempDir, "EVUserRights.txt");
                if (!this.scriptCollector.OpenFile(FileName))
                    {
                    return SdCmdTbl.Status.NoData;
                    }

                // Get Current User Account.
                string UserName = WindowsIdentity.GetCurrent().Name;
                GetUserRights(UserName,"Current User Account:");

                //Get Vault Service Account
                string Vaultservice = EVUtils.GetAdminServiceUser(this.Db);
                GetUserRights(Vaultservice, "Vault Service Account :");
                this.scriptCollector.CloseFile();
                // The first file is closed and collected before the same collector opens the
                // second one.
                this.scriptCollector.CollectFile(FileName, null, "EVTextFiles");

                //Now get the anonymous user
                FileName = Path.Combine(App.Current.PrivateTempDir, "EVAnonRights.txt");
                if (!this.scriptCollector.OpenFile(FileName))
                    {
                    return SdCmdTbl.Status.NoData;
                    }
                string AnonymousUser = GetAnonymousUser();
                GetUserRights(AnonymousUser, "Anonymous User Account :");
                this.scriptCollector.CloseFile();
                this.scriptCollector.CollectFile(FileName, null, "EVTextFiles");
 

                return SdCmdTbl.Status.OK;
                }
            catch (Exception e)
                {
                this.scriptCollector.CloseFile();
                new CmdLogEntry(this.Source, SdCmdLogTbl.EntryType.Errors, e.Message).Write(this.Db);
                return SdCmdTbl.Status.AccessDenied;
                }
            }

        /// <summary>
        /// Writes the label, the account name and a separator line, then one line per matching
        /// right, then a closing separator. An empty name still produces the header and both
        /// separators but runs no query. Exceptions are caught here, so the next account still gets
        /// its section.
        /// </summary>
        private void GetUserRights(string UserName, string UserType)
            {
            try
                {
                this.scriptCollector.AppendToFile(UserType);
                this.scriptCollector.AppendToFile(UserName);
                this.scriptCollector.AppendToFile("*******************************************************************************************************");
                if (!String.IsNullOrEmpty(UserName))
                    {
                    // Single quotes in the name are doubled for the SQL literal. LIKE with % on
                    // both sides matches any Users value that contains the name, e.g. CORP\svc
                    // matches a row listing CORP\svc,CORP\admin.
                    string Query = string.Format("select Name from LSAUserRightsTbl where Users LIKE '%{0}%'", UserName.Replace("'", "''"));
                    DataTable dataTable = Sql.ExecuteRows(this.Db, Query);
                    if (dataTable != null && dataTable.Rows.Count > 0)
                        {
                        foreach (DataRow dataRow in dataTable.Rows)
                            {
                            this.scriptCollector.AppendToFile(dataRow["Name"].ToString());
                            }
                        }
                    }
                this.scriptCollector.AppendToFile("*******************************************************************************************************");
                }
            catch (Exception e)
                {
                new CmdLogEntry(this.Source, SdCmdLogTbl.EntryType.Errors, e.Message);
                }
            }


        /// <summary>
        /// Reads the AnonymousUser value from the stored registry data for the Enterprise Vault
        /// key. It returns an empty string when the value is missing or the lookup throws, and
        /// GetUserRights then writes an empty name with no rights.
        /// </summary>
        private string GetAnonymousUser()
            {
            try
                {
                //Anonymous user account is not a domain user
                StRegValue RegValue = StRegValue.LookupByPath(this.Db, "HKEY_CURRENT_USER\\Software\\KVS\\Enterprise Vault", "AnonymousUser",SystemView.kApplications);
                if (RegValue != null && RegValue.Exists)
                    {
                    return RegValue.Value;
                    }
                }
            catch
                {
                }
            return string.Empty;
            }
        }
    }

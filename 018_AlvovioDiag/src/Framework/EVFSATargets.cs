/*
 * Lists every file-server volume in a five-column table, one row per volume from a join of volumes
 * to their file servers. Each row shows server and volume, server type, pass-through setting,
 * backup mode and effective archiving state. While rows are built, alert key-values are written
 * for targets in backup mode or with archiving disabled. Alerts already written stay stored even
 * if a later exception drops the table, because the catch only logs the message.
 */
using System;
using System.Windows.Documents;
using System.Windows;
using System.Data;

using Sd = Alvovio.Diag;
using Alvovio.Diag;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Tables;
using TC = System.Windows.Controls;

namespace Alvovio.Diag.Framework
{
    public class EVFSATargets : FlowDoc3
    {
        public override void CreateDoc()
        {
            try
            {
                System.Windows.Documents.Table MainTable = new System.Windows.Documents.Table();

                // These are localized keys: the header cells render them through RunLt.
                string[] tablecolumnnames = {"ServerName_LT", "TargetType_LT", "PassThrough_LT", "BackupMode_LT", "Archving_LT"};

                // header row
                System.Windows.Documents.TableRow headerrow = new System.Windows.Documents.TableRow();
                headerrow.FontWeight = FontWeights.Bold;
                {
                    for (int i = 0; i < 5; ++i)
                    {
                        TableColumn column = new TableColumn();
                        column.Name = tablecolumnnames[i];
                        column.Width = new GridLength(0, GridUnitType.Auto);
                        MainTable.Columns.Add(column);

                        headerrow.Cells.Add(new TableCell(new Paragraph(new RunLt(column.Name))));
                    }
                    MainTable.RowGroups.Add(new TableRowGroup());
                    MainTable.RowGroups[0].Rows.Add(headerrow);
                }

                MainTable.Style = FlowDocument.Resources["SdFontStyle"] as System.Windows.Style;
                MainTable.BorderThickness = new Thickness(1);

                // now populate the table
                string stmt = string.Format("SELECT FS.DnsName,  FSV.VolumeName, FS.FileServerType, FS.IsUsePassThroughRead,  FS.PassThroughDiskCacheLocation, FS.BackupMode, FS.Archive, FSV.Archive as VolArchive from dbo_FileServerVolumeEntry FSV JOIN dbo_FileServerEntry FS on FSV.FileServerEntryId = FS.FileServerEntryId ");
                // With DbException.Throw.No, a failed query does not throw here. A null or empty
                // result returns before Blocks.Add, so not even the header row is shown.
                DataTable volsnapTable = Sql.ExecuteRows(base.Db, stmt, DbException.Throw.No);
                if (volsnapTable == null || volsnapTable.Rows.Count <= 0)
                {
                    return;
                }
                foreach (DataRow row in volsnapTable.Rows)
                {
                    System.Windows.Documents.TableRow datarow = new System.Windows.Documents.TableRow();
                    datarow.Style = FlowDocument.Resources["SdFontStyle"] as System.Windows.Style;

                    // For example, DnsName "fs1" and VolumeName "vol1" give "fs1\vol1". This text
                    // is both the first cell and the name used in alert messages.
                    string ServerDns = string.Format("{0}\\{1}", row["DnsName"].ToString(), row["VolumeName"].ToString());
                    datarow.Cells.Add(new TableCell(new Paragraph(new Run(ServerDns))));

                    //Filerservertype
                    int FileServerType = int.Parse(row["FileServerType"].ToString());
                    string TargetType = "";
                    // Codes 0 to 4 have labels; any other code leaves the cell empty.
                    switch (FileServerType)
                    {
                        case 0:
                            TargetType = "Unknown";
                            break;
                        case 1:
                            TargetType = "NetApp";
                            break;
                        case 2:
                            TargetType = "Other";
                            break;
                        case 3:
                            TargetType = "Windows";
                            break;
                        case 4:
                            TargetType = "Celerra";
                            break;
                    }

                    datarow.Cells.Add(new TableCell(new Paragraph(new Run(TargetType))));

                    //PassThrough
                    int Passthrough = int.Parse(row["IsUsePassThroughRead"].ToString());
                    string PassThroughMode = "";
                    // Only 0 means pass-through is off; any other value shows the disk cache
                    // location instead.
                    if (Passthrough == 0)
                    {
                        PassThroughMode = "Not Enabled (Default)";
                    }
                    else
                    {
                        PassThroughMode = row["PassThroughDiskCacheLocation"].ToString();
                    }
                    datarow.Cells.Add(new TableCell(new Paragraph(new Run(PassThroughMode))));

                    // Backup mode
                    int BkupMode = int.Parse(row["BackupMode"].ToString());
                    string BkupModeEnabled = "";
                    if (BkupMode == 0)
                    {
                        // hardcoded/En
                        BkupModeEnabled = "Target NOT in Backup Mode";
                    }
                    else
                    {
                        // hardcoded/En
                        BkupModeEnabled = "Target in Backup Mode";
                        // An alert is written for each volume row, so a server with three volumes
                        // in backup mode writes three alerts that differ in the server\volume
                        // text.
                        SdKeyValue fstatgtsid = new SdKeyValue("EV", "EVAlerts", "FSATargetBackupMode", string.Format("FSA Target ({0}) in Backup Mode", ServerDns), SdKeyValueTbl.Status.Alert);
                        fstatgtsid.Write(Db);
                    }
                    datarow.Cells.Add(new TableCell(new Paragraph(new Run(BkupModeEnabled))));


                    //Targetlevel Archive flag. There is also a volumelevel archive flag
                    int TgtArchive = int.Parse(row["Archive"].ToString());
                    string TargetArchiveEnabled = "";
                    // Archiving counts as enabled only when both the server flag and the volume
                    // flag are nonzero. For example, Archive 1 with VolArchive 0 gives "Disabled".
                    if (TgtArchive == 0)
                    {
                        TargetArchiveEnabled = "Disabled";
                    }
                    else
                    {
                        // VolArchive is parsed only when the server flag is nonzero, so a bad
                        // volume value fails only in that case.
                        int VolArchive = int.Parse(row["VolArchive"].ToString());
                        if (VolArchive == 0)
                        {
                            TargetArchiveEnabled = "Disabled";
                        }
                        else
                        {
                            TargetArchiveEnabled = "Enabled";
                        }
                    }
                    // The alert fires for any "Disabled" result, whether the server flag or the
                    // volume flag caused it.
                    if (TargetArchiveEnabled.CompareTo("Disabled") == 0)
                    {
                        SdKeyValue fstadisarchive = new SdKeyValue("EV", "EVAlerts", "FSATargetArchive", string.Format("FSA Target ({0}) Archiving Disabled", ServerDns), SdKeyValueTbl.Status.Alert);
                        fstadisarchive.Write(Db);
                    }

                    datarow.Cells.Add(new TableCell(new Paragraph(new Run(TargetArchiveEnabled))));

                    MainTable.RowGroups[0].Rows.Add(datarow);
                }

                FlowDocument.Blocks.Add(MainTable);

            }
            catch (System.Exception E)
            {
                // Logs only the exception message. The table is not added, but rows and alerts
                // already processed were built or written.
                new CmdLogEntry(new ObjectName(this), SdCmdLogTbl.EntryType.Error, E.Message).Write(Db);
            }
                     
        }
    }
}

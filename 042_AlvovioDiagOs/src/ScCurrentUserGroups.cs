/*
 * Lists the security groups of the Windows account running the process and stores each group's SID
 * and account name in the database, all inside one transaction. Group names are resolved in
 * parallel on a SymThreadPool. The calling thread polls the pool, advances progress and checks for
 * cancellation while it waits. Workers add to the shared _CurrentGroups list, and both sides take
 * a lock on that list. Only after the pool finishes are the collected pairs written as
 * CurrentUserGroups rows.
 */
using System.Security.Principal;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Tables;
using System.Collections.Generic;

namespace Alvovio.Diag.Os
{
    public class ScCurrentUserGroups : Collector
    {
        /// <summary>
        /// Pairs of SID string (key) and resolved account name (value), filled concurrently by
        /// AddGroup; every access locks the list itself.
        /// </summary>
        private List<KeyValuePair<string, string>> _CurrentGroups;
        public override SdCmdTbl.Status Run()
        {
            ResetProgress(Alvovio.Help.ProgressModeType.Unknown, new Alvovio.Help.LtStringEx("GetUserGroup_LT"));
            // Rows are written only at the end, so a cancellation or failure rolls the whole
            // collection back.
            Sql.TransactionBegin(Db);
            try {
                WindowsIdentity wi = null;
                wi = WindowsIdentity.GetCurrent();
                if ((wi != null) && wi.IsAuthenticated) {
                    IdentityReferenceCollection groupCol = wi.Groups;
                    ResetProgress(Alvovio.Help.ProgressModeType.Determinate, new Alvovio.Help.LtStringEx("GetUserGroup_LT"), groupCol.Count);
                    _CurrentGroups = new List<KeyValuePair<string, string>>();
                    Diag.Framework.SymThreadPool tp = new Diag.Framework.SymThreadPool(10);
                    foreach (IdentityReference group in groupCol) {
                        // A per-iteration local gives each queued lambda its own group to capture.
                        IdentityReference threadlocal_group = group;
                        tp.Begin((p) => { AddGroup(threadlocal_group); });
                    }
                    // Number of list entries already counted toward progress. Each poll adds only
                    // the new ones: with 3 entries after one poll and 5 after the next, progress
                    // advances 3 times and then 2 times.
                    int count = 0;
                    try {
                        // Wait(250) returns false while work is still pending, so this loop wakes
                        // at most every 250 ms to check for cancellation.
                        while (!tp.Wait(250)) {
                            CheckForCancel();
                            lock (_CurrentGroups) {
                                for (; count < _CurrentGroups.Count; count++) {
                                    IncrementProgress();
                                }
                            }
                        }
                    }
                    catch (System.OperationCanceledException) {
                        // Stops the remaining lookups before the cancellation reaches the outer
                        // handler, which rolls back and rethrows.
                        tp.Cancel();
                        throw;
                    }
                    #pragma warning disable
                    lock (_CurrentGroups) {
                        foreach (KeyValuePair<string, string> kv in _CurrentGroups) {
                            new CurrentUserGroups(kv.Key, kv.Value).Write(Db);
                        }
                    }
                    #pragma warning restore
                }
                Sql.TransactionEnd(Db);
                return SdCmdTbl.Status.Completed;
            }
            catch (System.OperationCanceledException) {
                Sql.TransactionRollBack(Db);
                throw;
            }
            catch(System.Exception ex) {
                // Any other error discards the partial rows, reports the exception to the database
                // and returns Failed instead of throwing.
                Sql.TransactionRollBack(Db);
                ex.ReportTo(Alvovio.Help.ReportException.To.Database, this.Db);
                return SdCmdTbl.Status.Failed;
            }
        }
        /// <summary>
        /// Runs on a pool thread. It stores the SID with its NTAccount name, or with the SID string
        /// itself when translation fails.
        /// </summary>
        private void AddGroup(IdentityReference group)
        {
            // The cast relies on WindowsIdentity.Groups holding SecurityIdentifier entries.
            SecurityIdentifier sid = ((SecurityIdentifier)group);
            bool b = sid.IsValidTargetType(typeof(NTAccount));
            if (b) {
                // The SID string is the fallback name for SIDs that cannot be translated, such as
                // those of unreachable domains.
                string name = group.Value;
                try {
                    NTAccount nt = (NTAccount)sid.Translate(typeof(NTAccount));
                    name = nt.Value;
                }
                catch { }
                lock (_CurrentGroups) {
                    _CurrentGroups.Add(new KeyValuePair<string, string>(group.Value, name));
                }
            }
        }
    }
}

namespace Alvovio.Diag.Ui
{
    using System;
    using System.Diagnostics;
    using System.Security.Permissions;

    using Alvovio.Diag.Tables;
    using Alvovio.Diag.Framework;
    using Alvovio.Diag.Framework.Win.SMR;
    using Alvovio.Diag.Smr;

    /// <summary>
    /// Class to handle SMR writes into the db
    /// </summary>
    public class SpeSave
    {
        /// <summary>
        /// Saves the given smrProgramList
        /// </summary>
        /// <param name="smrProgramList">The list to save in the database</param>
        /// <param name="defStatus">The definition status for saving SmrDef</param>
        /// <param name="def">The smr definition</param>
        public void Save(SmrProgramList smrProgramList, Alvovio.Diag.Framework.Win.SMR.Smr.DefStatusType defStatus, SmrDefinitions def)
        {
            // The whole save runs in one transaction; failing entries are skipped inside it rather
            // than aborting it.
            using (Db db = App.Current.Sdb.OpenDb())
            {
                ////write entire transaction
                Sql.TransactionBegin(db);

                // Write status row
                new SpeStatus().Save(db, true, defStatus, def);

                // Write SmrProgram from list
                foreach (SmrProgram smrProgram in smrProgramList)
                {
                    // A failure on one program skips only that program, so the rest are still
                    // saved.
                    try
                    {
                        Alvovio.Diag.Tables.SmrFile smrFile = new Alvovio.Diag.Tables.SmrFile();

                        smrFile.SmrType = smrProgram.Type;
                        smrFile.Name = Alvovio.Diag.Framework.Smr.GetFilenameOrRegistryName(smrProgram.Target, smrProgram.Type);
                        smrFile.Status = LpaData.GetProgramStatus(smrProgram);
                        smrFile.SmrTarget = smrProgram.Target;
                        smrFile.SmrDisposition = smrProgram.Disposition.ToString();
                        smrFile.SmrReason = smrProgram.Reason.ToString();
                        smrFile.SmrRecommendedAction = smrProgram.RecommendedAction.ToString();
                        
                        // Must run before Write so that hashes, version details and reputation are
                        // stored with the row.
                        this.SetHashAndRep(db, smrProgram, smrFile);

                        smrFile.Write(db);

                        // Write SideEffects for this smrProgram
                        foreach (Alvovio.Diag.Framework.Win.SMR.SmrSideEffect se in smrProgram.GetSideEffects())
                        {
                            try
                            {
                                // RowId is read after smrFile.Write, which ties each side effect
                                // to the row just saved.
                                Alvovio.Diag.Tables.SmrSideEffect smrSideEffect = new Alvovio.Diag.Tables.SmrSideEffect(smrFile.RowId, se.Target, se.Type.ToString());
                                smrSideEffect.Write(db);
                            }
                            catch (Exception)
                            {
                                // Skip this entry if error happened
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        // The exception is swallowed; nothing is logged.
                        e.ToString();
                    }
                }

                Sql.TransactionEnd(db);
            }
        }

        [SecurityPermission(SecurityAction.Demand, UnmanagedCode = true)]
        private void SetHashAndRep(Db db, SmrProgram smrProgram, Alvovio.Diag.Tables.SmrFile smrFile)
        {
            // ExeScanner entries are written without hashes, version details or reputation.
            if (smrProgram.Type != Alvovio.Diag.Framework.Win.SMR.ProgramType.ExeScanner)
            {
                try
                {
                    SmrFileTarget smrFileTarget = smrProgram.AsFileTarget();
                    smrFile.SmrMD5 = SpeSmrItem.ConvertHash(HashAlgorithm.MD5, smrFileTarget);
                    smrFile.SmrSHA256 = SpeSmrItem.ConvertHash(HashAlgorithm.SHA256, smrFileTarget);

                    try
                    {
                        FileVersionInfo fvi = FileVersionInfo.GetVersionInfo(smrFileTarget.FileSystemPath);
                        smrFile.FileCompany = fvi.CompanyName;
                        smrFile.FileProduct = fvi.ProductName;
                        smrFile.FileVersion = fvi.FileVersion;
                    }
                    catch (System.Exception)
                    {
                        // Some files that do not contain VersionInfo will raise 
                        // Exception in GetVersionInfo. We can just skip this since
                        // these are not mandatory information.
                    }

                    smrFileTarget.GetReputationInformation();
                    // The reputation row is keyed by MD5, so the MD5 must be set before this call.
                    SmrFileRep.WriteLpRep(db, smrFileTarget.GetReputationInformation(), smrFile.SmrMD5);

                }
                catch (Exception)
                {
                    // skip this file if error happened
                }
            }
        }
    }
}

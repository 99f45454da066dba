/*
 * Pairs a file record with an in-memory SmrRep built from a reputation reply, without writing
 * anything to the database. Resubmit sends a list of files to the reputation service in batches
 * and returns one SmrFileRepEx for each file whose result could be fetched. AddToList submits one
 * batch, waits for it and collects the results. Files whose lookup fails are left out without any
 * error being raised.
 */
using System;
using System.Collections.Generic;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Framework.Win.SMR;
using Alvovio.Diag.Tables;

namespace Alvovio.Diag.Smr
{
    public class SmrFileRepEx : SmrFileRep
    {
        public SmrRep SmrRep { get; set; }

        /// <summary>
        /// Builds SmrRep through the same Reputation and Prevelance mappings that SmrFileRep uses.
        /// </summary>
        public SmrFileRepEx(SmrFileRep smrFileRep, SmrReputation smrReputation)
            : base (smrFileRep.FileId, smrFileRep.FullPath, smrFileRep.MD5Hash, smrFileRep.SHA256Hash)
        {
            SmrRep = new SmrRep(FileId, SmrFileRep.Reputation(smrReputation.Reputation, smrReputation.FirstSeen), smrReputation.FirstSeen, SmrFileRep.Prevelance(smrReputation.PrevalenceBand));
        }

        public SmrFileRepEx(long fileId, string fullPath, string md5Hash, string sha256) : base (fileId, fullPath, md5Hash, sha256)
        { }

        #region  Resubmit - resubmit
        /// <summary>
        /// An empty input returns an empty list and creates no query. Because cnt is tested before
        /// it is incremented, a batch is flushed when cnt was 51, i.e. on the 52nd file; 120 files
        /// give batches of 52, 52 and 16.
        /// </summary>
        public static List<SmrFileRepEx> Resubmit(List<SmrFileRep> smrFileRepList, SmrProxyConfiguration proxy_config)
        {
            List<SmrFileRepEx> retList = new List<SmrFileRepEx>();
            List<SmrFileRep> submitList = null;
            SmrReputationQuery query = null;
            int cnt = 0;

            foreach (SmrFileRep smrFileRep in smrFileRepList)
            {
                if (cnt == 0)
                {
                    submitList = new List<SmrFileRep>();
                    query = new SmrReputationQuery();
                    query.BeginQuery("<PRODUCT_SECRET_KEY>", "reputation-service.example", "Support Tool", proxy_config);
                }
                submitList.Add(smrFileRep);
                // The query gets a copy; the originals in submitList are used later to look up
                // results and build the returned entries.
                query.AddToQuery(new SmrFileRep(smrFileRep.FileId, smrFileRep.FullPath, smrFileRep.MD5Hash, smrFileRep.SHA256Hash));

                if (cnt++ > 50)
                {
                    AddToList(query, submitList, retList);
                    cnt = 0;
                }
            }
            if (cnt > 0)
            {
                AddToList(query, submitList, retList);
            }
            return retList;
        }
        #endregion

        #region  AddToList - add
        /// <summary>
        /// Waits once for the whole batch, then fetches each file's result by its SHA-256 bytes. A
        /// file whose hex conversion or lookup throws is skipped. If the wait itself throws,
        /// nothing from this batch is added.
        /// </summary>
        static private void AddToList(SmrReputationQuery query, List<SmrFileRep> submitList, List<SmrFileRepEx> retList)
        {
            query.SubmitQuery();
            SmrReputation sr = null;
            try
            {
                query.WaitForResults(60000);
                foreach (SmrFileRep resp in submitList)
                {
                    try
                    {
                        byte[] hashBytes = SmrLpRep.HexStrToData(resp.SHA256Hash);
                        sr = query.GetResult(hashBytes, 60000);
                        retList.Add(new SmrFileRepEx(resp, sr));
                    }
                    catch (Exception) { }
                }
            }
            catch (Exception) { }
        }
        #endregion
    }
}

/*
 * Maps one row of SmrRepTbl to a reputation record for a file, keyed either by a numeric file id
 * or by a hash string. Both public keyed constructors go through a private one that sets
 * reputation, first-seen time and prevalence, then fill in just their own key and leave the other
 * at its default. Each Lookup overload builds a single equality filter on its foreign-key column
 * and passes it to the inherited filter-based Lookup.
 */
using System;
using System.Linq;
using Alvovio.Diag.Framework;

namespace Alvovio.Diag.Tables
{
    public class SmrRep : TableRow<SmrRep, SmrRepTbl>
    {
        [FieldProperty(typeof(SmrRepTbl), SmrRepTbl.Fields.RowId)]
        public long RowId { get; set; }

        [FieldProperty(typeof(SmrRepTbl), SmrRepTbl.Fields.FileIdFK)]
        public long FileId { get; set; }
        
        [FieldProperty(typeof(SmrRepTbl), SmrRepTbl.Fields.FileHashFK)]
        public string FileHash { get; set; }

        [FieldProperty(typeof(SmrRepTbl), SmrRepTbl.Fields.RepI, SmrRepTbl.Fields.Rep_LTHD)]
        public SmrRepTbl.RepType Rep { get; set; }

        [FieldProperty(typeof(SmrRepTbl), SmrRepTbl.Fields.FirstSeen_LTHD)]
        public DateTime FirstSeen { get; set; }

        [FieldProperty(typeof(SmrRepTbl), SmrRepTbl.Fields.PrevalenceI, SmrRepTbl.Fields.Prevalence_LTHD)]
        public SmrRepTbl.PrevalenceType Prevalence{ get; set; }

        public SmrRep()
        {
        }

        private SmrRep(SmrRepTbl.RepType rep, DateTime firstSeen, SmrRepTbl.PrevalenceType prevalence)
        {
            Rep = rep;
            FirstSeen = firstSeen;
            Prevalence = prevalence;
        }

        public SmrRep(long fileId, SmrRepTbl.RepType rep, DateTime firstSeen, SmrRepTbl.PrevalenceType prevalence) :
            this(rep, firstSeen, prevalence)
        {
            FileId = fileId;
        }

        /// <summary>
        /// FileId stays 0 here, so a row built this way can only be found again through the hash
        /// overload of Lookup.
        /// </summary>
        public SmrRep(String hash, SmrRepTbl.RepType rep, DateTime firstSeen, SmrRepTbl.PrevalenceType prevalence) :
            this(rep, firstSeen, prevalence)
        {
            FileHash = hash;
        }

        public static SmrRep Lookup(Db db, long fileId)
        {
            SqlWhere w = new SqlWhere();
            w.And(SmrRepTbl.FileIdFK, SqlWhere.Operator.Equal, fileId);
            // Any exception from the inherited lookup is discarded and the method returns null
            // instead, so callers see no error detail.
            try
            {
                return SmrRep.Lookup(db, w);
            }
            catch (Exception)
            {
            }
            return null;
        }
        public static SmrRep Lookup(Db db, String md5Hash)
        {
            SqlWhere w = new SqlWhere();
            w.And(SmrRepTbl.FileHashFK, SqlWhere.Operator.Equal, md5Hash);
            
            try {
                // Exceptions are discarded here in the same way as in the file-id overload, ending
                // in a null result.
                return SmrRep.Lookup(db, w);
            }catch(Exception) {
            }
            return null;
        }
    }
}

/*
 * Reads the trust relationships of the current Active Directory domain and stores one row per
 * trust (target name, direction, type) in DomainTrustTbl. It then writes a grid view over that
 * table. Everything runs inside one database transaction. Any exception rolls back the
 * transaction, is reported locally and to the report, and yields Error.
 */
using System;
using System.DirectoryServices.ActiveDirectory;

using Alvovio.Diag.Framework;

namespace Alvovio.Diag.Os
{
    public class ScDomainTrustInfo: Collector
    {
        public override Tables.SdCmdTbl.Status Run()
        {
            try
            {
                ResetProgress(Help.ProgressModeType.Unknown, "GetDomainTrust_LT");
                Sql.TransactionBegin(Db);

                // GetCurrentDomain throws when the machine or user is not in a domain, which ends
                // in the rollback path.
                Domain domain = Domain.GetCurrentDomain();
                TrustRelationshipInformationCollection trusts = domain.GetAllTrustRelationships();

                DomainTrustTbl domainTrustTbl = new DomainTrustTbl();
                // The table is created before the loop, so with zero trusts it still exists, just
                // empty, for the grid query below.
                new CreateDb(Db).TableCreate(domainTrustTbl);

                foreach (TrustRelationshipInformation trust in trusts)
                {
                    Sql<DomainTrustTbl> query = new Sql<DomainTrustTbl>(Db);
                    query.AddField(DomainTrustTbl.TrustDomain_LTH, trust.TargetName);
                    query.AddField(DomainTrustTbl.TrustDirection_LTHD, trust.TrustDirection.Append());
                    query.AddField(DomainTrustTbl.TrustType_LTHD, trust.TrustType.Append());
                    // Throw.Yes makes a failed insert raise an exception, which rolls back every
                    // row inserted so far.
                    query.Insert(Diag.Framework.DbException.Throw.Yes);
                }

                Sql query1 = new Sql(Db, DomainTrustTbl.ToString());
                query1.AddField(DomainTrustTbl.TrustDomain_LTH);
                query1.AddField(DomainTrustTbl.TrustDirection_LTHD);
                query1.AddField(DomainTrustTbl.TrustType_LTHD);
                new ScGridView(query1, new ObjectName(this), "Os_LT\\User_LT\\DomainTrustInfo_LT").Write(Db);

                Sql.TransactionEnd(Db);
                return Tables.SdCmdTbl.Status.Success;
            }
            catch (Exception ex)
            {
                Sql.TransactionRollBack(Db);
                ex.ReportTo(Help.ReportException.To.Local | Help.ReportException.To.Report, Db);
                return Tables.SdCmdTbl.Status.Error;
            }
        }
    }
}

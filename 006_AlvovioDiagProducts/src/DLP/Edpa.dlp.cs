/*
 * Builds the list of EDPA drivers and services to check, and reads the agent's status log from the
 * diagnostic database. EdpaServices starts from four fixed entries and adds entries whose names
 * get a suffix derived from the installed EDPA version. It then adds one more set, chosen by
 * whether that version is below 14.5. The version is read from the product table on each List
 * read, and the shown callers create a fresh EdpaServices each time. EdpaStatusLog wraps a
 * caller's open Db and returns the newest time and description logged for a category and
 * subcategory.
 */
using System.Collections.Generic;
using Alvovio.Diag.Database;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Os;
using Alvovio.Diag.Tables;
using Alvovio.Help.Globals;

namespace Alvovio.Diag.Products.DLP
{
  internal class EdpaServices
  {
    internal List<ScService> List
    {
      get
      {
        // Copying _BaseServices keeps that field list unchanged; the versioned entries added below
        // are the field objects themselves, renamed in place.
        var checkServices = new List<ScService>(_BaseServices);
        var version = GetProductVersion();
        string serviceVersion = GetServiceVersion(version);
        AddVersionedServices(checkServices, _VersionedServices, serviceVersion);

        // Versions below 14.5 get the suffixed tdifd driver; 14.5 and later get vnwcd with no
        // suffix.
        const string verString = "14.5";
        if (version.CompareTo(new SdVersion(SdVersion.Type.DevelopmentTest, verString)) < 0)
        {
          AddVersionedServices(checkServices, _VersionedServices14_0, serviceVersion);
        }
        else
        {
          checkServices.AddRange(_Services14_5);
        }
        return checkServices;
      }
    }

    /// <summary>
    /// Concatenates the major and minor numbers, plus only the first digit of the third number when
    /// it is not zero: 14.5.0 gives "145" and 15.8.12 gives "1581". The split result must hold at
    /// least three numbers.
    /// </summary>
    private static string GetServiceVersion(SdVersion version)
    {
      var versionNumbers = version.SplitDottedDecimal();
      var serviceVersion = new System.Text.StringBuilder();
      serviceVersion.Append(versionNumbers[0].ToString());
      serviceVersion.Append(versionNumbers[1].ToString());

      if (versionNumbers[2] == 0)
        return serviceVersion.ToString();

      serviceVersion.Append(versionNumbers[2].ToString()[0]);
      return serviceVersion.ToString();
    }

    /// <summary>
    /// Opens a database for just this lookup and reads the version recorded for the EDPA product;
    /// the connection is disposed before the version is used.
    /// </summary>
    private static SdVersion GetProductVersion()
    {
      using (var db = UserSdb.Current.Sdb.OpenDb())
      {
        return new SdVersion(SdVersion.Type.DevelopmentTest, SdProd.GetVersion(db, "EDPA"));
      }
    }

    private readonly List<ScService> _BaseServices = new List<ScService>
    {
      new ScService("vfsmfd", ScService.StartMode.System, RptServices.StatusOk, true, true, true, null)
      { 
        IsADriver = true
      },
      new ScService("vrtam", ScService.StartMode.System, RptServices.StatusOk, true, true, true, null)
      { 
        IsADriver = true
      },
      new ScService("edpa", ScService.StartMode.Auto, RptServices.StatusOk, true, true, true, null),
      new ScService("WDP", ScService.StartMode.Auto, RptServices.StatusOk, true, true, true, null)
    };

    private readonly List<ScService> _Services14_5 = new List<ScService>
    {
      new ScService("vnwcd", ScService.StartMode.System, RptServices.StatusOk, true, true, true, null)
      {
        IsADriver = true
      }
    };

    private readonly List<ScService> _VersionedServices = new List<ScService>
    {
      new ScService("SFsCtrx", ScService.StartMode.System, RptServices.StatusOkOrNever, false, true, true, null)
      { 
        IsADriver = true,
        IsDisplayedIfStopped = true
      }
    };

    private readonly List<ScService> _VersionedServices14_0 = new List<ScService>
    {
      new ScService("tdifd", ScService.StartMode.System, RptServices.StatusOk, true, true, true, null)
      { 
        IsADriver = true
      }
    };
    private void AddVersionedServices(List<ScService> checkServices, List<ScService> versionedServices, string verStr)
    {
      foreach(var versionedService in versionedServices)
      {
        // The entry is renamed in place rather than copied, so the suffix lands on the field's own
        // object; for example, SFsCtrx with "145" becomes SFsCtrx145.
        versionedService.ServiceName = string.Format("{0}{1}", versionedService.ServiceName, verStr);
        checkServices.Add(versionedService);
      }
    }
  }

  internal class EdpaStatusLog
  {
    private readonly Db _Db;

    internal EdpaStatusLog(Db db)
    {
      _Db = db;
    }

    internal System.DateTime LookupLogEventTime(string category, string subcategory)
    {
      string description;
      return LookupLogEventTime(category, subcategory, out description);
    }

    /// <summary>
    /// Returns the time and description of the newest matching row. A failed query, a null result,
    /// no rows (Rows[0] throws) or an unparsable time all end in DateTime.MinValue and an empty
    /// description.
    /// </summary>
    internal System.DateTime LookupLogEventTime(string category, string subcategory, out string description)
    {
      try
      {
        var sql = new Sql(_Db, DLPAgentStatusTbl.ToString());
        sql.AddField(DLPAgentStatusTbl.Time_LTH);
        sql.AddField(DLPAgentStatusTbl.Description_LTH);
        // Descending time order puts the most recent event in row 0, the only row read.
        sql.AddOrderBy(DLPAgentStatusTbl.Time_LTH, Sql.OrderBy.Descending);
        // Quotes in the values are doubled so each value stays inside its SQL string literal.
        sql.Where = new SqlWhere("Category_LTH = '" + EscapeSqlLiteral(category) + "' and Subcategory_LTH = '" + EscapeSqlLiteral(subcategory) + "'");
        var result = sql.ExecuteRows();
        if (result != null)
        {
            description = result.Rows[0][1].ToString();
            var time = System.DateTime.Parse(result.Rows[0][0].ToString());
            description = result.Rows[0][1].ToString();
            return time;
        }
      }
      catch
      {
      }
      // DateTime.MinValue lets callers treat a missing event as older than any real one.
      description = string.Empty;
      return System.DateTime.MinValue;
    }

    private static string EscapeSqlLiteral(string value)
    {
      // A null value becomes an empty literal, and each single quote becomes two, so it's becomes
      // it''s.
      return (value ?? string.Empty).Replace("'", "''");
    }
  }
}

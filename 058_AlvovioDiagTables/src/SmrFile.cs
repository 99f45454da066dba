/*
 * Holds one row per examined file under a ProgramType. Each row carries the file's status, target,
 * disposition, reason, recommended action, MD5 and SHA256 hashes, and company, product and version
 * details. The properties point at columns of SmrFileTbl.Fields through their attributes.
 * LookupListSorted reads the whole table back ordered by name.
 */
namespace Alvovio.Diag.Tables {
  using System.Collections.Generic;
  using Alvovio.Diag.Framework;
  using Alvovio.Diag.Framework.Win.SMR;

  public class SmrFile : TableRow<SmrFile, SmrFileTbl> {
    #region Table fields

    [FieldProperty(typeof(SmrFileTbl), SmrFileTbl.Fields.RowId)]
    public long RowId { get; set; }

    [FieldProperty(typeof(SmrFileTbl), SmrFileTbl.Fields.FileIdFK)]
    public long FileId { get; set; }

    /// <summary>
    /// SmrType is stored in two columns, the number in SmrTypeI and the text in SmrType.
    /// </summary>
    [FieldProperty(typeof(SmrFileTbl), SmrFileTbl.Fields.SmrTypeI, SmrFileTbl.Fields.SmrType)]
    public ProgramType SmrType { get; set; }

    [FieldProperty(typeof(SmrFileTbl), SmrFileTbl.Fields.Name)]
    public string Name { get; set; }

    /// <summary>
    /// Status is stored in StatusI and Status_LTHD, and its enum comes from SmrLpFileTbl rather
    /// than from this file's table.
    /// </summary>
    [FieldProperty(typeof(SmrFileTbl), SmrFileTbl.Fields.StatusI, SmrFileTbl.Fields.Status_LTHD)]
    public SmrLpFileTbl.StatusType Status { get; set; }

    [FieldProperty(typeof(SmrFileTbl), SmrFileTbl.Fields.SmrTarget)]
    public string SmrTarget { get; set; }

    [FieldProperty(typeof(SmrFileTbl), SmrFileTbl.Fields.SmrDisposition)]
    public string SmrDisposition { get; set; }

    [FieldProperty(typeof(SmrFileTbl), SmrFileTbl.Fields.SmrReason)]
    public string SmrReason { get; set; }

    [FieldProperty(typeof(SmrFileTbl), SmrFileTbl.Fields.SmrRecommendedAction)]
    public string SmrRecommendedAction { get; set; }

    [FieldProperty(typeof(SmrFileTbl), SmrFileTbl.Fields.SmrMD5)]
    public string SmrMD5 { get; set; }

    [FieldProperty(typeof(SmrFileTbl), SmrFileTbl.Fields.SmrSHA256)]
    public string SmrSHA256 { get; set; }

    [FieldProperty(typeof(SmrFileTbl), SmrFileTbl.Fields.FileCompany)]
    public string FileCompany { get; set; }

    [FieldProperty(typeof(SmrFileTbl), SmrFileTbl.Fields.FileProduct)]
    public string FileProduct { get; set; }

    [FieldProperty(typeof(SmrFileTbl), SmrFileTbl.Fields.FileVersion)]
    public string FileVersion { get; set; }

    /// <summary>
    /// Unlike the other fields, this one carries MinDbVersion "2.1.22" on its attribute, which ties
    /// the VIDs column to a database version.
    /// </summary>
    [FieldProperty(typeof(SmrFileTbl), SmrFileTbl.Fields.VIDs, MinDbVersion = "2.1.22")]
    public string VIDs { get; set; }

    #endregion

    public SmrFile() {
    }

    /// <summary>
    /// Sets only FileId and SmrType. The string fields stay null, and Status keeps its enum's zero
    /// value until a caller sets it.
    /// </summary>
    public SmrFile(long fileId, Alvovio.Diag.Framework.Win.SMR.ProgramType smrType) {
      FileId = fileId;
      SmrType = smrType;
    }

    /// <summary>
    /// Lookup a list of SMR files, in order of name.
    /// </summary>
    /// <param name="db">Database. Cannot be null.</param>
    public static List<SmrFile> LookupListSorted(Db db) {
      // The query covers the whole table named by SmrFileTbl.ToString() and has no where clause,
      // so every row is returned.
      Sql sql = new Sql(db, SmrFileTbl.ToString());
      sql.AddOrderBy(SmrFileTbl.Name, Sql.OrderBy.Ascending);
      // Copies the LookupList result into a new List, so the caller gets a List<SmrFile> in
      // ascending Name order that it can change.
      return new List<SmrFile>(LookupList(sql));
    }
  }
}

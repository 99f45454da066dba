/*
 * Builds one fixed, shared column list in the static constructor and returns it from GetFor when
 * the table reports the ping-columns option. Every call returns the same list instance, so a
 * caller that changes it changes it for all later callers. A table for which IsOption reports
 * false gets an ArgumentException.
 */
using System;
using System.Collections.Generic;
#pragma warning disable 414

namespace Alvovio.Diag.Reporting
{
    public class ReportTableOptions
    {
        #region Variables
        #pragma warning disable 169
        /// <summary>
        /// Set once by the static constructor before any member is used; readonly stops
        /// reassignment but not edits to the list's contents.
        /// </summary>
        private static readonly List<ReportColumn> _PingColumns;
        #pragma warning restore 169
        #endregion
        #region Methods

        public static List<ReportColumn> GetFor(ReportTable reportTable)
        {
            if (reportTable.IsOption(ReportTable.OptionsType.PingColumns))
                return _PingColumns;
            // Only the ping-columns option is known, so every other table fails here rather than
            // getting null.
            throw new ArgumentException("Unknown option");
        }

        #endregion
        #pragma warning disable 414
        static ReportTableOptions()
        {
            // Six columns in a fixed order: an Int id, a Date, a DateTime, and three Strings sized
            // 20, 20 and 40; the first three set no Size.
            _PingColumns = new List<ReportColumn>
                                  {
                                      new ReportColumn("ping_id")
                                          {
                                              Type = ReportColumn.DataType.Int,                                              
                                          },
                                      new ReportColumn("date")
                                          {
                                              Type = ReportColumn.DataType.Date
                                          },
                                      new ReportColumn("processed")
                                          {
                                              Type = ReportColumn.DataType.DateTime
                                          },
                                      new ReportColumn("sentby_product")
                                          {
                                              Type = ReportColumn.DataType.String,
                                              Size = 20
                                          },
                                      new ReportColumn("sentby_version")
                                          {
                                              Type = ReportColumn.DataType.String,
                                              Size = 20
                                          },
                                      new ReportColumn("session")
                                          {
                                              Type = ReportColumn.DataType.String,
                                              Size = 40
                                          }
                                  };
        }
        #pragma warning restore
    }
}

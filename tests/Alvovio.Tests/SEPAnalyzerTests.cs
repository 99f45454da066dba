using System;
using System.Collections.Generic;
using System.IO;
using Alvovio.Diag;
using Alvovio.Diag.Framework;
using Alvovio.Diag.SEPAnalyazer;
using Alvovio.Help;
using Alvovio.Help.Globals;
using Xunit;

namespace Alvovio.Tests
{
    /// <summary>
    /// The manager analyzer (SEPAnalyzer.dll): the rows its scan steps load into the session database.
    /// </summary>
    public class SEPAnalyzerTests : IDisposable
    {
        private readonly string _File = Path.Combine(Path.GetTempPath(), "alvovio-sepa-" + Guid.NewGuid().ToString("N") + ".SdDb");

        public void Dispose()
        {
            File.Delete(_File);
        }

        [Fact]
        public void LoadedRowKeepsTextWithQuotesAndSkipsARowOfTheWrongWidth()
        {
            Db.DbFactory = DbFactory.Init(AppDomain.CurrentDomain.BaseDirectory, PlatformId.Unix);
            using (Db db = new Db(new ObjectName(this)) { IsFileCheckedOnOpen = false })
            {
                db.Open(_File);
                var columns = new List<PrimaryDataTypes> { new PrimaryDataTypes("Name", "string"), new PrimaryDataTypes("Count", "int") };
                Assert.True(SEPAnalyzerUtils.CreateSDBZTable(db, "SEPA_Sites", columns));

                Assert.True(SEPAnalyzerUtils.InsertDataIntoTable(db, "SEPA_Sites", columns, new[] { "O'Brien site", "3" }));
                Assert.False(SEPAnalyzerUtils.InsertDataIntoTable(db, "SEPA_Sites", columns, new[] { "short" }));

                var rows = Sql.ExecuteRows(db, "SELECT Name, Count FROM SEPA_Sites").Rows;
                Assert.Equal(1, rows.Count);
                Assert.Equal("O'Brien site", rows[0][0]);
                Assert.Equal(3L, Convert.ToInt64(rows[0][1]));
            }
        }
    }
}

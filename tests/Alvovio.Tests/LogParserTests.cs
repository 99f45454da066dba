using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using Alvovio.Diag.Framework;
using Xunit;

namespace Alvovio.Tests
{
    /// <summary>The log parser base the hosts-file and product log collectors read their logs through.</summary>
    public class LogParserTests
    {
        private class SpaceParser : SdLogParser
        {
            public readonly List<object[]> Stored = new List<object[]>();

            public SpaceParser(string file)
            {
                LogFileName = file;
                CommentStartSeq = "#";
                AddToSDBZ = true;
                AddField(new SdLogField(typeof(string), "Address"));
                AddField(new SdLogField(typeof(int), "Port"));
            }

            public override string[] ParseLine(string line) { return line.Trim().Split(' '); }
            public override bool CreateSDBZTable() { return true; }
            public override bool InsertSDBZRow(object[] RowData) { Stored.Add(RowData); return true; }
        }

        private class CountRows : SdLogCondition
        {
            public override void Execute(DataTable dt)
            {
                ResultCode = dt.Rows.Count == 0 ? Code.Unrecognized : Code.Green;
                ResultText = dt.Rows.Count.ToString();
            }
        }

        [Fact]
        public void RowsAreReadTypedStoredAndTested()
        {
            string file = Path.GetTempFileName();
            try
            {
                File.WriteAllLines(file, new[] { "# comment", "", "10.0.0.1 80 extra", "  # indented comment", "host x" });
                var parser = new SpaceParser(file);
                var test = new CountRows { TestID = "Rows" };
                parser.AddTestCondition(test);
                parser.Execute();

                Assert.Equal(2, parser.Stored.Count);
                Assert.Equal(new object[] { "10.0.0.1", 80 }, parser.Stored[0]);
                Assert.Equal(new object[] { "host", DBNull.Value }, parser.Stored[1]);
                Assert.Equal(SdLogCondition.Code.Green, test.ResultCode);
                Assert.Equal("2", test.ResultText);
                Assert.Same(test, parser.GetTests()[0]);
            }
            finally
            {
                File.Delete(file);
            }
        }
    }
}

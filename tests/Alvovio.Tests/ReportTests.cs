using System;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Reporting;
using Xunit;

namespace Alvovio.Tests
{
    public class ReportTests
    {
        [Fact]
        public void SdVersionOrdersByNumberNotText()
        {
            var v = new SdVersion(SdVersion.Type.Product, "12.1.6608");
            Assert.Equal(SdVersion.Result.Less, v.CompareTo("12.10"));
            Assert.Equal(SdVersion.Result.Greater, v.CompareTo("12.1.700"));
            Assert.Equal(SdVersion.Result.Equal, v.CompareTo("12.1.6608.0"));
            // the shorter version matches as far as it goes: "12.1 with any build"
            Assert.Equal(SdVersion.Result.EqualBuildDiffer, v.CompareTo("12.1"));
            Assert.True(SdVersion.IsResultGreaterThanOrEqual(v.CompareTo("12.1")));
            Assert.False(SdVersion.IsResultGreaterThanOrEqual(new SdVersion(SdVersion.Type.Product, "12.1").CompareTo(v)));
            Assert.Equal("12.1", v.GetDotted(1));
            Assert.Equal("12.1", SdVersion.TrimVersion("12.1.6608.6300", 2));
        }

        [Fact]
        public void SdVersionRejectsMalformedVersion()
        {
            var v = new SdVersion(SdVersion.Type.Product, "12.1");
            Assert.Throws<FormatException>(() => v.CompareTo("12.x"));
            Assert.Throws<FormatException>(() => new SdVersion(SdVersion.Type.STRING, null));
            Assert.Throws<FormatException>(() => new SdVersion(SdVersion.Type.STRING, "1..2"));
        }

        [Fact]
        public void PingTableGetsPingColumnsOnlyWhenAsked()
        {
            var ping = new ReportTable("psscore") { Options = ReportTable.OptionsType.PingColumns | ReportTable.OptionsType.InheritProperties };
            Assert.Contains(ReportTableOptions.GetFor(ping), c => c.Name == "session" && c.Size == 40);
            Assert.Throws<ArgumentException>(() => ReportTableOptions.GetFor(new ReportTable("x") { Options = ReportTable.OptionsType.InheritProperties }));
        }
    }
}

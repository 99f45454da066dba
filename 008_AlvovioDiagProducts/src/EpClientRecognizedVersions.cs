/*
 * Builds the fixed table of EPClient releases that this code recognizes, returned as SdProdVersion
 * objects. Each read of Versions makes a new list of 44 new entries, so changes a caller makes to
 * one list never reach the next. Every entry is an EpProdVersion, whose constructor fills in the
 * product names that all entries share. Each object initializer then adds that release's version
 * string, status, SfdcVersion and HasSfdcEntry flag, plus an RVersion for 12.1 and later. Entries
 * are added in ascending version order and grouped by status: 25 NeedsUpdate for 11.0 and 12.0,
 * then 18 OutOfService for 12.1, then one Current for 14.0.
 */
namespace Alvovio.Diag.Products
{
using System.Collections.Generic;
using Tables;

internal static class EpClientRecognizedVersions
{
    public static List<SdProdVersion> Versions
    {
        get
        {
            // Typed as List<SdProdVersion>, so callers see only the base type, and the nested
            // EpProdVersion stays private to this class.
            var verList = new List<SdProdVersion>();

            // Object initializers run after the EpProdVersion constructor, so the names it sets
            // are shared and only the properties listed here differ per entry. Entries before
            // 12.1.671.4971 set no RVersion, which leaves it at whatever value SdProdVersion
            // starts it with.
            var v = new EpProdVersion
            {
                VersionString = "11.0.780.1109",
                // DEVQUAL_RBID + 780
                // ECR1_GA_RBID + 780
                // ECR2_EAP5_RBID + 775
                Status        = SdProdVersionTbl.VersionStatus.NeedsUpdate,
                SfdcVersion   = "12.1 RU4",
                HasSfdcEntry  = false,
            };
            // Nothing sorts the list, so its order is exactly the order of these Add calls, which
            // here follows ascending VersionString.
            verList.Add(v);

            // Assigning v again creates a new object, and the one already added stays in the list
            // unchanged, so every entry is a separate instance.
            v = new EpProdVersion
            {
                VersionString = "11.0.1000.1375",
                // ECR2_FCS_RBID + 1104
                // ECR2_MR1_GA_RBID + 1102
                // ECR2_MR1_RU4_SILENT_RBID + 1375
                Status = SdProdVersionTbl.VersionStatus.NeedsUpdate,
                SfdcVersion   = "11.0 MR1 (11.0.1)",
                HasSfdcEntry  = true,
            };
            verList.Add(v);

            v = new EpProdVersion
            {
                VersionString = "11.0.1006.106",
                // ECR2_MR1_MP1A_CRAP_RBID + 106
                Status = SdProdVersionTbl.VersionStatus.NeedsUpdate,
                SfdcVersion = "11.0 MR1 (11.0.1) MP1",
                HasSfdcEntry  = true,
            };
            verList.Add(v);

            v = new EpProdVersion
            {
                VersionString = "11.0.2000.1567",
                // ECR2_MR2_GA_RBID + 1567
                Status = SdProdVersionTbl.VersionStatus.NeedsUpdate,
                SfdcVersion = "11.0 MR2 (11.0.2)",
                HasSfdcEntry  = true,
            };
            verList.Add(v);

            v = new EpProdVersion
            {
                VersionString = "11.0.2010.25",
                // ECR2_MR2_MP1_RBID + 25
                Status = SdProdVersionTbl.VersionStatus.NeedsUpdate,
                SfdcVersion = "11.0 MR2 (11.0.2) MP1",
                HasSfdcEntry  = true,
            };
            verList.Add(v);

            v = new EpProdVersion
            {
                VersionString = "11.0.2020.56",
                // ECR2_MR2_MP2_RBID + 56
                Status = SdProdVersionTbl.VersionStatus.NeedsUpdate,
                SfdcVersion = "11.0 MR2 (11.0.2) MP2",
                HasSfdcEntry  = true,
            };
            verList.Add(v);

            v = new EpProdVersion
            {
                VersionString = "11.0.3001.2224",
                // ECR3_MR3_GA_RBID + 2224
                Status = SdProdVersionTbl.VersionStatus.NeedsUpdate,
                SfdcVersion = "11.0 MR3 (11.0.3001)",
                HasSfdcEntry  = true,
            };
            verList.Add(v);

            v = new EpProdVersion
            {
                VersionString = "11.0.4000.2295",
                // ECR3_MS1_FCS_RBID + 2295
                Status = SdProdVersionTbl.VersionStatus.NeedsUpdate,
                SfdcVersion = "11.0 MR4 (11.0.4)",
                HasSfdcEntry  = true,
            };
            verList.Add(v);

            // This entry and the next share SfdcVersion "11.0 MR4 MP1a", but only the next has
            // HasSfdcEntry true, so SfdcVersion alone does not pick out one entry.
            v = new EpProdVersion
            {
                VersionString = "11.0.4010.19",
                // ECR3_MS1_MP1_RBID + 19
                Status = SdProdVersionTbl.VersionStatus.NeedsUpdate,
                SfdcVersion = "11.0 MR4 MP1a",
                HasSfdcEntry  = false,
            };
            verList.Add(v);

            v = new EpProdVersion
            {
                VersionString = "11.0.4014.26",
                // ECR3_MS1_MP1A_MSI_HOTFIX_RBID + 26
                Status = SdProdVersionTbl.VersionStatus.NeedsUpdate,
                SfdcVersion = "11.0 MR4 MP1a",
                HasSfdcEntry  = true,
            };
            verList.Add(v);

            v = new EpProdVersion
            {
                VersionString = "11.0.4202.75",
                // ECR3_MS1_MP2_FCS_RBID + 75
                Status = SdProdVersionTbl.VersionStatus.NeedsUpdate,
                SfdcVersion = "11.0 MR4 MP2",
                HasSfdcEntry  = true,
            };
            verList.Add(v);

            v = new EpProdVersion
            {
                VersionString = "11.0.5002.333",
                // ECR4_RU5_GA_RBID + 333
                Status = SdProdVersionTbl.VersionStatus.NeedsUpdate,
                SfdcVersion = "11.0 RU5",
                HasSfdcEntry  = true,
            };
            verList.Add(v);

            // Of the two builds noted above, VersionString ends with 550, the one given on the GA
            // line, not 571.
            v = new EpProdVersion
            {
                VersionString = "11.0.6000.550",
                // ECR4_RU6_GA_GOLD_RBID + 571
                // ECR4_RU6_GA_RBID + 550
                Status = SdProdVersionTbl.VersionStatus.NeedsUpdate,
                SfdcVersion = "11.0 RU6",
                HasSfdcEntry  = true,
            };
            verList.Add(v);

            v = new EpProdVersion
            {
                VersionString = "11.0.6005.562",
                // ECR4_RU6a_RBID + 562
                Status = SdProdVersionTbl.VersionStatus.NeedsUpdate,
                SfdcVersion = "11.0 RU6a",
                HasSfdcEntry  = true,
            };
            verList.Add(v);

            v = new EpProdVersion
            {
                VersionString = "11.0.6100.645",
                // ECR4A_RU6_MP1_GA_RBID + 645
                Status = SdProdVersionTbl.VersionStatus.NeedsUpdate, 
                SfdcVersion = "11.0 RU6 MP1",
                HasSfdcEntry  = true,
            };
            verList.Add(v);

            v = new EpProdVersion
            {
                VersionString = "11.0.6200.754",
                // RU6_MP2_FCS_RBID + 754
                Status = SdProdVersionTbl.VersionStatus.NeedsUpdate,
                SfdcVersion = "11.0 RU6 MP2",
                HasSfdcEntry  = true,
            };
            verList.Add(v);

            v = new EpProdVersion
            {
                VersionString = "11.0.6205.762",
                // RU6_MP2_PP1_GA_RBID + 762
                Status = SdProdVersionTbl.VersionStatus.NeedsUpdate,
                SfdcVersion = "11.0 RU6 MP2 PP1",
                HasSfdcEntry  = true,
            };
            verList.Add(v);


            v = new EpProdVersion
            {
                VersionString = "11.0.6300.803",
                // RU6_MP3_FCS_RBID + 803
                Status = SdProdVersionTbl.VersionStatus.NeedsUpdate,
                SfdcVersion = "11.0 RU6 MP3",
                HasSfdcEntry  = true,
            };
            verList.Add(v);

            v = new EpProdVersion
            {
                VersionString = "11.0.7000.975",
                // RU7 _GA_RBID +975
                Status = SdProdVersionTbl.VersionStatus.NeedsUpdate,
                SfdcVersion = "11.0 RU7",
                HasSfdcEntry  = true,
            };
            verList.Add(v);

            v = new EpProdVersion
            {
                VersionString = "11.0.7101.1056",
                // RU7 _MP1_RBID +1056
                Status = SdProdVersionTbl.VersionStatus.NeedsUpdate,
                SfdcVersion = "11.0 RU7 MP1",
                HasSfdcEntry  = true,
            };
            verList.Add(v);

            v = new EpProdVersion
            {
                VersionString = "11.0.7200.1147",
                // RU7_MP2_RBID +1147 
                Status = SdProdVersionTbl.VersionStatus.NeedsUpdate,
                SfdcVersion = "11.0 RU7 MP2",
                HasSfdcEntry  = true,
            };
            verList.Add(v);

            v = new EpProdVersion
            {
                VersionString = "11.0.7300.1294",
                // RU7_MP3_RBID +1294 
                Status = SdProdVersionTbl.VersionStatus.NeedsUpdate,
                SfdcVersion = "11.0 RU7 MP3",
                HasSfdcEntry  = true,
            };
            verList.Add(v);

            v = new EpProdVersion
            {
                VersionString = "11.0.7400.1398",
                // RU7_MP4_RBID +1398 
                Status = SdProdVersionTbl.VersionStatus.NeedsUpdate,
                SfdcVersion = "11.0 RU7 MP4",
                HasSfdcEntry  = true,
            };
            verList.Add(v);

            // Both 12.0 entries carry SfdcVersion "12.1" with HasSfdcEntry false, which is the
            // same label that 12.1.671.4971 carries with true.
            v = new EpProdVersion
            {
                VersionString = "12.0.122.192",
                // 12.0-devqual +192 
                Status = SdProdVersionTbl.VersionStatus.NeedsUpdate,
                SfdcVersion = "12.1",
                HasSfdcEntry  = false,
            };
            verList.Add(v);

            v = new EpProdVersion
            {
                VersionString = "12.0.1001.95",
                // 12.0-fcs +95
                Status = SdProdVersionTbl.VersionStatus.NeedsUpdate,
                SfdcVersion = "12.1",
                HasSfdcEntry  = false,
            };
            verList.Add(v);

            // This is the first entry with an RVersion and the first marked OutOfService; every
            // entry from here through 12.1.7061.6600 has both.
            v = new EpProdVersion
            {
                VersionString = "12.1.671.4971",
//                ECR1_DEVQUAL_RBID + 4982,
//                ECR1_GA_RBID + 4971
                RVersion = 60646,
                Status = SdProdVersionTbl.VersionStatus.OutOfService, 
                SfdcVersion = "12.1",
                HasSfdcEntry = true,
            };
            verList.Add(v);

            v = new EpProdVersion
            {
                VersionString = "12.1.1000.157",
//                ECR2_FCS_RBID + 5181,
//                ECR2_RU1_RBID + 157
                RVersion = 60920,
                Status = SdProdVersionTbl.VersionStatus.OutOfService,
                SfdcVersion = "12.1 RU1",
                HasSfdcEntry = true,
            };
            verList.Add(v);

            v = new EpProdVersion
            {
                VersionString = "12.1.1101.401",
                // ECR2_RU1_MP1_RBID + 401
                RVersion = 61425,
                Status = SdProdVersionTbl.VersionStatus.OutOfService,
                SfdcVersion = "12.1 RU1 MP1",
                HasSfdcEntry = true,
            };
            verList.Add(v);

            // Here, as in the other 12.1 entries with a GA line, the last part of VersionString is
            // the build on that line (2015), and the other noted builds (7956, 2020) do not appear
            // in it.
            v = new EpProdVersion
            {
                VersionString = "12.1.2015.2015",
                // ECR2_RU2_FCS_RBID + 7956
                // ECR2_RU2_EAP5_RBID + 2020
                // ECR2_RU2_GA_RBID + 2015
                RVersion = 61944,
                Status = SdProdVersionTbl.VersionStatus.OutOfService,
                SfdcVersion = "12.1 RU2",
                HasSfdcEntry = true,
            };
            verList.Add(v);

            v = new EpProdVersion
            {
                VersionString = "12.1.2100.2093",
                // ECR2_RU2_MP1_RBID + 2093
                RVersion = 62397,
                Status = SdProdVersionTbl.VersionStatus.OutOfService,
                SfdcVersion = "12.1 RU2 MP1",
                HasSfdcEntry = true,
            };
            verList.Add(v);

            v = new EpProdVersion
            {
                VersionString = "12.1.3001.165",
                // ECR2_RU3_FCS_RBID + 8198
                // ECR2_RU3_DEVQUAL_RBID + 2226
                // ECR2_RU3_GA_RBID + 165
                RVersion = 62560,
                Status = SdProdVersionTbl.VersionStatus.OutOfService,
                SfdcVersion = "12.1 RU3",
                HasSfdcEntry = true,
            };
            verList.Add(v);

            v = new EpProdVersion
            {
                VersionString = "12.1.4013.4013",
                // ECR2_RU4_FCS_RBID + 4231
                // ECR2_RU4_DEVQUAL_RBID + 4048
                // ECR2_RU4_GA_RBID + 4013
                RVersion = 62774,
                Status = SdProdVersionTbl.VersionStatus.OutOfService,
                SfdcVersion = "12.1 RU4",
                HasSfdcEntry = true,
            };
            verList.Add(v);

            v = new EpProdVersion
            {
                VersionString = "12.1.4100.4126",
                // ECR2_RU4_MP1_FCS_RBID + 4126
                RVersion = 63607,
                Status = SdProdVersionTbl.VersionStatus.OutOfService,
                SfdcVersion = "12.1 RU4 MP1",
                HasSfdcEntry = true,
            };
            verList.Add(v);

            v = new EpProdVersion
            {
                VersionString = "12.1.4112.4156",
                // ECR2_RU4_MP1A_CRAP_RBID + 4156
                RVersion = 63935,
                Status = SdProdVersionTbl.VersionStatus.OutOfService,
                SfdcVersion = "12.1 RU4 MP1b",
                HasSfdcEntry = true,
            };
            verList.Add(v);

            // RVersion 63178 is lower than the 63935 before it, so RVersion order does not follow
            // list or version order and cannot stand in for either.
            v = new EpProdVersion
            {
                VersionString = "12.1.5337.5000",
                // ECR2_RU5_DEVQ_RBID + 5337
                // ECR2_RU5_GA_RBID + 5000
                RVersion = 63178,
                Status = SdProdVersionTbl.VersionStatus.OutOfService,
                SfdcVersion = "12.1 RU5",
                HasSfdcEntry = true,
            };
            verList.Add(v);

            v = new EpProdVersion
            {
                VersionString = "12.1.6168.6000",
                // ECR2_RU6_DEVQUAL_RBID + 6168
                // ECR2_RU6_GA_RBID + 6000
                RVersion = 64404,
                Status = SdProdVersionTbl.VersionStatus.OutOfService,
                SfdcVersion = "12.1 RU6",
                HasSfdcEntry = true,
            };
            verList.Add(v);

            v = new EpProdVersion
            {
                VersionString = "12.1.6306.6100",
                // ECR2_RU6_MP1_GA_RBID + 6100
                // ECR2_RU6_MP1_FCS_RBID + 6306
                RVersion = 64958,
                Status = SdProdVersionTbl.VersionStatus.OutOfService,
                SfdcVersion = "12.1 RU6 MP1",
                HasSfdcEntry = true,
            };
            verList.Add(v);

            // Shares RVersion 64958 with 12.1.6306.6100 and differs from it only in VersionString
            // and SfdcVersion, so RVersion values repeat in this list.
            v = new EpProdVersion
            {
                VersionString = "12.1.6318.6100",
                // ECR2_RU6_MP1A_GA_RBID + 6100
                // ECR2_RU6_MP1A_FCS_RBID + 6318
                RVersion = 64958,
                Status = SdProdVersionTbl.VersionStatus.OutOfService,
                SfdcVersion = "12.1 RU6 MP1a",
                HasSfdcEntry = true,
            };
            verList.Add(v);

            // RVersion 62560 repeats the value given to 12.1.3001.165.
            v = new EpProdVersion
            {
                VersionString = "12.1.6608.6300",
                // ECR2_RU6_MP3_DEVQUAL_RBID + 6608
                // ECR2_RU6_MP3_GA_RBID + 6300
                RVersion = 62560,
                Status = SdProdVersionTbl.VersionStatus.OutOfService,
                SfdcVersion = "12.1 RU6 MP3",
                HasSfdcEntry = true,
            };
            verList.Add(v);

            // This entry and the next have the same RVersion, Status and SfdcVersion, so only
            // VersionString (6860 against 6867 in its third part) tells them apart.
            v = new EpProdVersion
            {
                VersionString = "12.1.6860.6400",
                // ECR2_RU6_MP4_DEVQUAL_RBID + 6860
                RVersion = 1111113,
                Status = SdProdVersionTbl.VersionStatus.OutOfService,
                SfdcVersion = "12.1 RU6 MP4",
                HasSfdcEntry = true,
            };
            verList.Add(v);

            v = new EpProdVersion
            {
                VersionString = "12.1.6867.6400",
                // ECR2_RU6_MP4_GA_RBID + 6400
                RVersion = 1111113,
                Status = SdProdVersionTbl.VersionStatus.OutOfService,
                SfdcVersion = "12.1 RU6 MP4",
                HasSfdcEntry = true,
            };
            verList.Add(v);

            v = new EpProdVersion
            {
                VersionString = "12.1.7004.6500",
                // ECR2_RU6_MP5_GA_FCS_RBID +  7004
                RVersion = 2113065,
                Status = SdProdVersionTbl.VersionStatus.OutOfService,
                SfdcVersion = "12.1 RU6 MP5",
                HasSfdcEntry = true,
            };
            verList.Add(v);

            v = new EpProdVersion
            {
                VersionString = "12.1.7061.6600",
                // ECR2_RU6_MP6_GA_FCS_RBID + 7061
                RVersion = 2113850,
                Status = SdProdVersionTbl.VersionStatus.OutOfService,
                SfdcVersion = "12.1 RU6 MP6",
                HasSfdcEntry = true,
            };
            verList.Add(v);

            // This is the only Current entry and the last one added; its VersionString keeps the
            // four-digit last part 0000 exactly as written.
            v = new EpProdVersion
            {
                VersionString = "14.0.1904.0000",
                // 14_RTM_GA_FCS_RBID +  1904
                RVersion = 2113066,
                Status = SdProdVersionTbl.VersionStatus.Current,
                SfdcVersion = "14",
                HasSfdcEntry = true,
            };
            verList.Add(v);

            // Each read returns this freshly built list, so the caller can change it without
            // affecting later reads.
            return verList;
        }
    }

    /// <summary>
    /// Declared with no access modifier, this nested class is private to EpClientRecognizedVersions
    /// and is created only in Versions; its one job is to preset the three product names for every
    /// entry.
    /// </summary>
    class EpProdVersion : SdProdVersion
    {
        public EpProdVersion()
        {
            // These are set in the constructor, so they are in place before each initializer in
            // Versions runs; an initializer that also set one of them would override it for that
            // entry.
            this.ShortName   = "EPClient";
            this.Name        = "EPClient_LT";
            this.SfdcProduct = "Endpoint Protection";
        }
    }
    }
}

/*
 * Supplies a fixed table of recognized product versions. Each entry carries the caller's short
 * name and display name plus a status from SdProdVersionTbl.VersionStatus, ordered from newest to
 * oldest.
 */
using System;
using System.Collections.Generic;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Tables;

namespace Alvovio.Diag.Products
{
    /// <summary>
    /// Holds only a static method and keeps no state.
    /// </summary>
    class Utils
    {
        public static List<SdProdVersion> GetRecognizedVersions(String ShortName, String Name)
        {
            List<SdProdVersion> RecognizedVersions = new List<SdProdVersion>();
            List<SdProdVersion> ProdVersions = new List<SdProdVersion>();
            // This is the single Latest entry. A newer release placed above it would leave two
            // Latest entries unless this status is changed as well.
            ProdVersions.Add(new SdProdVersion(
                         ShortName,
                         "7.5.0.6",
                         Name,
                         SdProdVersionTbl.VersionStatus.Latest));
            ProdVersions.Add(new SdProdVersion(
                         ShortName,
                         "7.5.0.5",
                         Name,
                         SdProdVersionTbl.VersionStatus.GoodAnswers));
            ProdVersions.Add(new SdProdVersion(
                        ShortName,
                        "7.5.0.4",
                        Name,
                        SdProdVersionTbl.VersionStatus.GoodAnswers));
            ProdVersions.Add(new SdProdVersion(
                        ShortName,
                        "7.5.0.3",
                        Name,
                        SdProdVersionTbl.VersionStatus.GoodAnswers));
            ProdVersions.Add(new SdProdVersion(
                        ShortName,
                        "7.5.0.1",
                        Name,
                        SdProdVersionTbl.VersionStatus.GoodAnswers));
            ProdVersions.Add(new SdProdVersion(
                        ShortName,
                        "7.5.0.0",
                        Name,
                        SdProdVersionTbl.VersionStatus.GoodAnswers));
            ProdVersions.Add(new SdProdVersion(
                        ShortName,
                        "7.1.0.4",
                        Name,
                        SdProdVersionTbl.VersionStatus.GoodAnswers));
            ProdVersions.Add(new SdProdVersion(
                        ShortName,
                        "7.1.0.3",
                        Name,
                        SdProdVersionTbl.VersionStatus.GoodAnswers));
            ProdVersions.Add(new SdProdVersion(
                        ShortName,
                        "7.1.0.2",
                        Name,
                        SdProdVersionTbl.VersionStatus.GoodAnswers));
            ProdVersions.Add(new SdProdVersion(
                        ShortName,
                        "7.1.0.1",
                        Name,
                        SdProdVersionTbl.VersionStatus.GoodAnswers));
            ProdVersions.Add(new SdProdVersion(
                        ShortName,
                        "7.1.0.0",
                        Name,
                        SdProdVersionTbl.VersionStatus.GoodAnswers));
            ProdVersions.Add(new SdProdVersion(
                        ShortName,
                        "7.0.1.0",
                        Name,
                        SdProdVersionTbl.VersionStatus.GoodAnswers));
            ProdVersions.Add(new SdProdVersion(
                        ShortName,
                        "7.0.0.0",
                        Name,
                        SdProdVersionTbl.VersionStatus.GoodAnswers));
            ProdVersions.Add(new SdProdVersion(
                        ShortName,
                        "6.5.6.0",
                        Name,
                        SdProdVersionTbl.VersionStatus.NoAnswers));
            ProdVersions.Add(new SdProdVersion(
                        ShortName,
                        "6.5.5.0",
                        Name,
                        SdProdVersionTbl.VersionStatus.NoAnswers));
            ProdVersions.Add(new SdProdVersion(
                        ShortName,
                        "6.5.4.0",
                        Name,
                        SdProdVersionTbl.VersionStatus.NoAnswers));
            ProdVersions.Add(new SdProdVersion(
                        ShortName,
                        "6.5.3.0",
                        Name,
                        SdProdVersionTbl.VersionStatus.NoAnswers));
            ProdVersions.Add(new SdProdVersion(
                        ShortName,
                        "6.5.2.0",
                        Name,
                        SdProdVersionTbl.VersionStatus.NoAnswers));
            ProdVersions.Add(new SdProdVersion(
                        ShortName,
                        "6.5.1.0",
                        Name,
                        SdProdVersionTbl.VersionStatus.NoAnswers));
            ProdVersions.Add(new SdProdVersion(
                        ShortName,
                        "6.5.0.0",
                        Name,
                        SdProdVersionTbl.VersionStatus.NoAnswers));

            // The caller receives the list built above. Since each call builds a fresh list,
            // changes a caller makes do not affect later calls.
            RecognizedVersions = ProdVersions;
            return RecognizedVersions;
        }

    }
}

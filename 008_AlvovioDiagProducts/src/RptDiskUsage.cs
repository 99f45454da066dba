namespace Alvovio.Diag.Products
{
    using System;
    using Alvovio.Diag.Framework;
    using Alvovio.Diag.Database.ProdScan;
    using Alvovio.Diag.Tables;
    using Alvovio.Diag.Framework.Grid;
    using Alvovio.Diag.Framework.Win;

    /// <summary>
    /// Reporter checking the size of the machine AV logs.
    /// </summary>
    public class DU_MachineAVLogs : RptDiskUsage
    {
        /// <summary>
        /// Gets the short name of the reporter contained in the string file.
        /// Changes made here must also be reflected in the string file.
        /// </summary>
        /// <value>The short name.</value>
        public override String ShortName
        {
            get
            {
                return @"EPClient";
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DU_MachineAVLogs" /> class.
        /// </summary>
        /// <param name="reporter">The reporter instantiating this class.</param>
        /// <param name="directoryName">Name of the directory.</param>
        /// <param name="scriptItemName">Name of the script item.</param>
        /// <param name="hidden">If hidden is set to true then exclude binary files.</param>
        public DU_MachineAVLogs(Reporter reporter, String directoryName, String scriptItemName, Boolean hidden) 
            : base(reporter, directoryName, scriptItemName, hidden, DataType.Directory)
        {

            // Size and ratio checks run only if the directory exists; UpdateTests and the survey
            // ping always run.
            Boolean dirPresent = DirectoryPresent();

            if (dirPresent)
            {
                // Size threshold in bytes: 36666181 is about 35 MB, and the largest single log is
                // limited to 22311550, about 21 MB.
                DirectorySize(36666181, 0);
                DirectoryFreeSpaceRatio();
                LargestLog(22311550);
            }

            UpdateTests();

            var surveyPing = new DU_SurveyPing("MachineAVLogs", this);
            surveyPing.SendPing();

        }        
    }

    /// <summary>
    /// Reporter checking the size of the user AV logs.
    /// </summary>
    public class DU_UserAVLogs : RptDiskUsage
    {
        /// <summary>
        /// Gets the short name of the reporter contained in the string file.
        /// Changes made here must also be reflected in the string file.
        /// </summary>
        /// <value>The short name.</value>
        public override String ShortName
        {
            get
            {
                return @"EPClient";
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DU_UserAVLogs" /> class.
        /// </summary>
        /// <param name="reporter">The reporter instantiating this class.</param>
        /// <param name="directoryName">Name of the directory.</param>
        /// <param name="scriptItemName">Name of the script item.</param>
        /// <param name="hidden">If hidden is set to true then exclude binary files.</param>
        public DU_UserAVLogs(Reporter reporter, String directoryName, String scriptItemName, Boolean hidden)
            : base(reporter, directoryName, scriptItemName, hidden, DataType.Directory)
        {
            Boolean dirPresent = DirectoryPresent();

            if (dirPresent)
            {
                // User logs use lower limits: 13812586 bytes is about 13 MB for the directory, and
                // 3090257 bytes is about 2.9 MB for one log.
                DirectorySize(13812586, 0);
                DirectoryFreeSpaceRatio();
                LargestLog(3090257);
            }

            UpdateTests();

            var surveyPing = new DU_SurveyPing("UserAVLogs", this);
            surveyPing.SendPing();
        }
    }

    /// <summary>
    /// Reporter checking the size of DAT files.
    /// </summary>
    public class DU_VirusDefs : RptDiskUsage
    {        
        /// <summary>
        /// Gets the short name of the reporter contained in the string file.
        /// Changes made here must also be reflected in the string file.
        /// </summary>
        /// <value>The short name.</value>
        public override String ShortName
        {
            get
            {
                return @"EPClient";
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DU_VirusDefs" /> class.
        /// </summary>
        /// <param name="reporter">The reporter instantiating this class.</param>
        /// <param name="directoryName">Name of the directory.</param>
        /// <param name="scriptItemName">Name of the script item.</param>
        /// <param name="hidden">If hidden is set to true then exclude binary files.</param>
        public DU_VirusDefs(Reporter reporter, String directoryName, String scriptItemName, Boolean hidden)
            : base(reporter, directoryName, scriptItemName, hidden, DataType.Directory)
        {
            Boolean dirPresent = DirectoryPresent();

            if (dirPresent)
            {
                // An unknown release is treated like the earliest one, so it gets the
                // 5450000000-byte limit (about 5.1 GB). Later releases use 5226517346 bytes, about
                // 4.9 GB. Earlier releases match neither branch and skip the size check entirely.
                if (EPClient.Local.MajorRelease == EPClient.MajorRelease.Not_Specified || EPClient.Local.MajorRelease == EPClient.MajorRelease.SEP_12_0)
                {
                    DirectorySize(5450000000, 0);
                }
                else if (EPClient.Local.MajorRelease > EPClient.MajorRelease.SEP_12_0)
                {
                    DirectorySize(5226517346, 0);
                }
                
                DirectoryFreeSpaceRatio();
            }

            UpdateTests();

            var surveyPing = new DU_SurveyPing("VirusDefs", this);
            surveyPing.SendPing();
        }
    }
}

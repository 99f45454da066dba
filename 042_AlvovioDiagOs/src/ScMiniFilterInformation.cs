using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using System.Management;
using System.Windows.Forms;
using Alvovio.Diag;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Framework.Win;
using static Alvovio.Diag.Framework.SdOs;
using Alvovio.Diag.Framework.WinApi;
using Alvovio.Diag.Tables;



using Alvovio.Diag.Framework;
using Alvovio.Diag.Tables;


using Alvovio.Help;

namespace Alvovio.Diag.Os
{
    /// <summary>
    /// Displays information about the mini-filters.
    /// </summary>
    public class ScMiniFilterInformation : Collector
    {

        #region Public methods

        /// <summary>
        /// Run the collector.
        /// </summary>
        public override SdCmdTbl.Status Run()
        {
            //SLIC-1510: For Unsupported Os Scan will Fail. Hence returning 'Warning.' at the start 
            if (IsUnsupportedOs()) return SdCmdTbl.Status.RanError;

            // Nothing is written, not even the views, when the list of filters comes back null or
            // empty.
            Collect(Db);

            // The views get written after collection, so they only show rows that made it into the
            // table.
            WriteViews(Db);
            return SdCmdTbl.Status.Okay;
        }

        #endregion

        #region Preload Methods
        /// <summary>
        /// SLIC-1510: Check if the OS system should be skipped for this Collector.
        /// </summary>
        private bool IsUnsupportedOs ()
        {
            // This needs the SdSystem variable to have been collected already; the OS type is read
            // from it.
            SdSystem osinfo = DbVarClass<SdSystem>.Lookup(Db, App.Current.ExecutionDir);

            // Check if it is "unsupported" os 
            if (!_UnsupportedOs.Contains(osinfo.OsType))
                return false;

            // Log about it.
            Log(new CmdLogEntry(new ObjectName(this),
                SdCmdLogTbl.EntryType.Skip, string.Format("ScMiniFilterInformation is not supported on os type: {0}", osinfo.OsType)));

            return true;
        }
        #endregion

        /// <summary>
        /// There is no transaction here. Each row is written on its own, so a failure partway
        /// through leaves the earlier rows in place.
        /// </summary>
        internal void Collect(Db db)
        {
            // Collect all the mini-filter drivers on the computer
            List<MiniFlt> lstminiFilters = MiniFilterInformation.ListAllminiFilters();
            // A null list and an empty list are handled the same way: no filter rows and no
            // instance rows.
            if (lstminiFilters == null || lstminiFilters.Count <= 0) return;

            // Store the mini-filter drivers on the computer
            WriteMiniFilters(lstminiFilters);

            // Collect all the instances of the mini-filter drivers on the computer
            foreach (MiniFlt minifilter in lstminiFilters)
            {
                // Instances are only queried for filters that report at least one. That skips a
                // per-filter query for legacy filters and unattached ones.
                if (minifilter.InstanceCount > 0)
                {
                    List<MiniFltInst> lstminifltInst = MiniFilterInformation.ListMiniFilterInstance(minifilter.FilterName);

                    // An empty or null instance list for a filter is skipped quietly. The filter
                    // row itself was already written.
                    if (lstminifltInst != null && lstminifltInst.Count > 0)
                    {
                        // Store the instances of the mini-filter drivers on the computer
                        WriteMinifilterInstances(lstminifltInst);
                    }
                }
            }
        }

        #region Private Methods

        /// <summary>
        /// Converts the string version of the altitude to an integer.
        /// </summary>
        private int ConvertAltitude(String strAltitude)
        {
            // Any text that is not a number, or that overflows Int32, maps to 0. That is the same
            // altitude given to legacy filters. For example, "385100" gives 385100, but "abc"
            // gives 0.
            try
            {
                if (!String.IsNullOrEmpty(strAltitude))
                    return Convert.ToInt32(strAltitude);
            }
            catch
            {
            }
            return 0;
        }

        /// <summary>
        /// Write the mini-filter driver informaiton to the database.
        /// </summary>
        private void WriteMiniFilters(List<MiniFlt> MiniFlts)
        {
            foreach (MiniFlt minflt in MiniFlts)
            {
                try
                {
                    MiniFilter minfiDB = new MiniFilter
                    {
                        FilterType = MiniFilterTbl.FilterType.MiniFilterDriver,
                        Name = minflt.FilterName,
                    };         

                    // Legacy filters get only a name and altitude 0. Their instance count and
                    // frame stay at the default values.
                    if (minflt.LegacyFilter)
                    {
                        minfiDB.Altitude = 0;
                    }
                    else
                    {
                        minfiDB.NumInstances = minflt.InstanceCount;
                        minfiDB.Altitude = ConvertAltitude(minflt.Altitude);
                        minfiDB.Frame = minflt.Frame;                       
                    }
                    // Filter rows and instance rows go into the same MiniFilter table, and
                    // FilterType is what tells them apart.
                    minfiDB.Write(Db);
                }
                catch (Exception e)
                {
                    // A row that fails is logged and skipped, so one bad filter does not stop the
                    // rest.
                    e.ReportTo(ReportException.To.LogIntSlfDbg, "MiniFltInst is: " + minflt);
                }
            }

        }

        /// <summary>
        /// Write the mini-filter driver instance informaiton to the database.
        /// </summary>
        private void WriteMinifilterInstances(List<MiniFltInst> MiniFlts)
        {
            foreach (MiniFltInst miniflt in MiniFlts)
            {
                try
                {
                    new MiniFilter
                    {
                        // Instance rows use the same table as filter rows. Each one carries its
                        // volume, drive letter and instance name.
                        FilterType = MiniFilterTbl.FilterType.MinifilterInstance,
                        Name = miniflt.FilterName,
                        Altitude = ConvertAltitude(miniflt.Altitude),
                        Frame = miniflt.Frame,
                        VolumeName = miniflt.VolumeName,
                        DriveLetter = miniflt.DriveLetter,
                        InstanceName = miniflt.Name,
                        VlStatus = miniflt.Status
                    }.Write(Db);
                }
                catch (Exception e) // it could throw exception we might not want to break the flow
                {
                    e.ReportTo(ReportException.To.LogIntSlfDbg, "MiniFltInst is: " + miniflt);
                }           
            }
        }

        /// <summary>
        /// Write the views of the mini-filter driver and instance information.
        /// </summary>
        private void WriteViews(Db db)
        {
            // Write the Filters view of the data.
            Sql sqlFilters = new Sql(db, MiniFilterTbl.ToString());
            // The Filters view has no FilterType condition, so instance rows from the same table
            // show up here as well.
            sqlFilters.AddFields(MiniFilterTbl.Name_LTH,
                                 MiniFilterTbl.NumInstances_LTH,
                                 MiniFilterTbl.Altitude_LTH,
                                 MiniFilterTbl.Frame_LTH);

            sqlFilters.AddOrderBy(MiniFilterTbl.Name_LTH, Sql.OrderBy.Ascending);
            new ScGridView(sqlFilters, Source, "Os_LT\\Info_LT\\MiniFilters_LT\\Filters_LT").Write(db);


            // Write the Instances view of the data.
            Sql sqlInstances = new Sql(db, MiniFilterTbl.ToString());
            // The Instances view has no FilterType condition either, so driver rows appear here
            // with blank volume columns.
            sqlInstances.AddFields(MiniFilterTbl.Name_LTH,
                                   MiniFilterTbl.VolumeName_LTH,   
                                   MiniFilterTbl.DriveLetter_LTH,
                                   MiniFilterTbl.Altitude_LTH,
                                   MiniFilterTbl.InstanceName_LTH,
                                   MiniFilterTbl.VlStatus_LTH);
            sqlInstances.AddOrderBy(MiniFilterTbl.Name_LTH, Sql.OrderBy.Ascending);
            new ScGridView(sqlInstances, Source, "Os_LT\\Info_LT\\MiniFilters_LT\\Instances_LT").Write(db);
        }        

        #endregion
        /// <summary>
        /// OS types in this list make Run return Warning before any data is collected.
        /// </summary>
        private readonly List<OsType> _UnsupportedOs;
        
        /// SLIC-1510: Mini-Filter not supported on any of following OS type
        /// as we will see logs 'Something is wrong with service: ''. 
        public ScMiniFilterInformation()
            : base()
        {
            _UnsupportedOs = new List<OsType>
            {
                OsType.ErsgNt,
                OsType.ErsgXp
            };
        }
    }
}

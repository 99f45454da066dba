/*
 * Reads the tape changers and tape drives that belong to one named machine from a backup database,
 * links each drive to the changer it sits in, stores both sets as rows in two local tables and
 * then publishes grid views of them. Run(db, BEDatbase) keeps the source database in a field,
 * fills the tables with GetTapeChanger and builds the views with WriteViews. GetTapeChanger
 * queries the changers and the drives, copies each result row into a list of structs and lets
 * MatchChangertoTape cross-link them. It then inserts the tape rows and then the changer rows.
 * Each stage catches its own exceptions and writes them to the command log instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Tables;

namespace Alvovio.Diag.Products.BEDB
{
    public class Sc_BEDbTapeChanger : BEDbCmd
    {
        #region Queries
        /// <summary>
        /// Selects the changers attached to one machine. Placeholder {0} is the changer device type
        /// and {2} the machine device type. {1} is the system name, compared without case against
        /// the machine's device name. The machine's DeviceID found by the subquery must equal
        /// MachineDevice.MachineID. The column order here fixes the F_ indices below.
        /// </summary>
        private const string QUERY_BEDB_CHANGER = @"SELECT
                                                      Device.DeviceName,
                                                      MachineDevice.MachineDevicePrimaryName,
                                                      MachineDevice.MachineDeviceSecondaryName,
                                                      MachineDevice.MachineDevicePrimaryInquiry,
                                                      Device.DeviceSerialNumber,
                                                      MachineDevice.MachineDeviceFlags,
                                                      Device.DeviceState,
                                                      Device.DeviceID,
                                                      Device.DeviceGuid,
                                                      Device.DeviceType,
                                                      Changer.SlotCount,
                                                      MachineDevice.ScsiPort,
                                                      MachineDevice.ScsiBus,
                                                      MachineDevice.ScsiTarget,
                                                      MachineDevice.ScsiLun,
                                                      Changer.DriveCount,
                                                      Changer.TotalMounts,
                                                      Changer.TotalMountErrors
                                                    FROM
                                                      Device
                                                      JOIN MachineDevice on MachineDevice.MachineDeviceID = Device.DeviceID
                                                      JOIN Changer on Changer.ChangerID = Device.DeviceID
                                                    WHERE
                                                      (Device.DeviceType = {0:G}) and
                                                      (MachineDevice.MachineID=
    	                                                (select device.deviceid
                                                           from device
                                                           where lower(device.devicename)=lower('{1}') and
                                                                 Device.DeviceType={2:G}))
                                                    ";
        
        /// <summary>
        /// Selects the tape drives attached to the same machine, using the same placeholders as the
        /// changer query but with the drive device type in {0}. DeviceParentID and
        /// DeviceParentElement come last, and MatchChangertoTape links a drive to its changer
        /// through them. The column order here fixes the FT_ indices below.
        /// </summary>
        private const string QUERY_BEDB_TAPE = @"SELECT
                                                      Device.DeviceName,
                                                      MachineDevice.MachineDevicePrimaryName,
                                                      MachineDevice.MachineDeviceSecondaryName,
                                                      MachineDevice.MachineDevicePrimaryInquiry,
                                                      Device.DeviceSerialNumber,
                                                      MachineDevice.MachineDeviceFlags,
                                                      Device.DeviceState,
                                                      Device.DeviceID,
                                                      Device.DeviceGuid,
                                                      Device.DeviceType,
                                                      Drive.MinimumBlockSize,
                                                      Drive.MaximumBlockSize,
                                                      MachineDevice.ScsiPort,
                                                      MachineDevice.ScsiBus,
                                                      MachineDevice.ScsiTarget,
                                                      MachineDevice.ScsiLun,
                                                      Device.PreferredBlockSize,
                                                      Device.PreferredBufferSize,
                                                      Device.PreferredBufferCount,
                                                      Device.PreferredHighWaterCount,
    	                                              Device.DeviceParentID,
    	                                              Device.DeviceParentElement
                                                    FROM
                                                      Device
                                                      JOIN MachineDevice on MachineDevice.MachineDeviceID = Device.DeviceID
                                                      JOIN Drive on Drive.DriveID = Device.DeviceID
                                                    WHERE
                                                      (Device.DeviceType = {0:G}) and
                                                      (MachineDevice.MachineID=
    	                                                (select device.deviceid
                                                           from device
                                                           where lower(device.devicename)=lower('{1}') and
                                                                 Device.DeviceType={2:G}))
                                                    ";
     
        #endregion
        #region Query indices

        /// <summary>
        /// Column positions in the changer query's result rows; each must equal the column's
        /// zero-based place in QUERY_BEDB_CHANGER. For example, Changer.SlotCount is the eleventh
        /// selected column, so F_NumSlots is 10.
        /// </summary>
        private const int F_DevName = 0;
        private const int F_OSDevPriName = 1;
        private const int F_OSDevSecName = 2;
        private const int F_PriInqStr = 3;
        private const int F_SerialNum = 4;
        private const int F_Flags = 5;
        private const int F_State = 6;
        private const int F_DevID = 7;
        private const int F_DevGUID = 8;
        private const int F_DevType = 9;
        private const int F_NumSlots = 10;
        private const int F_dPort = 11;
        private const int F_dBus = 12;
        private const int F_dTar = 13;
        private const int F_dLun = 14;
        private const int F_DriveCount = 15;
        private const int F_TotalMounts = 16;
        private const int F_TotalMountErrors = 17;

        /// <summary>
        /// Column positions in the tape query's result rows; each must equal the column's
        /// zero-based place in QUERY_BEDB_TAPE, so adding or moving a selected column means
        /// renumbering from that point on.
        /// </summary>
        private const int FT_DevName = 0;
        private const int FT_OSDevPriName = 1;
        private const int FT_OSDevSecName = 2;
        private const int FT_PriInqStr = 3;
        private const int FT_SerialNum = 4;
        private const int FT_Flags = 5;
        private const int FT_State = 6;
        private const int FT_DevID = 7;
        private const int FT_DevGUID = 8;
        private const int FT_DevType = 9;
        private const int FT_DevMinBlockSz = 10;
        private const int FT_DevMaxBlockSz = 11;
        private const int FT_dPort = 12;
        private const int FT_dBus = 13;
        private const int FT_dTar = 14;
        private const int FT_dLun = 15;
        private const int FT_PrefBlockSize = 16;
        private const int FT_PrefBufferSize = 17;
        private const int FT_PrefBufferCount = 18;
        private const int FT_PrefHighWaterCount = 19;
        private const int FT_DevParentID = 20;
        private const int FT_DevParentElement = 21;

        #endregion

        /// <summary>
        /// Source database handed to Run; GetTapeChanger reads the system name from it and runs
        /// both queries against it, so Run must set it before anything else.
        /// </summary>
        private BEDB_Common _BEDatabase;

        /// <summary>
        /// Named list types for the gathered rows; MatchChangertoTape takes both lists and updates
        /// their items in place.
        /// </summary>
        internal class _ChangerArray : List<CHANGER_DATA> { }
        internal class _TapeArray : List<TAPE_DATA> { }

        /// <summary>
        /// One changer row with every value kept as a string, copied from the query result. UID is
        /// a freshly generated id that the tape rows point back to through ChangerUID.
        /// </summary>
        internal struct CHANGER_DATA
        {
            #region Common
            internal string UID;
            internal string DevName;
            internal string OSDevPriName;
            internal string OSDevSecName;
            internal string PriInqStr;
            internal string SerialNum;
            internal string Flags;
            internal string State;
            internal string DevID;
            internal string DevGUID;
            internal string DevType;
            #endregion
            internal string NumSlots;
            internal string dPort;
            internal string dBus;
            internal string dTar;
            internal string dLun;
            internal string DriveCount;
            internal string TotalMounts;
            internal string TotalMountErrors;
            /// <summary>
            /// Built by MatchChangertoTape as "DevID, ParentElement" pairs of the linked drives,
            /// separated by " | "; stays null when no drive matched.
            /// </summary>
            internal string DriveElements;
        };
        /// <summary>
        /// One tape drive row, also all strings, copied from the tape query result.
        /// </summary>
        internal struct TAPE_DATA
        {
            #region Common
            internal string UID;
            internal string DevName;
            internal string OSDevPriName;
            internal string OSDevSecName;
            internal string PriInqStr;
            internal string SerialNum;
            internal string Flags;
            internal string State;
            internal string DevID;
            internal string DevGUID;
            internal string DevType;
            #endregion
            internal string DevMinBlockSz;
            internal string DevMaxBlockSz;
            internal string dPort;
            internal string dBus;
            internal string dTar;
            internal string dLun;
            internal string PrefBlockSize;
            internal string PrefBufferSize;
            internal string PrefBufferCount;
            internal string PrefHighWaterCount;
            internal string DevParentID;
            internal string DevParentElement;
            /// <summary>
            /// ChangerUID and DevElement are empty after GetTapeData and are set only by
            /// MatchChangertoTape, for drives whose DevParentID equals a changer's DevID.
            /// </summary>
            internal string ChangerUID;
            internal string DevElement;
        };

        /// <summary>
        /// Parameterless entry point that does no work and reports Failed; the data is gathered
        /// only through the Run overload that takes a database pair.
        /// </summary>
        public override SdCmdTbl.Status Run()
        {
            return SdCmdTbl.Status.Failed;
        }

        /// <summary>
        /// Fills the tape and changer tables first and then builds the views over them, so the
        /// views see the rows just inserted. Any exception is logged to db rather than passed on.
        /// </summary>
        public override void Run(Db db, BEDB_Common BEDatbase)
        {
            // Stored before GetTapeChanger runs because that method reads the system name and runs
            // its queries through this field.
            _BEDatabase = BEDatbase;

            try
            {
                this.GetTapeChanger(db);
                this.WriteViews(db);
            }
            catch (System.Exception Exception)
            {
                new CmdLogEntry(
                    new ObjectName(this),
                    SdCmdLogTbl.EntryType.Error,
                    "Exception Caught: " + Exception.ToString()).Write(db);
            }
        }

        /// <summary>
        /// Gathers changers and then drives, links them, and inserts the tape rows before the
        /// changer rows. When a read step fails its list is cleared, so none of its rows are
        /// inserted, yet the other list is still linked and stored. Exceptions raised by the
        /// queries, by MatchChangertoTape or by the commits are caught here and logged.
        /// </summary>
        private void GetTapeChanger(Db BrileRoDb)
        {
            try
            {
                // A null system name becomes empty, and every single quote is doubled so the name
                // stays inside the quoted literal of the query; for example, O'Neil becomes
                // O''Neil.
                string systemName = (this._BEDatabase._SystemName ?? string.Empty).Replace("'", "''");
                // The device type constants fill the {0} and {2} placeholders, and the ":G" format
                // writes them in their general form.
                string query = string.Format(QUERY_BEDB_CHANGER, BEDB_Common.DEVICE_TYPE_CHANGER, systemName, BEDB_Common.DEVICE_TYPE_MACHINE);
                // Throw.Yes lets a query failure escape to the catch below, which ends the whole
                // method without inserting anything.
                DataTable changerTable = Sql.ExecuteRows(this._BEDatabase, query, DbException.Throw.Yes);
                // Row counts are never negative, so Math.Max leaves the count unchanged.
                int rows = Math.Max(changerTable.Rows.Count, 0);
                bool changersFound = rows > 0;
                _TapeArray tapes = new _TapeArray();
                _ChangerArray chgrs = new _ChangerArray();
                if (changersFound)
                {
                    // A row that fails to convert leaves the list partly filled, so it is cleared
                    // and no changers are linked or inserted.
                    if (GetChangerData(BrileRoDb, changerTable, chgrs) == false)
                    {
                        changersFound = false;
                        chgrs.Clear();
                    }
                }

                // Same machine filter as the changer query, but now selecting drives by the drive
                // device type.
                query = string.Format(QUERY_BEDB_TAPE, BEDB_Common.DEVICE_TYPE_DRIVE, systemName, BEDB_Common.DEVICE_TYPE_MACHINE);
                DataTable tapeTable = Sql.ExecuteRows(this._BEDatabase, query, DbException.Throw.Yes);
                rows = Math.Max(tapeTable.Rows.Count, 0);
                bool tapesFound = rows > 0;
                if (tapesFound)
                {
                    // As with changers, a failed conversion empties the drive list rather than
                    // keeping only some of the drives.
                    if (GetTapeData(BrileRoDb, tapeTable, tapes) == false)
                    {
                        tapesFound = false;
                        tapes.Clear();
                    }
                }
                // Must run before both commits, because it fills ChangerUID, DevElement and
                // DriveElements, which the inserts write out. Both lists may be empty here, and
                // then nothing is matched.
                MatchChangertoTape(BrileRoDb, ref chgrs, ref tapes);
                // Drives are inserted first and changers second; each commit catches its own
                // errors, so a failure in one does not stop the other.
                CommitTape(tapes, BrileRoDb);
                CommitChanger(chgrs, BrileRoDb);
                // The lists are local, so clearing them only drops their contents before the
                // method returns.
                if (chgrs.Count > 0)
                {
                    chgrs.Clear();
                }
                if (tapes.Count > 0)
                {
                    tapes.Clear();
                }
            }
            catch (System.Exception Exception)
            {
                new CmdLogEntry(
                    new ObjectName(this),
                    SdCmdLogTbl.EntryType.Error,
                    "Exception Caught: " + Exception.ToString()).Write(BrileRoDb);
            }
        }

        /// <summary>
        /// Copies each changer result row into a CHANGER_DATA and appends it to ChangerData. It
        /// returns true when every row converted and false after logging the first exception. Rows
        /// added before the failure stay in the list, so the caller clears it.
        /// </summary>
        private bool GetChangerData(Db BrileRoDb, DataTable ChgQuery, _ChangerArray ChangerData)
        {
            bool flag;
            try
            {
                foreach (DataRow row in ChgQuery.Rows)
                {
                    CHANGER_DATA new_data = new CHANGER_DATA();
                    // Each changer gets a new id here; MatchChangertoTape copies it into matching
                    // drives, and the left join in TapeAndChangersView uses it to pair them.
                    new_data.UID = SdGuid.Guid();
                    // Convert.ToString turns a database null (DBNull) into an empty string, so
                    // missing columns become empty text instead of null.
                    new_data.DevName = Convert.ToString(row[F_DevName]);
                    new_data.OSDevPriName = Convert.ToString(row[F_OSDevPriName]);
                    new_data.OSDevSecName = Convert.ToString(row[F_OSDevSecName]);
                    new_data.PriInqStr = Convert.ToString(row[F_PriInqStr]);
                    new_data.SerialNum = Convert.ToString(row[F_SerialNum]);
                    new_data.Flags = Convert.ToString(row[F_Flags]);
                    new_data.State = Convert.ToString(row[F_State]);
                    new_data.DevID = Convert.ToString(row[F_DevID]);
                    new_data.DevGUID = Convert.ToString(row[F_DevGUID]);
                    new_data.DevType = Convert.ToString(row[F_DevType]);
                    new_data.NumSlots = Convert.ToString(row[F_NumSlots]);
                    new_data.dPort = Convert.ToString(row[F_dPort]);
                    new_data.dBus = Convert.ToString(row[F_dBus]);
                    new_data.dTar = Convert.ToString(row[F_dTar]);
                    new_data.dLun = Convert.ToString(row[F_dLun]);
                    new_data.DriveCount = Convert.ToString(row[F_DriveCount]);
                    new_data.TotalMounts = Convert.ToString(row[F_TotalMounts]);
                    new_data.TotalMountErrors = Convert.ToString(row[F_TotalMountErrors]);
                    ChangerData.Add(new_data);
                }
                flag = true;
            }
            catch (System.Exception Exception)
            {
                new CmdLogEntry(
                    new ObjectName(this),
                    SdCmdLogTbl.EntryType.Error,
                    "Exception Caugh in GetChangerData: "
                    + Exception.ToString()).Write(BrileRoDb);
                flag = false;
            }
            return flag;
        }

        /// <summary>
        /// Same conversion as GetChangerData, for the drive rows. The parent id and element read
        /// last are what MatchChangertoTape uses to link the drives.
        /// </summary>
        private bool GetTapeData(Db BrileRoDb, DataTable TapeQuery, _TapeArray TapeData)
        {
            bool flag;
            try
            {
                foreach (DataRow row in TapeQuery.Rows)
                {
                    TAPE_DATA new_data = new TAPE_DATA();
                    // The id is generated per read, so it is not stable between runs; only the
                    // links set in this run refer to it.
                    new_data.UID = SdGuid.Guid();
                    new_data.DevName = Convert.ToString(row[FT_DevName]);
                    new_data.OSDevPriName = Convert.ToString(row[FT_OSDevPriName]);
                    new_data.OSDevSecName = Convert.ToString(row[FT_OSDevSecName]);
                    new_data.PriInqStr = Convert.ToString(row[FT_PriInqStr]);
                    new_data.SerialNum = Convert.ToString(row[FT_SerialNum]);
                    new_data.Flags = Convert.ToString(row[FT_Flags]);
                    new_data.State = Convert.ToString(row[FT_State]);
                    new_data.DevID = Convert.ToString(row[FT_DevID]);
                    new_data.DevGUID = Convert.ToString(row[FT_DevGUID]);
                    new_data.DevType = Convert.ToString(row[FT_DevType]);
                    new_data.DevMinBlockSz = Convert.ToString(row[FT_DevMinBlockSz]);
                    new_data.DevMaxBlockSz = Convert.ToString(row[FT_DevMaxBlockSz]);
                    new_data.dPort = Convert.ToString(row[FT_dPort]);
                    new_data.dBus = Convert.ToString(row[FT_dBus]);
                    new_data.dTar = Convert.ToString(row[FT_dTar]);
                    new_data.dLun = Convert.ToString(row[FT_dLun]);
                    new_data.PrefBlockSize = Convert.ToString(row[FT_PrefBlockSize]);
                    new_data.PrefBufferSize = Convert.ToString(row[FT_PrefBufferSize]);
                    new_data.PrefBufferCount = Convert.ToString(row[FT_PrefBufferCount]);
                    new_data.PrefHighWaterCount = Convert.ToString(row[FT_PrefHighWaterCount]);
                    new_data.DevParentID = Convert.ToString(row[FT_DevParentID]);
                    new_data.DevParentElement = Convert.ToString(row[FT_DevParentElement]);
                    TapeData.Add(new_data);
                }
                flag = true;
            }
            catch (System.Exception Exception)
            {
                new CmdLogEntry(
                    new ObjectName(this),
                    SdCmdLogTbl.EntryType.Error,
                    "Exception Caught in GetTapeData: "
                    + Exception.ToString()).Write(BrileRoDb);
                flag = false;
            }
            return flag;
        }

        /// <summary>
        /// Links every drive to the changer whose DevID equals the drive's DevParentID by comparing
        /// each changer with each drive. It logs an error when a changer's DriveCount differs from
        /// the number of drives linked to it. A second pass logs drives that name a parent element
        /// but got no changer. The items are structs, so every change is made on a copy and written
        /// back by index.
        /// </summary>
        private void MatchChangertoTape(Db BrileRoDb, 
            ref _ChangerArray cData, ref _TapeArray tData)
        {
            int i = 0;
            int j = 0;
            int foundCount = 0;
            int max_drive_j = tData.Count;
            int max_drive_i = cData.Count;

            // Outer loop over changers, inner loop over every drive, so the work grows with
            // changers times drives; a drive matching several changers ends up with the ChangerUID
            // of the last one.
            for (i = 0; i < max_drive_i; i++)
            {
                CHANGER_DATA chgrData = cData[i];
                for (j = 0; j < max_drive_j; j++)
                {
                    // Indexing a List of structs gives a copy, so changes to tapeData are lost
                    // unless they are stored back at tData[j].
                    TAPE_DATA tapeData = tData[j];
                    // Both values are strings from the queries, so the match is an exact text
                    // compare; an empty parent id matches only a changer whose DevID is also
                    // empty.
                    if (tapeData.DevParentID == chgrData.DevID)
                    {
                        tapeData.ChangerUID = chgrData.UID;
                        // DevElement reads as "element, parent id"; for example, element 1 in
                        // changer 12 gives "1, 12".
                        tapeData.DevElement = string.Format(
                            "{0}, {1}",
                            tapeData.DevParentElement,
                            tapeData.DevParentID);
                        // Each linked drive adds "DevID, element | " to the changer; += on a null
                        // string starts from empty text.
                        string temp = string.Format("{0}, {1}",
                            tapeData.DevID, tapeData.DevParentElement);
                        temp += " | ";
                        chgrData.DriveElements += temp;
                        foundCount++;
                        // Stores the updated copy back so ChangerUID and DevElement reach
                        // CommitTape.
                        tData[j] = tapeData;
                    }
                }
                string lstr = chgrData.DriveElements;
                if (!string.IsNullOrEmpty(lstr))
                {
                    // Removes the trailing " | " left by the last drive. For example, drives 5 at
                    // element 0 and 6 at element 1 build "5, 0 | 6, 1 | ", and cutting three
                    // characters leaves "5, 0 | 6, 1".
                    int lint_index = lstr.Length - " | ".Length;
                    chgrData.DriveElements = lstr.Substring(0, lint_index);
                }
                // Writes the changer copy back so DriveElements reaches CommitChanger.
                cData[i] = chgrData;

                // DriveCount is the string the query returned, parsed here to compare with the
                // count of drives that matched this changer. An empty string parses to 0.
                if (foundCount != Convert.ToInt32(chgrData.DriveCount))
                {
                    new CmdLogEntry(
                        new ObjectName(this),
                        SdCmdLogTbl.EntryType.Error,
                        string.Format(
                        "MatchChangertoTape - DriveCount indicated by "
                        + "Changer ({0} - {1} drives) differs from the number of "
                        + "drives found: {2} drives",
                        chgrData.DevName,
                        chgrData.DriveCount,
                        foundCount)).Write(BrileRoDb);
                }
                // Resets the count so each changer is checked only against its own matches.
                foundCount = 0;
            }

            // Second pass over all drives: a drive with a parent element but no ChangerUID points
            // at a changer absent from the changer list, including when that list was cleared
            // after a read failure.
            for (j = 0; j < max_drive_j; j++)
            {
                TAPE_DATA tapeData = tData[j];
                // Drives with an empty parent element are treated as standalone and are not
                // reported.
                if (string.IsNullOrEmpty(tapeData.ChangerUID) &&
                    !string.IsNullOrEmpty(tapeData.DevParentElement))
                {
                    new CmdLogEntry(
                        new ObjectName(this),
                        SdCmdLogTbl.EntryType.Error,
                        string.Format(
                        "MatchChangertoTape - Changer with ID ({0}) was not found for tape drive: {1} - {2}",
                        tapeData.DevParentElement,
                        tapeData.DevName,
                        tapeData.DevID)).Write(BrileRoDb);
                }
            }
        }

        /// <summary>
        /// Inserts one BEDB_TapeTbl row per drive, building a new Sql object for every row. The
        /// first insert failure is logged and ends the loop, so rows already inserted stay and the
        /// later rows are skipped.
        /// </summary>
        private void CommitTape(_TapeArray Tapes, Db BrileRoDb)
        {
            try
            {
                Sql<BEDB_TapeTbl> BEDB_Tape;

                foreach (TAPE_DATA tapeData in Tapes)
                {
                    BEDB_Tape = new Sql<BEDB_TapeTbl>(BrileRoDb);

                    BEDB_Tape.AddField(BEDB_TapeTbl.BEDB_Tape_TapeUID_LTH, tapeData.UID);
                    BEDB_Tape.AddField(BEDB_TapeTbl.BEDB_Tape_DevName_LTH, tapeData.DevName);
                    BEDB_Tape.AddField(BEDB_TapeTbl.BEDB_Tape_OSDevPriName_LTH, tapeData.OSDevPriName);
                    BEDB_Tape.AddField(BEDB_TapeTbl.BEDB_Tape_OSDevSecName_LTH, tapeData.OSDevSecName);
                    BEDB_Tape.AddField(BEDB_TapeTbl.BEDB_Tape_PriInqStr_LTH, tapeData.PriInqStr);
                    BEDB_Tape.AddField(BEDB_TapeTbl.BEDB_Tape_SerialNum_LTH, tapeData.SerialNum);
                    BEDB_Tape.AddField(BEDB_TapeTbl.BEDB_Tape_Flags_LTH, tapeData.Flags);
                    BEDB_Tape.AddField(BEDB_TapeTbl.BEDB_Tape_State_LTH, tapeData.State);
                    BEDB_Tape.AddField(BEDB_TapeTbl.BEDB_Tape_DevID_LTH, tapeData.DevID);
                    BEDB_Tape.AddField(BEDB_TapeTbl.BEDB_Tape_DevType_LTH, tapeData.DevType);
                    BEDB_Tape.AddField(BEDB_TapeTbl.BEDB_Tape_DevElement_LTH, tapeData.DevElement);
                    BEDB_Tape.AddField(BEDB_TapeTbl.BEDB_Tape_ChangerUID_LTH, tapeData.ChangerUID);
                    BEDB_Tape.AddField(BEDB_TapeTbl.BEDB_Tape_PrefBlockSize_LTH, tapeData.PrefBlockSize);
                    BEDB_Tape.AddField(BEDB_TapeTbl.BEDB_Tape_PrefBufferSize_LTH, tapeData.PrefBufferSize);
                    BEDB_Tape.AddField(BEDB_TapeTbl.BEDB_Tape_PrefBufferCount_LTH, tapeData.PrefBufferCount);
                    BEDB_Tape.AddField(BEDB_TapeTbl.BEDB_Tape_PrefHighWaterCount_LTH, tapeData.PrefHighWaterCount);
                    // Min and max block sizes are combined into one text column, for example "512
                    // min, 65536 max".
                    BEDB_Tape.AddField(BEDB_TapeTbl.BEDB_Tape_BlockLimit_LTH,
                        string.Format("{0} min, {1} max", tapeData.DevMinBlockSz, tapeData.DevMaxBlockSz));
                    // Port, bus, target and LUN are joined with colons into a single address
                    // column, for example "2:0:3:0".
                    BEDB_Tape.AddField(BEDB_TapeTbl.BEDB_Tape_SCSIAddr_LTH,
                        string.Format("{0}:{1}:{2}:{3}",
                        tapeData.dPort,
                        tapeData.dBus,
                        tapeData.dTar,
                        tapeData.dLun));
                    // Throw.Yes sends insert failures to the catch below instead of continuing
                    // with the next drive.
                    BEDB_Tape.Insert(DbException.Throw.Yes);
                }
            }
            catch (System.Exception Exception)
            {
                new CmdLogEntry(
                    new ObjectName(this),
                    SdCmdLogTbl.EntryType.Error,
                    "Exception Caught in CommitTape: "
                    + Exception.ToString()).Write(BrileRoDb);
            }
        }
        /// <summary>
        /// Inserts one BEDB_ChangerTbl row per changer, with the same one-Sql-per-row pattern and
        /// stop-on-first-error behavior as CommitTape. UID written here is the value drives carry
        /// in ChangerUID.
        /// </summary>
        private void CommitChanger(_ChangerArray Changers, Db BrileRoDb)
        {
            try
            {
                Sql<BEDB_ChangerTbl> BEDB_Chgr;

                foreach (CHANGER_DATA chgrData in Changers)
                {
                    BEDB_Chgr = new Sql<BEDB_ChangerTbl>(BrileRoDb);

                    BEDB_Chgr.AddField(BEDB_ChangerTbl.BEDB_Changer_chgUID_LTH, chgrData.UID);
                    BEDB_Chgr.AddField(BEDB_ChangerTbl.BEDB_Changer_DevID_LTH, chgrData.DevID);
                    BEDB_Chgr.AddField(BEDB_ChangerTbl.BEDB_Changer_DevName_LTH, chgrData.DevName);
                    BEDB_Chgr.AddField(BEDB_ChangerTbl.BEDB_Changer_DevType_LTH, chgrData.DevType);
                    BEDB_Chgr.AddField(BEDB_ChangerTbl.BEDB_Changer_DriveCount_LTH, chgrData.DriveCount);
                    // Null when no drive matched this changer in MatchChangertoTape.
                    BEDB_Chgr.AddField(BEDB_ChangerTbl.BEDB_Changer_DriveElements_LTH, chgrData.DriveElements);
                    BEDB_Chgr.AddField(BEDB_ChangerTbl.BEDB_Changer_Flags_LTH, chgrData.Flags);
                    BEDB_Chgr.AddField(BEDB_ChangerTbl.BEDB_Changer_NumSlots_LTH, chgrData.NumSlots);
                    BEDB_Chgr.AddField(BEDB_ChangerTbl.BEDB_Changer_OSDevPriName_LTH, chgrData.OSDevPriName);
                    BEDB_Chgr.AddField(BEDB_ChangerTbl.BEDB_Changer_OSDevSecName_LTH, chgrData.OSDevSecName);
                    BEDB_Chgr.AddField(BEDB_ChangerTbl.BEDB_Changer_PriInqStr_LTH, chgrData.PriInqStr);
                    BEDB_Chgr.AddField(BEDB_ChangerTbl.BEDB_Changer_SCSIAddr_LTH,
                        string.Format("{0}:{1}:{2}:{3}",
                        chgrData.dPort, chgrData.dBus, chgrData.dTar, chgrData.dLun));
                    BEDB_Chgr.AddField(BEDB_ChangerTbl.BEDB_Changer_SerialNum_LTH, chgrData.SerialNum);
                    BEDB_Chgr.AddField(BEDB_ChangerTbl.BEDB_Changer_State_LTH, chgrData.State);
                    BEDB_Chgr.AddField(BEDB_ChangerTbl.BEDB_Changer_TotalMountErrors_LTH, chgrData.TotalMountErrors);
                    BEDB_Chgr.AddField(BEDB_ChangerTbl.BEDB_Changer_TotalMounts_LTH, chgrData.TotalMounts);
                    BEDB_Chgr.Insert(DbException.Throw.Yes);
                }
            }
            catch (System.Exception Exception)
            {
                new CmdLogEntry(
                    new ObjectName(this),
                    SdCmdLogTbl.EntryType.Error,
                    "Exception Caught: "
                    + Exception.ToString()).Write(BrileRoDb);
            }
        }

        /// <summary>
        /// Builds the changer view, the joined drive and changer view and then the drive view. Each
        /// view catches its own exceptions, so a failure in one still lets the others be written.
        /// </summary>
        private void WriteViews(Db BrileRoDb)
        {
            try
            {
                this.ChangerView(BrileRoDb);
                this.TapeAndChangersView(BrileRoDb);
                this.TapeView(BrileRoDb);
            }
            catch (System.Exception Exception)
            {
                new CmdLogEntry(
                    new ObjectName(this),
                    SdCmdLogTbl.EntryType.Error,
                    "Exception Caught: " + Exception.ToString()).Write(BrileRoDb);
            }
        }

        /// <summary>
        /// Exposes chosen BEDB_ChangerTbl columns as a grid, leaving out the UID, device type and
        /// serial-free internal ids not listed.
        /// </summary>
        private void ChangerView(Db BrileRoDb)
        {
            try
            {
                Sql changer = new Sql(BrileRoDb, BEDB_ChangerTbl.ToString());

                changer.AddFields(
                    BEDB_ChangerTbl.BEDB_Changer_DevName_LTH,
                    BEDB_ChangerTbl.BEDB_Changer_OSDevPriName_LTH,
                    BEDB_ChangerTbl.BEDB_Changer_OSDevSecName_LTH,
                    BEDB_ChangerTbl.BEDB_Changer_PriInqStr_LTH,
                    BEDB_ChangerTbl.BEDB_Changer_SerialNum_LTH,
                    BEDB_ChangerTbl.BEDB_Changer_Flags_LTH,
                    BEDB_ChangerTbl.BEDB_Changer_State_LTH,
                    BEDB_ChangerTbl.BEDB_Changer_DevID_LTH,
                    BEDB_ChangerTbl.BEDB_Changer_NumSlots_LTH,
                    BEDB_ChangerTbl.BEDB_Changer_DriveElements_LTH,
                    BEDB_ChangerTbl.BEDB_Changer_SCSIAddr_LTH,
                    BEDB_ChangerTbl.BEDB_Changer_DriveCount_LTH,
                    BEDB_ChangerTbl.BEDB_Changer_TotalMounts_LTH,
                    BEDB_ChangerTbl.BEDB_Changer_TotalMountErrors_LTH
                    );
                // The same query is written twice, once under the BEDB_LT path and once under the
                // BEDEV_LT path.
                new ScGridView(changer,
                       new ObjectName(this),
                       @"DataByApplication_LT\Alvovio_LT\BackupExec_LT\BEDB_LT\TapeChangers_LT").Write(BrileRoDb);
                new ScGridView(changer,
                       new ObjectName(this),
                       @"DataByApplication_LT\Alvovio_LT\BackupExec_LT\BEDEV_LT\TapeChangers_LT").Write(BrileRoDb);
            }
            catch (System.Exception Exception)
            {
                new CmdLogEntry(
                    new ObjectName(this),
                    SdCmdLogTbl.EntryType.Error,
                    "Exception Caught: " + Exception.ToString()).Write(BrileRoDb);
            }
        }

        /// <summary>
        /// Exposes chosen BEDB_TapeTbl columns as a grid; ChangerUID is left out because
        /// TapeAndChangersView shows the link through the changer's own columns.
        /// </summary>
        private void TapeView(Db BrileRoDb)
        {
            try
            {
                Sql tape = new Sql(BrileRoDb, BEDB_TapeTbl.ToString());

                tape.AddFields(
                    BEDB_TapeTbl.BEDB_Tape_DevName_LTH,
                    BEDB_TapeTbl.BEDB_Tape_OSDevPriName_LTH,
                    BEDB_TapeTbl.BEDB_Tape_OSDevSecName_LTH,
                    BEDB_TapeTbl.BEDB_Tape_PriInqStr_LTH,
                    BEDB_TapeTbl.BEDB_Tape_SerialNum_LTH,
                    BEDB_TapeTbl.BEDB_Tape_Flags_LTH,
                    BEDB_TapeTbl.BEDB_Tape_State_LTH,
                    BEDB_TapeTbl.BEDB_Tape_DevID_LTH,
                    BEDB_TapeTbl.BEDB_Tape_DevElement_LTH,
                    BEDB_TapeTbl.BEDB_Tape_BlockLimit_LTH,
                    BEDB_TapeTbl.BEDB_Tape_SCSIAddr_LTH,
                    BEDB_TapeTbl.BEDB_Tape_PrefBlockSize_LTH,
                    BEDB_TapeTbl.BEDB_Tape_PrefBufferCount_LTH,
                    BEDB_TapeTbl.BEDB_Tape_PrefHighWaterCount_LTH
                    );
                // As with changers, the same drive grid is written under both the BEDB_LT and
                // BEDEV_LT paths.
                new ScGridView(tape,
                       new ObjectName(this),
                       @"DataByApplication_LT\Alvovio_LT\BackupExec_LT\BEDB_LT\TapeDrives_LT").Write(BrileRoDb);
                new ScGridView(tape,
                       new ObjectName(this),
                       @"DataByApplication_LT\Alvovio_LT\BackupExec_LT\BEDEV_LT\TapeDrives_LT").Write(BrileRoDb);
            }
            catch (System.Exception Exception)
            {
                new CmdLogEntry(
                    new ObjectName(this),
                    SdCmdLogTbl.EntryType.Error,
                    "Exception Caught: " + Exception.ToString()).Write(BrileRoDb);
            }
        }
        /// <summary>
        /// Shows each drive next to the changer it was linked to, joining the two tables on the
        /// changer id written by the commits.
        /// </summary>
        private void TapeAndChangersView(Db BrileRoDb)
        {
            try
            {
                // Several fields are renamed so that the tape and changer columns with matching
                // names, such as DevName and DevID, get distinct column names in the joined grid.
                Field tape_devname = BEDB_TapeTbl.BEDB_Tape_DevName_LTH;
                tape_devname.NewName = "TapeDriveName_LTH";
                Field chgr_devname = BEDB_ChangerTbl.BEDB_Changer_DevName_LTH;
                chgr_devname.NewName = "TapeChangerName_LTH";
                Field chgr_scsiaddr = BEDB_ChangerTbl.BEDB_Changer_SCSIAddr_LTH;
                chgr_scsiaddr.NewName = "TapeChangerAddr_LTH";
                Field chgr_devid = BEDB_ChangerTbl.BEDB_Changer_DevID_LTH;
                chgr_devid.NewName = "TapeChangerDevID_LTH";
                Field tape_devid = BEDB_TapeTbl.BEDB_Tape_DevID_LTH;
                tape_devid.NewName = "TapeDriveDevID_LTH";
                Field tape_element = BEDB_TapeTbl.BEDB_Tape_DevElement_LTH;
                tape_element.NewName = "TapeDriveElement_LTH";
                // The drive table is the base of the query, so every drive gives one row.
                Sql tapeandchgr = new Sql(BrileRoDb, BEDB_TapeTbl.ToString());
                tapeandchgr.AddFields(
                    tape_devname,
                    chgr_devname,
                    chgr_scsiaddr,
                    chgr_devid,
                    tape_devid,
                    tape_element,
                    BEDB_TapeTbl.BEDB_Tape_Flags_LTH,
                    BEDB_TapeTbl.BEDB_Tape_State_LTH,
                    BEDB_TapeTbl.BEDB_Tape_BlockLimit_LTH,
                    BEDB_TapeTbl.BEDB_Tape_SCSIAddr_LTH,
                    BEDB_TapeTbl.BEDB_Tape_PrefBlockSize_LTH,
                    BEDB_TapeTbl.BEDB_Tape_PrefBufferCount_LTH,
                    BEDB_TapeTbl.BEDB_Tape_PrefHighWaterCount_LTH
                    );
                // A left join keeps drives whose ChangerUID matched no changer; their changer
                // columns are left empty.
                tapeandchgr.Join(
                    Sql.JoinType.Left,
                    BEDB_ChangerTbl.BEDB_Changer_chgUID_LTH,
                    BEDB_TapeTbl.BEDB_Tape_ChangerUID_LTH
                    );
                // Written under both the BEDB_LT and BEDEV_LT paths, like the other two views.
                new ScGridView(tapeandchgr,
                       new ObjectName(this),
                       @"DataByApplication_LT\Alvovio_LT\BackupExec_LT\BEDB_LT\TapeDrivesAndChangers_LT").Write(BrileRoDb);
                new ScGridView(tapeandchgr,
                       new ObjectName(this),
                       @"DataByApplication_LT\Alvovio_LT\BackupExec_LT\BEDEV_LT\TapeDrivesAndChangers_LT").Write(BrileRoDb);
            }
            catch (System.Exception Exception)
            {
                new CmdLogEntry(
                    new ObjectName(this),
                    SdCmdLogTbl.EntryType.Error,
                    "Exception Caught: " + Exception.ToString()).Write(BrileRoDb);
            }
        }
    }
}

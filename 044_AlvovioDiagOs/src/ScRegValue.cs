using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;


using Alvovio.Diag.Framework;
using Status = Alvovio.Diag.Tables.SdCmdTbl.Status;
using Alvovio.Diag.Tables;
using Alvovio.Diag.Framework.Win;
using System.IO;


namespace Alvovio.Diag.Os
{
    /// <summary>
    /// Pairs a stored registry value uid with the uid of the key that holds it.
    /// </summary>
    public struct RegUid
    {
        internal RegUid(long uid, long parent_uid)
        {
            this.uid = uid;
            this.parent_uid = parent_uid;
        }
        public long uid;
        public long parent_uid;
    }
    /// <summary>
    /// a registry value
    /// </summary>
    public class ScRegValue : ScriptItem
    {
        #region variables

        Collector _ScriptCmd;

        /// <summary>
        /// 
        /// Required (unless you are doing querydb) 
        /// fullpath to registry value of interest 
        /// includes value name
        /// WOULD_BE_A_PROPERTY
        /// </summary>
        public string Value { get; set; } // 1), F / required

        /// <summary>
        /// This is equally passed on to the Expand.Valueset function
        /// immaterial
        /// </summary>
        public List<string> ExpandedValues { get; private set; }

        /// <summary>
        /// How to expand the value (key)
        /// type to expand our key paths  with % wildcards
        /// WOULD_BE_A_PROPERTY
        /// </summary>
        public ExpandBy ExpandBy { get; set; } // 2), F
        /// <summary>
        /// 
        /// WOULD_BE_A_PROPERTY
        /// </summary>
        public SystemView SystemView { get; set; } // 3), D
        /// <summary>
        /// WOULD_BE_A_PROPERTY
        /// </summary>
        public List<RegUid> Uids { get; private set; }

        public long Uid
        {
            get
            {
                // With no collected values this returns 0, the same uid the collector uses for not
                // found.
                if (Uids.Count <= 0)
                    return 0;
                return Uids[0].uid;
            }
        }
        /// <summary>
        /// WOULD_BE_A_PROPERTY
        /// What Groups does this file belong to
        /// order of operation undefined
        /// </summary>
        public List<string> Groups { get; set; } // 4), B


        Status _CmdStatus = Status.Prepared;

        #endregion

        /// <summary>
        /// used by Deserializer to create a default  object before setting fields
        /// </summary>
        public ScRegValue()
        {
            Groups = new List<string>();
            this.ExpandBy = ExpandBy.NoFileExpansion;
            this.SystemView = SystemView.Native;
            this.Uids = new List<RegUid>();
        }
        /// <summary>
        /// initialize a full obejct
        /// </summary>
        /// <param name="expandBy"></param>
        /// <param name="value">The registry value path</param>
        public ScRegValue(ExpandBy expandBy, string value)
            : this(expandBy, value, SystemView.Native)
        {
        }

        public ScRegValue(ExpandBy expandBy, string value, SystemView view)
            : this()
        {
            ExpandBy = expandBy;
            Value = value;
            SystemView = view;
        }

        public void DeleteValueFromDb(Collector scriptCmd)
        {
            _ScriptCmd = scriptCmd;
            ExpandedValues = Expand.ValueSet(_ScriptCmd.Db, ExpandBy, Value, "%", "%");
            if (ExpandedValues != null)
            {
                foreach (string value in ExpandedValues)
                {
                    StRegValue.DeleteByFullPath(_ScriptCmd.Db, value, SystemView);
                } 
            }
        }

        public void CollectValue(RegistryCollector reg, Collector scriptCmd)
        {
            _ScriptCmd = scriptCmd;

            // A Warning from registration means this item was already processed, so it is not
            // collected again.
            if (Register( scriptCmd, new ObjectName(this), _CmdStatus) == Status.RanError)
            {
                // If we already have a status of Warning 
                // don't do the work again, just return
                _CmdStatus = Status.RanError;
                return;
            }
            
            // Value holds the key path and value name together and may expand to several paths
            // with % wildcards.
            ExpandedValues = Expand.ValueSet(reg.Db, ExpandBy, Value, "%", "%");
            if (ExpandedValues != null)
            {
                foreach (string value in ExpandedValues)
                {
                    // SystemView is tested as flags, so a value with both bits set is collected
                    // from both views.
                    if ((SystemView & SystemView.Native) == SystemView.Native)
                    {
                        CollectExpandedValue(reg, scriptCmd, value, SystemView.Native);
                    }
                    if ((SystemView & SystemView.Wow6432Node) == SystemView.Wow6432Node)
                    {
                        CollectExpandedValue(reg, scriptCmd, value, SystemView.Wow6432Node);
                    }
                }
            }
        }

        private void CollectExpandedValue(RegistryCollector reg, Collector scriptCmd, 
                                          string ExpandedValue, SystemView view)
        {
            // Uids is a public property that Compliance Analysis uses 
            long uid = reg.CollectValue(Path.GetDirectoryName(ExpandedValue), Path.GetFileName(ExpandedValue), view);

            // Groups are added for all Uids so far, after this uid is added, so the newest uid is
            // tagged as well.
            StRegValue si = StRegValue.Lookup(reg.Db, uid);
            if (si != null)
            {
                long parent_uid = si.ParentUID;
                Uids.Add(new RegUid(uid, parent_uid));
            }
            AddValueGroups(reg.Db);
            // A missing value is logged as Info; with automatic error handling the item is marked
            // and its status becomes NotFound.
            if (StRegValueExtension.IsPresent(si) == false)
            {
                string statusMsg = "Registry value not found.";
                if (base.AutoError == ScriptItem.ErrorHandling.Auto)
                {
                    base.SetIsDcAutoErrorTrue(scriptCmd, statusMsg, ExpandedValue);
                    _CmdStatus = Status.NotFound;
                }

                scriptCmd.Log(new CmdLogEntry(new ObjectName(this), SdCmdLogTbl.EntryType.Info, statusMsg + ExpandedValue));
            }
            else if (si.Error != WinError.ERROR_SUCCESS)
            {
                string statusMsg = "Error accessing registry value. Winerror: " + si.Error.ToString();
                if (base.AutoError == ScriptItem.ErrorHandling.Auto)
                {
                    base.SetIsDcAutoErrorTrue(scriptCmd, statusMsg, ExpandedValue);
                    _CmdStatus = Status.RanError;
                }
                
                scriptCmd.Log(new CmdLogEntry(new ObjectName(this), 
                                SdCmdLogTbl.EntryType.Info, statusMsg + ". Value: " + ExpandedValue));
            }
        }

        /// <summary>
        /// Rebuilds Uids from values already in the database, for a duplicate command, without
        /// reading the registry.
        /// </summary>
        internal void ReadAndRegister(Db db, ScriptCmd parent)
        {
            ExpandedValues = Expand.ValueSet(db, ExpandBy, Value, "%", "%");
            // As in CollectValue, a null expansion result yields no values.
            foreach (string value in ExpandedValues ?? new List<string>())
            {
                try
                {
                    if ((SystemView & SystemView.Native) == SystemView.Native)
                    {
                        // For VVR version
                        StRegValue si;
                        si = StRegValue.LookupByPath(db, Path.GetDirectoryName(value), Path.GetFileName(value), SystemView.Native);
                        if (si != null)
                        {
                            Uids.Add(new RegUid(si.UID, si.ParentUID));
                        }
                    }
                    if ((SystemView & SystemView.Wow6432Node) == SystemView.Wow6432Node)
                    {
                        // For VVR version
                        StRegValue si;
                        si = StRegValue.LookupByPath(db, Path.GetDirectoryName(value), Path.GetFileName(value), SystemView.Wow6432Node);
                        if (si != null)
                        {
                            Uids.Add(new RegUid(si.UID, si.ParentUID));
                        }
                    }
                }
                catch
                {
                    // If the value is missing in the 64Bit it might
                    // be in the 32Bit View. So while running the stored 
                    // script on a 32Bit agent we should not throw an exception.
                }
            }
            AddValueGroups(db);
            
            // placed this after AddValueGroups()
            // similar to CollectValue()
            base.Register(parent, new ObjectName(this), Status.DataCollected);
        }

        private void AddValueGroups(Db db)
        {
            foreach (RegUid regUid in Uids)
            {
                // A zero uid means the value was not found and gets no group rows; group write
                // failures are ignored one value at a time.
                if (regUid.uid != 0)
                {
                    try
                    {
                        SdGroupsTbl.AddGroupsForItem(db, SdGroupsTbl.ItemType.RegValue, regUid.uid, Groups);
                    }
                    catch
                    {
                    }
                }
            }
        } // end AddValueGroups()
    } // end class ScRegValue
}

using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Markup;

using Alvovio.Diag.Framework;

using Alvovio.Diag.Tables;


namespace Alvovio.Diag.Os
{
    /// <summary>
    /// Content property for XAML, so child elements of this item are parsed into Views without
    /// naming the property.
    /// </summary>
    [ContentProperty("Views")]
    public class ScRegKey : ScriptItem
    {
        #region type Collector

        /// <summary>
        /// the type of collection we want to do
        /// </summary>
        public enum CollectType
        {
            /// <summary>
            /// just collect the key
            /// </summary>
            KeyOnly,

            /// <summary>
            /// collect just the key and the values  under it
            /// </summary>
            KeyValues,

            /// <summary>
            /// expand all subkeys and values under this key
            /// </summary>
            SubKeys,
            Tree = SubKeys,

            // the name EPClient uses for all subkeys at every depth
            AllDepth = SubKeys,
            // the names the Selsarex definition-date collectors use
            Subkeys = SubKeys, Recursive = SubKeys, Keys = SubKeys, All = SubKeys,
            // 037 MsftExchange: the subkey names only
            Name = KeyOnly,
            // BackupExec's key and all below it
            recurse = SubKeys,
        }
        #endregion

        /// <summary>
        /// the full path of the registry key of interest
        /// </summary>
        public string Key { get; set; } // 1), F / required

        /// probably obsolete
        public List<string> ExpandedPaths { get; set; } // 2), G

        /// <summary>
        /// Collect keys (only), keys & values under them, or
        /// keys & values, recursively
        /// </summary>
        public CollectType Collect { get; set; } // 3), E

        /// <summary>
        /// //How to expand the Key itself
        /// </summary>
        public ExpandBy ExpandBy { get; set; } // 4), G

        /// <summary>
        /// SystemVariable makes CollectKey read both the Native and the Wow6432Node views; any
        /// other value reads the one view given.
        /// </summary>
        public SystemView SystemView { get; set; } // 5), E

        /// <summary>
        /// list of Groups to associate with this entry, values given by the QueryScript
        /// </summary>
        public List<string> Groups { get; set; } // 6), A

        public List<ViewRegKey> Views { get; set; } // 9), F

        #region constructors

        /// <summary>
        /// used by Deserializer to create a default  object before setting fields
        /// </summary>
        public ScRegKey()
        {
            // All lists are created here so XAML content and callers can append to them without a
            // null check.
            Groups = new List<string>();
            this.ExpandBy = ExpandBy.NoFileExpansion;
            this.SystemView = SystemView.Native;
            this.Collect = CollectType.KeyOnly;
            this.Views = new List<ViewRegKey>();
        }

        /// <summary>
        /// initialize a full object
        /// </summary>
        /// <param name="expandBy"></param>
        /// <param name="key">Path to the resistry key</param>
        /// <param name="collect">what to collect under the key</param>
        public ScRegKey(ExpandBy expandBy, string key, CollectType collect)
            : this(expandBy, key, collect, SystemView.Native)
        {
        }

        /// <summary>
        /// Chains to the default constructor first so Groups and Views exist before the fields
        /// given here overwrite the defaults.
        /// </summary>
        public ScRegKey(ExpandBy expandBy, string keyPath, CollectType collect, SystemView view)
            : this()
        {
            ExpandBy = expandBy;
            Key = keyPath;
            Collect = collect;
            SystemView = view;
        }
        #endregion

        /// <summary>
        /// This is one of the methods which can be one-way
        /// If the registry path is not found it will not be returned as
        /// an error. It will have status success 
        /// There is a status of Warning implemented/
        /// </summary>
        /// <param name="reg"></param>
        internal void CollectKey(RegistryCollector reg)
        {
            // Key is overwritten with its expanded form, so a second call sees the already
            // expanded path, and Views later get that path.
            if (ExpandBy == ExpandBy.UserKey || ExpandBy == ExpandBy.UserKeyW)
            {
                Key = ExpandFromReg.Value(reg.Db, ExpandBy, Key);
            }
            else if (ExpandBy == ExpandBy.ProductDirectory)
            {
                // optional: expand keys
                Key = Expand.Value(reg.Db, ExpandBy, Key);
            }

            switch (Collect)
            {
                case CollectType.KeyOnly:
                    // collect the key only 
                    try
                    {
                        if (SystemView == SystemView.SystemVariable)
                        {
                            // Both views are read even on a 32-bit system; if they resolve to the
                            // same stored key the uids match and groups are added only once.
                            long nativeUid = reg.CollectKey(Key, SystemView.Native, CollectType.KeyOnly, false);
                            long wow6432Uid = reg.CollectKey(Key, SystemView.Wow6432Node, CollectType.KeyOnly, false);
                            AddKeyGroups(reg.Db, nativeUid);
                            if (wow6432Uid != nativeUid)
                            {
                                AddKeyGroups(reg.Db, wow6432Uid);
                            }
                        }
                        else
                        {
                            // A missing key returns 0, which AddKeyGroups skips.
                            AddKeyGroups(reg.Db, reg.CollectKey(Key, SystemView, Collect, false));
                        }
                    }
                    catch (System.Exception)
                    {
                    }
                    // Any exception while reading is swallowed, so one bad key never stops the
                    // rest of the command or the view writing below.
                    break;


                case CollectType.KeyValues:
                    // collect the the keys and each values directly under it   
                    try
                    {
                        if (SystemView == SystemView.SystemVariable)
                        {
                            List<long> nativeUids;
                            long nativeMainUid = reg.CollectKeyValues(Key, SystemView.Native, out nativeUids);
                            List<long> wow6432Uids;
                            long wow6432MainUid = reg.CollectKeyValues(Key, SystemView.Wow6432Node, out wow6432Uids);

                            AddKeyGroups(reg.Db, nativeMainUid);
                            AddValueGroups(reg.Db, nativeUids);

                            // When both views map to the same key row, adding its groups twice
                            // would duplicate group rows.
                            if (nativeMainUid != wow6432MainUid) 
                            { 
                                AddKeyGroups(reg.Db, wow6432MainUid); 
                            }

                            // Values already tagged through the native view are dropped here so a
                            // value shared by both views gets its groups only once.
                            wow6432Uids.RemoveAll(uid => nativeUids.Contains(uid));

                            AddValueGroups(reg.Db, wow6432Uids);
                        }
                        else
                        {
                            List<long> uids;
                            long primaryKeyUid = reg.CollectKeyValues(Key, SystemView, out uids);

                            // if the key doesn't exist 0 is returned
                            // don't add groups to the non-existing key
                            AddKeyGroups(reg.Db, primaryKeyUid);
                            AddValueGroups(reg.Db, uids);
                        }
                    }
                    catch (System.Exception)
                    {
                    }
                    break;


                // Unlike the other cases this one has no try here; CollectFullKeyContents catches
                // on its own, so a failing native view still lets the 32-bit view run.
                case CollectType.SubKeys:
                    // collect full key, full subtree info
                    if (SystemView == SystemView.SystemVariable)
                    {
                        CollectFullKeyContents(reg, SystemView.Native);
                        CollectFullKeyContents(reg, SystemView.Wow6432Node);
                    }
                    else
                    {
                        CollectFullKeyContents(reg, SystemView);
                    }
                    break;
            } // end switch (Collect)

            // Views are written after collection, whatever happened above, and each is given the
            // expanded Key as its path.
            foreach (ViewRegKey v in Views)
            {
                v.RegPath = Key;
                v.Write(reg.Db);
            } // end foreach (ViewRegKey v in Views) 
        }

        /// <summary>
        /// Collects every subkey and value under Key for one view and tags all of them with Groups.
        /// </summary>
        private void CollectFullKeyContents(RegistryCollector reg, SystemView view)
        {
            try
            {
                List<long> subKeyUids;
                List<long> subValueUids;
                reg.CollectFullKeyContents(Key, view, true, out subKeyUids, out subValueUids);
                AddKeyGroups(reg.Db, subKeyUids);
                AddValueGroups(reg.Db, subValueUids);
            }
            catch (System.Exception)
            {
            }
        }

        private void AddKeyGroups(Db db, long uid)
        {
            // Uid 0 means the key was not found, so no group rows are written for it.
            if (uid != 0)
                SdGroupsTbl.AddGroupsForItem(db, SdGroupsTbl.ItemType.RegKey, uid, Groups);
        }
        private void AddKeyGroups(Db db, ICollection<long> uids)
        {
            foreach(long uid in uids)
                AddKeyGroups(db, uid);
        }

        private void AddValueGroups(Db db, long uid)
        {
            if (uid != 0)
                SdGroupsTbl.AddGroupsForItem(db, SdGroupsTbl.ItemType.RegValue, uid, Groups);
        }
        private void AddValueGroups(Db db, ICollection<long> uids)
        {
            foreach (long uid in uids)
                AddValueGroups(db, uid);
        }
    }
}

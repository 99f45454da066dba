using System;
using System.Collections.Generic;
using System.DirectoryServices;
using System.Security.Permissions;
using System.Text;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Tables;

namespace Alvovio.Diag.Os
{
    public class IISCollector
    {
        internal const string IISRoot = "IIS://localhost";
        private Db _db;
        internal Dictionary<string, IISDir> IISTree = new Dictionary<string, IISDir>();
        public IISCollector(Db db)
        {
            _db = db;
        
            // The field is assigned before this check, but a null Db still throws before the
            // collector can be used.
            if (_db == null)
                throw new ArgumentNullException("cmd.Db");
        }

        public int GatherIIS6()
        {
            // The walk's status is discarded, so GatherIIS6 returns 0 even when parts of the tree
            // failed.
            EnumerateWebsite(IISRoot);
            WriteView(new ObjectName(this));
            return 0;
        }
        #region Private
        [SecurityPermission(SecurityAction.Demand, UnmanagedCode = true)]
        private int EnumerateWebsite(string adsiPath)
        {
            // The directory row is obtained before its properties are read, because its RowId is
            // the parent key for each property row.
            IISDir iisDir = IISDir.GetIISDir(this, _db, IISDir.RemoveRoot(adsiPath));

            int status = 0;
            DirectoryEntry root = new DirectoryEntry(adsiPath);

            try
            {
                GetDirectoryEntryProperties(adsiPath, iisDir);
                // A child's status of 1 is ignored here, but an exception while enumerating
                // Children stops the remaining siblings at this level.
                foreach (DirectoryEntry entry in root.Children)
                {
                    EnumerateWebsite(entry.Path);
                }
            }
            catch (Exception)
            {
                status = 1;
            }
            finally
            {
                root.Close();
            }

            return status;
        }

        [SecurityPermission(SecurityAction.Demand, UnmanagedCode = true)]
        private int GetDirectoryEntryProperties(string adsiPath, IISDir iisDir)
        {
            int status = 0;
            DirectoryEntry root = new DirectoryEntry(adsiPath);
            IISPropertyTbl.ValueType valueType = IISPropertyTbl.ValueType.NONETYPE;
            try
            {
                foreach (string key in root.Properties.PropertyNames)
                {
                    // Reset for each key, so a property with no values is recorded as NONETYPE
                    // instead of the previous key's type.
                    valueType = IISPropertyTbl.ValueType.NONETYPE;

                    StringBuilder value = new StringBuilder();
                    foreach (object obj in root.Properties[key])
                    {
                        // For a multi-valued property the type of the last value wins. Values "a"
                        // and "b" give the string "a; b; ", with a trailing separator.
                        valueType = IISPropertyTbl.GetValueType(obj);
                        value.Append(Convert.ToString(obj) + "; ");
                    }

                    // An exception while writing stops the remaining keys, but rows already
                    // written stay in the database.
                    new IISProperty(iisDir.RowId, key, valueType, value.ToString()).Write(_db);
                }
            }
            catch (Exception)
            {
                status = 1;
            }
            finally
            {
                root.Close();
            }

            return status;
        }

        internal void WriteView(ObjectName source)
        {
            Sql prop = new Sql(_db, IISPropertyTbl.ToString());
            prop.AddFields(IISDirTbl.Path, IISPropertyTbl.Name, IISPropertyTbl.ValueTypeStr, IISPropertyTbl.Value);
            // Pairs each property with its directory so the view can show the path beside the
            // property.
            prop.Join(Sql.JoinType.DEFAULT, IISDirTbl.ParentIdFK, IISPropertyTbl.ParentIdFK);
            prop.AddOrderBy(IISDirTbl.Path, Sql.OrderBy.ASC);
            prop.AddOrderBy(IISPropertyTbl.Name, Sql.OrderBy.ASC);

            ScGridView view = new ScGridView(prop, source, "DataByApplication_LT\\Microsoft_LT\\IIS_LT\\IIS_Settings_LT");
            view.Write(_db);
        }

        #endregion
    }
}

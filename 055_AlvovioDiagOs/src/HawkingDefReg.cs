/*
 * Records, for one HawkingDef, the definition directories named in its registry keys. Collect only
 * builds an instance: the constructor sets up the registry and directory collectors on the def's
 * database and then calls the def's CollectDefReg. That method calls CollectFromRegKey once for
 * each key it owns. Each value under the key is read as a directory path, that directory is
 * collected, and a SyvenorDefReg row linking the value, the directory and the def type is
 * inserted.
 */
using System;
using Alvovio.Help.DataCollector.FileSys;
using Alvovio.Diag.Framework;
using WinApi = Alvovio.Diag.Framework.WinApi;
using Alvovio.Diag.Tables;
using Alvovio.Help.DC;

namespace Alvovio.Diag.Os
{
    class HawkingDefReg
    {
        #region Private Fields

        HawkingDef          _HawkingDef;
        RegistryCollector   _Reg;
        FileInfoCollector   _Dir;

        #endregion

        #region Public Collection Methods

        internal static void
        Collect(HawkingDef hawkingDef)
        {
            new HawkingDefReg(hawkingDef);
        }
        #endregion

        internal HawkingDefReg(HawkingDef hawkingDef)
        {
            _HawkingDef = hawkingDef;

            _Reg        = new RegistryCollector(_HawkingDef.Db);
            _Dir        = new FileInfoCollector(_HawkingDef.Db);

            // This call must come last because CollectDefReg calls back into CollectFromRegKey,
            // which needs _Reg and _Dir set.
            hawkingDef.CollectDefReg(this);
        }

        internal void CollectFromRegKey(string regKeyPath)
        {
            try
            {
                // The key is read through the 32-bit registry view, and the directories below
                // through the 32-bit file view.
                long    regKeyValueUid  = _Reg.CollectKeyValues(regKeyPath, SystemView.X86);
                StRegKey regKey         = StRegKey.Lookup(_HawkingDef.Db, regKeyValueUid);

                if (StRegKey.IsPresent(regKey))
                {
                    foreach (StRegValue regValue in regKey.GetValues())
                    {
                        // Quoting around a path with spaces is removed before the directory is
                        // collected.
                        long fileUid        = _Dir.CollectDirectoryInfo(WinApi.Path.UnquoteSpaces(regValue.Value), SystemView.X86);

                        IDirectoryInfo dir  = DirectoryInfo.Lookup(_HawkingDef.Db, fileUid, null);

                        Write(regValue, dir);
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// The registry value's name is stored as the product, alongside the directory UID and the
        /// value UID.
        /// </summary>
        void Write(StRegValue regValue, IDirectoryInfo dirInfo)
        {
            Sql<SyvenorDefRegTbl> sql = new Sql<SyvenorDefRegTbl>(_HawkingDef.Db);

            sql.AddField(SyvenorDefRegTbl.DefTypeIFK, (int) _HawkingDef.Type);
            sql.AddField(SyvenorDefRegTbl.Product_LTH, regValue.Name);
            sql.AddField(SyvenorDefRegTbl.DirUidFK, dirInfo.UID);
            sql.AddField(SyvenorDefRegTbl.RegValueIdFK, regValue.UID);

            sql.Insert();
        }
    }
}

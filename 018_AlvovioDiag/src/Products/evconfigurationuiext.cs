/*
 * Provides a scan UI extension that edits Enterprise Vault settings through the EVConfiguration
 * control's grdServer grid. CreateUi picks a view model from the UI categories, fills every
 * TextBox from values under the BrileRo registry key, and registers the extension. UiSettingsSave
 * writes each TextBox to a product variable and to that registry key under the name in its Tag,
 * and stores a visible, non-empty ComboBox's text as EVVersion. Both CreateUi and UiSettingsSave
 * use the lazily opened Database and end by releasing it.
 */
using System;
using System.Data.SqlClient;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Win32;

using Alvovio.Diag.Framework;
using Alvovio.Help.Database;
using Alvovio.Diag.Os;
using Alvovio.Diag.Tables;
using Alvovio.Diag.Ui;
using Alvovio.Diag.Ui.Net3;
using Alvovio.Diag.Framework.Win;
using RegValue = Alvovio.Diag.Framework.Win.RegValue;
using RegKey = Alvovio.Diag.Framework.Win.RegKey;
using ComboBox = System.Windows.Controls.ComboBox;
using Alvovio.Diag;

namespace Alvovio.Diag.Products
{
    public class EVConfigurationUiExt : ScanUiExt
    {
        /// <summary>
        /// Created in CreateUi, so SetTranslation and DisplayName depend on CreateUi having run
        /// first.
        /// </summary>
        LtString _DisplayName;
        /// <summary>
        /// Cached connection: it is null until Database is read, and ReleaseDb resets it to null.
        /// </summary>
        Db db;
        public override string DisplayName
        {
            get { return LtString.GetText(_DisplayName); }
        }

        public override string ShortName
        {
            get { return ProductWrite.ShortName; }
        }

        public override Alvovio.Diag.Database.ProductStatus Status
        {
            get { return ProductWrite.Status; }
        }

        public Db Database
        {
            // Opens a connection on first use and reuses it until ReleaseDb runs.
            get { return db ?? (db = App.Current.Sdb.OpenDb()); }
        }

        private void ReleaseDb()
        {
            if (db != null) db.Dispose();
            // Clearing the field makes the next Database access open a fresh connection.
            db = null;
        }

        public override void CreateUi()
        {
            try
            {
                _DisplayName = new LtString("Enterprise Vault system requirement options");
                EVConfigurationViewModel viewModel = null;
                // The last matching category decides the choice. BasicLogs or ExtendedForSupport
                // passes true, ForSupport passes false, and other categories keep the earlier
                // choice. For example, [ForSupport, BasicLogs] ends with true. If no category
                // matches, viewModel stays null.
                foreach (Alvovio.Help.Database.ProdScan.CategoryType category in UiCategories)
                {
                    if (category == Alvovio.Help.Database.ProdScan.CategoryType.BasicLogs
                        || category == Alvovio.Help.Database.ProdScan.CategoryType.ExtendedForSupport)
                        viewModel = new EVConfigurationViewModel(true);
                    else if (category == Alvovio.Help.Database.ProdScan.CategoryType.ForSupport)
                        viewModel = new EVConfigurationViewModel(false);
                }
                UiViewModel = viewModel;
                // This must follow the UiViewModel assignment, because the reader gets the control
                // from it. With a null view model, the reader catches and logs the resulting
                // exception itself.
                ReadEVRegistryKeysForBrileRo();
                AppUi.Current.ScanUiExtList.Add(this);
            }
            catch (Exception _Error)
            {
                new CmdLogEntry(new ObjectName(this), SdCmdLogTbl.EntryType.AppErrMsg, _Error.ToString()).Write(Database);
            }
            // This runs after the catch, so the connection is released whether or not an error was
            // logged.
            ReleaseDb();
        }

        public override void SetTranslation(string iso, DbLang dbLang)
        {
            _DisplayName.SetTranslation(iso, dbLang);
        }

        public override void UiSettingsClear()
        {

        }
        public override void UiSettingsRestore()
        {

        }
        public override void UiSettingsSave()
        {
            try
            {
                EVConfigurationViewModel viewModel = UiViewModel as EVConfigurationViewModel;
                if (viewModel != null)
                {
                    EVConfiguration control = viewModel.Control as EVConfiguration;
                    // The type check is an exact match, so only children whose runtime type is
                    // exactly TextBox or ComboBox are handled.
                    for (int i = 0; i < control.grdServer.Children.Count; i++)
                    {
                        if (typeof(TextBox) == control.grdServer.Children[i].GetType())
                        {
                            TextBox _TxtBox = control.grdServer.Children[i] as TextBox;
                            // The Tag string names both the product variable and the registry
                            // value. Empty text writes no product variable but still sets the
                            // registry value to an empty string.
                            WriteToProdVar(_TxtBox.Text, _TxtBox.Tag.ToString());

                            CreateEVRegistryKeysForBrileRo(_TxtBox.Tag.ToString(), _TxtBox.Text);
                        }
                        if (typeof(ComboBox) == control.grdServer.Children[i].GetType())
                        {
                            ComboBox _CmBox = control.grdServer.Children[i] as ComboBox;

                            // Collapsed or empty combo boxes are skipped, while a Hidden one is
                            // still saved.
                            if (_CmBox.Visibility != Visibility.Collapsed && !String.IsNullOrEmpty(_CmBox.Text))
                            {
                                // If no EVVersion exists yet, a new one is written. Otherwise the
                                // existing row matching this ShortName and the EVVersion lookup
                                // name is updated in place.
                                if (String.IsNullOrEmpty(SdProdVar.Get<string>(Database, "EVVersion", ShortName)))
                                {
                                    WriteToProdVar(_CmBox.Text, "EVVersion");
                                }
                                else
                                {
                                    Sql<SdProdVarTbl> q = new Sql<SdProdVarTbl>(Database);
                                    q.AddField(SdProdVarTbl.Value, _CmBox.Text);
                                    q.Where.And(SdProdVarTbl.ShortNameFK, SqlWhere.Operator.Eq, ShortName);
                                    q.Where.And(SdProdVarTbl.LookupName, SqlWhere.Operator.Eq, "EVVersion");
                                    q.Update(DbException.Throw.Yes);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception _Error)
            {
                new CmdLogEntry(new ObjectName(this), SdCmdLogTbl.EntryType.AppErrMsg, _Error.ToString()).Write(Database);
            }
            ReleaseDb();
        }
        private void WriteToProdVar(string val, string name)
        {
            try
            {
                // Null or empty text maps to case 0 and writes nothing; any other text is written
                // as a String product variable.
                switch (String.IsNullOrEmpty(val) ? 0 : 1)
                {
                    case 1: new SdProdVar(ShortName, name, SdProdVarTbl.ValueType.String, val).Write(Database); break;
                    case 0: break;
                }
            }
            catch (Exception _Error)
            {
                // The error is caught here, so one failed write is logged and the save loop goes
                // on with the next control.
                new CmdLogEntry(new ObjectName(this), SdCmdLogTbl.EntryType.AppErrMsg, _Error.ToString()).Write(Database);
            }
        }

        private bool CreateEVRegistryKeysForBrileRo(string KeyName, string KeyValue)
        {
            bool bRet = false;

            try
            {
                // This is the same key path that ReadEVRegistryKeysForBrileRo reads from.
                RegPath _TargetPath = new RegPath(@"HKEY_LOCAL_MACHINE\SOFTWARE\Alvovio\BrileRo");
                WritableRegKey _SdRegKey = null;
                WritableRegKey.TryOpen(_TargetPath, SystemView.Product, WritableRegKey.DesiredAccess.AllAccess, out _SdRegKey);
                // If the open leaves the key null, nothing is written and false is returned.
                if (_SdRegKey != null)
                {
                    // The result of the delete is ignored, so the return value reflects only
                    // whether the set succeeded.
                    _SdRegKey.TryDeleteValue(KeyName);
                    bRet = _SdRegKey.TrySetValue(KeyName, KeyValue);
                }
            }
            catch (Exception _Error)
            {
                new CmdLogEntry(new ObjectName(this), SdCmdLogTbl.EntryType.AppErrMsg, _Error.Message).Write(Database);
            }
            return bRet;
        }

        private void ReadEVRegistryKeysForBrileRo()
        {
            try
            {
                // Read keys from registry
                RegPath _TargetPath = new RegPath(@"HKEY_LOCAL_MACHINE\SOFTWARE\Alvovio\BrileRo");

                {
                    EVConfigurationViewModel viewModel = UiViewModel as EVConfigurationViewModel;
                    EVConfiguration control = viewModel.Control as EVConfiguration;

                    for (int i = 0; i < control.grdServer.Children.Count; i++)
                    {
                        if (typeof(TextBox) == control.grdServer.Children[i].GetType())
                        {
                            TextBox _TxtBox = control.grdServer.Children[i] as TextBox;

                            RegValue _RegVal = null;
                            // The TextBox's Tag string is used as the registry value name.
                            RegKey.TryGetValue(_TargetPath, _TxtBox.Tag.ToString(), SystemView.Product, out _RegVal);
                            if (_RegVal != null)
                            {
                                _TxtBox.Text = _RegVal.StringValue;
                            }
                            else
                            {
                                // A missing value clears the box rather than keeping its earlier
                                // text.
                                _TxtBox.Text = String.Empty;
                            }
                        }
                    }
                }
            }
            catch (Exception _Error)
            {
                new CmdLogEntry(new ObjectName(this), SdCmdLogTbl.EntryType.AppErrMsg, _Error.Message).Write(Database);
            }
        }
    }
}

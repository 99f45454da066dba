/*
 * Keeps a bindable list of gauge items. The CPU and memory gauges are created once and stay in the
 * list. Drive gauges are read from FsDriveTbl only when Refresh runs, not in the constructor. The
 * constructor starts a cycle that updates the CPU and memory gauges every two seconds.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Tables;
using Alvovio.Diag.Ui.Net3;
using Alvovio.Diag;
using Alvovio.Diag.Os;

namespace Alvovio.Diag.Ui.Net3.HomeWidgets
{
    /// <summary>
    /// Interaction logic for SystemGauges.xaml
    /// </summary>
    public partial class SystemGauges : UserControl
    {
        public static readonly DependencyProperty ColumnsProperty = DependencyProperty.Register("Columns",
            typeof(int), typeof(SystemGauges), new PropertyMetadata(0));
        /// <summary>
        /// No default is registered, so Items is null until the constructor assigns a collection.
        /// </summary>
        public static readonly DependencyProperty ItemsProperty = DependencyProperty.Register("Items",
            typeof(ICollection<GaugeItem>), typeof(SystemGauges));

        MemoryGaugeItem _Memory;
        CpuGaugeItem _Cpu;

        public SystemGauges()
        {
            InitializeComponent();

            Items = new ObservableCollection<GaugeItem>();
            Items.Add(_Cpu = new CpuGaugeItem());
            Items.Add(_Memory = new MemoryGaugeItem());

            DoPeriodicUpdate();
        }

        /// <summary>
        /// Rebuilds the list in a fixed order: CPU, memory, then drives. It reuses the same CPU and
        /// memory objects that the update cycle keeps refreshing.
        /// </summary>
        public void Refresh()
        {
            Items.Clear();
            Items.Add(_Cpu);
            Items.Add(_Memory);
            AddDrives();
        }

        private void DoPeriodicUpdate()
        {
            if (_Memory != null)
            {
                _Memory.Update();
            }

            if (_Cpu != null)
            {
                _Cpu.Update();
            }

            // The completion callback is this method itself, so each two-second sleep leads to
            // another update and another sleep.
            SdBackgroundWorker.Do(() =>
                {
                    System.Threading.Thread.Sleep(2000);
                }, DoPeriodicUpdate);
        }

        /// <summary>
        /// A row that fails conversion is skipped. A failure opening or querying the database
        /// leaves only the CPU and memory gauges.
        /// </summary>
        private void AddDrives()
        {
            try
            {
                using (var db = App.Current.Sdb.OpenDb())
                {
                    var sql = new Sql<FsDriveTbl>(db);
                    sql.AddFields(FsDriveTbl.Name_LTH, FsDriveTbl.TotalSizeI_LTH, FsDriveTbl.TotalFreeSpaceI_LTH);
                    sql.AddOrderBy(FsDriveTbl.Name_LTH, Sql.OrderBy.Ascending);
                    sql.Where.And(FsDriveTbl.TotalFreeSpace_LTH, SqlWhere.Operator.Gt, '0');

                    var table = sql.ExecuteRows();
                    foreach(DataRow row in table.Rows)
                    {
                        try {
                            // DBNull or malformed text makes the conversion throw into the per-row
                            // catch, so that drive is left out.
                            var size = SdConvert.ChangeType<long>(row.ItemArray[1].ToString());
                            var used = SdConvert.ChangeType<long>(row.ItemArray[2].ToString());
                            
                            Items.Add(new DriveGaugeItem(row.ItemArray[0].ToString(), size, used));
                        } catch{}
                    }
                }
            }
            catch { }
        }

        public int Columns
        {
            get { return (int)GetValue(ColumnsProperty); }
            set { SetValue(ColumnsProperty, value); }
        }

        public ICollection<GaugeItem> Items
        {
            get { return (ICollection<GaugeItem>)GetValue(ItemsProperty); }
            set { SetValue(ItemsProperty, value); }
        }
    }
}

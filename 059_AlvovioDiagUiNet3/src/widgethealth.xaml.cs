/*
 * Builds the system-usage widget: a memory bar, one bar per drive, and a CPU bar that arrives
 * later. Nothing is built in the constructor. The view model waits for its Created event, then
 * reads memory and drive data from the database into two observable lists. It translates their
 * labels and starts a background CPU sample, whose result is appended to the first list when the
 * sample finishes. An ISO-change subscription re-translates every bar label afterwards, so it
 * relies on both lists already existing.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

using Alvovio.Help;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Framework.Language;

namespace Alvovio.Diag.Ui.Net3
{
    /// <summary>
    /// "Widget shown on left side of screen (see WidgetHealthViewModel for actual contents).
    /// Holds HealthStatus objects (Memory, Cpu and drives)
    /// </summary>
    public partial class WidgetHealth : UserControl
    {
        /// <summary>
        /// "Constructor.
        /// </summary>
        public WidgetHealth()
        {
            this.InitializeComponent();

            // The view model is not kept in a field here; its constructor hooks it to the Created
            // and ISO-change events.
            new WidgetHealthViewModel(this);
        }
    }

    public class WidgetHealthModel : ViewModel
    {
    }

    /// <summary>
    /// "Viewmodel for WidgetHealth's xaml.
    /// </summary>
    [Localize]
    class WidgetHealthViewModel : UserControlViewModel<WidgetHealth>
    {
        private int _CpuPercent;
        private BackgroundWorker _BgWorker = new BackgroundWorker();

        /// <summary>
        /// "Header that goes at top of grid
        /// </summary>
        public LtString HealthGroupBoxHeader { get; set; }

        /// <summary>
        /// "Holds "Memory_LT" and "CPU_LT" items when passed to HealthStatus.
        /// </summary>
        [Localize]
        public ObservableCollection<HealthStatus> Col0List { get; private set; }

        /// <summary>
        /// Holds drive items when passed to HealthStatus.
        /// </summary>
        [Localize]
        public ObservableCollection<HealthStatus> Col1List { get; private set; }

        internal WidgetHealthViewModel(WidgetHealth widgetHealth)
            : base(widgetHealth)
        {
            HealthGroupBoxHeader = "SystemUsage_LT";
            // Lists are built on Created rather than in the constructor, so Col0List and Col1List
            // stay null until that event fires.
            Created += new Ui.ViewModel.ViewModelEventHandler(WidgetHealthViewModel_Created);

            // Current_IsoChanged walks both lists, so an ISO change before Created has built them
            // would hit a null list.
            UiProperties.Current.IsoChanged += Current_IsoChanged;
        }

        /// <summary>
        /// Refreshes the view when the ISO has changed.
        /// </summary>
        /// <param name="iso">Application's current ISO</param>
        void Current_IsoChanged(string iso)
        {
            // A single DbLang serves both lists and is disposed once both are re-translated.
            using (DbLang lang = App.Current.OpenDbLang(TranslationContext.RunTime))
            {
                UpdateHealthStatus(iso, lang, Col0List);
                UpdateHealthStatus(iso, lang, Col1List);
            }
        }

        void UpdateHealthStatus(string iso, DbLang dbLang, ObservableCollection<HealthStatus> list)
        {
            foreach (HealthStatus status in list)
            {
                // Each HealthStatus built through its model constructor has HealthStatusModel set,
                // so Text can be translated in place. The "Text" notification makes the binding
                // pick up the new string.
                status.ViewModel.HealthStatusModel.Text.SetTranslation(iso, dbLang);
                status.ViewModel.HealthStatusModel.OnPropertyChanged("Text");
            }
        }

        private void WidgetHealthViewModel_Created(object sender, object eventArgs)
        {
            Col0List = new ObservableCollection<HealthStatus>();
            using (Db db = App.Current.Sdb.OpenDb())
            {
                try
                {
                    // If the memory lookup throws, the exception is swallowed and no memory bar is
                    // added. The gauge takes the value, then the error threshold (90) and the
                    // warning threshold (80).
                    Os.Memory mem_varClass = Tables.DbVarClass<Os.Memory>.Lookup(db, App.Current.ExecutionDir);
                    Col0List.Add(new HealthStatus(new HealthStatusModel("Memory_LT", new HealthGaugeModel(Convert.ToInt32(mem_varClass.MemoryLoad), 90, 80))));
                }
                catch (Exception)
                {
                }

                Col1List = new ObservableCollection<HealthStatus>();
                AddDrives(db);
                // Translates the labels for the current ISO before the lists are announced. The
                // CPU bar does not exist yet, so it is translated separately when it is added.
                Current_IsoChanged(App.Current.Iso);

                // The list properties have plain setters, so replacing the lists needs explicit
                // notifications for the bindings to see them.
                OnPropertyChanged("Col0List");
                OnPropertyChanged("Col1List");
            }

            //If the sleep is used in the body of this function, it creates a blank grid so have to delay the blocking operations until after the UI is rendered
            _BgWorker.DoWork += new DoWorkEventHandler(CpuWorkerThread);
            _BgWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(CpuWorkerThreadCompleted);
            _BgWorker.RunWorkerAsync();
        }

        /// <summary>
        /// Reads an integer DbVar and appends it to Col0List as a gauge with the given thresholds,
        /// using its own Db connection.
        /// </summary>
        private void AddDbVarStatus(string dbVarValue, string name, int percentError, int percentWarning)
        {
            using (Db db = App.Current.Sdb.OpenDb())
            {
                int value = DbVar.Get<int>(db, dbVarValue);
                Col0List.Add(new HealthStatus(new HealthStatusModel(name, new HealthGaugeModel(value, percentError, percentWarning))));
            }
        }

        private void AddDrives(Db db)
        {
            try
            {
                Sql<Tables.FsDriveTbl> sql = new Sql<Tables.FsDriveTbl>(db);
                // Field order fixes the column indexes read below: 0 is the name, 1 the total size
                // and 2 the free space.
                sql.AddFields(Tables.FsDriveTbl.Name_LTH, Tables.FsDriveTbl.TotalSizeI_LTH, Tables.FsDriveTbl.TotalFreeSpaceI_LTH);
                sql.AddOrderBy(Tables.FsDriveTbl.Name_LTH, SqlInst.OrderBy.ASC);

                // Rows whose free-space field equals '0' are left out of the query.
                sql.Where.And(Tables.FsDriveTbl.TotalFreeSpace_LTH, SqlWhere.Operator.NotEqual, '0');

                System.Data.DataTable dataTable = sql.ExecuteRows();
                foreach (System.Data.DataRow row in dataTable.Rows)
                {
                    float totalSize = SdConvert.ChangeType<float>(row.ItemArray[1].ToString());
                    float freeSpace = SdConvert.ChangeType<float>(row.ItemArray[2].ToString());
                    float percentFree;

                    if (freeSpace == 0)
                    {
                        percentFree = 1.0f;
                    }
                    else
                    {
                        // Gives the fraction in use. For example, a total of 500 with 125 free
                        // gives 1 − 0.25 = 0.75, and the bar shows 75.
                        percentFree = (1.0f - (freeSpace / totalSize));
                    }


                    // The cast truncates, so 0.756 becomes 75. Drive bars use an error threshold
                    // of 90 and a warning threshold of 85.
                    Col1List.Add(new HealthStatus(new HealthStatusModel(row.ItemArray[0].ToString(), new HealthGaugeModel((int)(percentFree * 100), 90, 85))));
                }
            }
            catch (DbException)
            {
            }
        }

        //reads the CPU usage, has a sleep so it's put in background
        void CpuWorkerThread(object sender, DoWorkEventArgs e)
        {
            try
            {
                System.Diagnostics.PerformanceCounter pc = new System.Diagnostics.PerformanceCounter("Processor", "% Processor Time", "_Total");
                // A processor-time counter returns a meaningful rate only between two samples. The
                // first read sets the baseline, and the read after the 2-second sleep gives the
                // usage over that interval.
                float val = pc.NextValue();
                System.Threading.Thread.Sleep(2000);
                val = pc.NextValue();
                // _CpuPercent is written on the worker thread and read in the completed handler.
                // If sampling throws, it keeps its default of 0.
                _CpuPercent = Convert.ToInt32(val);
            }
            catch (Exception)
            {
            }
        }

        void CpuWorkerThreadCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // The CPU bar uses an error threshold of 95 and a warning threshold of 90. A failed
            // sample still adds a bar, showing 0.
            HealthStatusModel hsm = new HealthStatusModel("CPU_LT", new HealthGaugeModel(Convert.ToInt32(_CpuPercent), 95, 90));

            using (DbLang lang = App.Current.OpenDbLang(TranslationContext.RunTime))
            {
                // This bar is translated here because the translation pass at creation ran before
                // it existed. Later ISO changes reach it through UpdateHealthStatus.
                hsm.Text.SetTranslation(App.Current.Iso, lang);
            }

            Col0List.Add(new HealthStatus(hsm));
            OnPropertyChanged("Col0List");
        }
    }
}

/*
 * Loads the detection servers for display. When the page loads, the view model queries the user's
 * database, turns each row into a DetectionServer, and publishes the new collection to the view
 * through a property change notification.
 */
using System.Collections.ObjectModel;
using System.Data;
using System.Text;
using Alvovio.Diag;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Ui;
using Alvovio.Diag.Ui.Net3;

namespace Alvovio.Diag.Products
{
    public class DetectionServer
    {
        public string Name { get; set; }
        public string Host { get; set; }
        public string Version { get; set; }

        /// <summary>
        /// Fields are read by position, so the query must select name, host and version in that
        /// order; a DBNull cell becomes an empty string.
        /// </summary>
        public DetectionServer(DataRow dataRow)
        {
            Name = GetItem(dataRow, 0);
            Host = GetItem(dataRow, 1);
            Version = GetItem(dataRow, 2);
        }

        private string GetItem(DataRow dataRow, int index)
        {
            return dataRow.ItemArray[index].ToString();
        }

        /// <summary>
        /// Produces the comma-delimited line the copy command writes for each selected server.
        /// </summary>
        public override string ToString()
        {
            var sb = new StringBuilder();
            sb.AppendDelimited(Name, ",");
            sb.AppendDelimited(Host, ",");
            sb.AppendDelimited(Version, ",");
            
            return sb.ToString();
        }
    }


    public class DetectionServersVM : ScanStepPageVM<DetectionServers>
    {
        #region public properties
        public override bool IsVisible
        {
            get { return true; }
        }

        /// <summary>
        /// Has no change notification of its own; CreateDetectionServerList raises it after filling
        /// a new collection.
        /// </summary>
        public ObservableCollection<DetectionServer> DetectionServerList { get; set; }
        
        #endregion

        public DetectionServersVM(DetectionServersStep step)
            : base(step)
        {
        }

        protected override void OnLoaded()
        {
                 CreateDetectionServerList();
        }

        private void CreateDetectionServerList()
        {
            // Any failure, from opening the database or running the query, is swallowed. The
            // property then holds the new, possibly partial collection, but no change notification
            // is raised.
            try
            {
                DetectionServerList = new ObservableCollection<DetectionServer>();
                    using (var db = Help.Globals.UserSdb.Current.OpenDb())
                    {
                        // Rows named Local Endpoint are left out of the list.
                        const string cmd = "select MONITORNAME, HOST, DLPVERSION " +
                                           "from Sec810_DetectionServerVersion " +
                                           "where MonitorName != 'Local Endpoint'";

                    DataTable dataTable = Sql.ExecuteRows(db, cmd, DbException.Throw.Yes);
                    foreach (DataRow row in dataTable.Rows)
                    {
                        var detectionServer = new DetectionServer(row);
                        DetectionServerList.Add(detectionServer);
                    }
                }
                // Send this collection to the View via databinding
                OnPropertyChanged("DetectionServerList");
            }
            catch (System.Exception)
            {
                
            }
        }
        
    }
}

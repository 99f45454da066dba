using System.Windows.Forms;
using Alvovio.Diag.Framework;
namespace Alvovio.Help.DC
{
	public class DcProperties : System.IDisposable
    {
		/// <summary>
		/// Single shared instance; its thread pool exists from type initialization onward.
		/// </summary>
		static readonly DcProperties _Instance = new DcProperties();
		//===============================================================
		public static DcProperties Current { get { return _Instance; } }
		public DbFile Sdb { get; set; }

        // Stores whether or not .NET frameworks are broken
        public bool IsBrokenDotNet { get; set; }

        public TaskThreadPool TaskThreadPool { get; private set; }

        //===============================================================
        public DcProperties ()
        {
            IsBrokenDotNet = false;

            // At most ten worker threads are shared by all data-collection tasks.
            TaskThreadPool = new TaskThreadPool(10);

		}
		//===============================================================
		~DcProperties ()
        {
            // The finalizer reuses Dispose, so Dispose must tolerate being called twice; nulling
            // Sdb makes the second call a no-op.
            Dispose();
		}
		//===============================================================
		public void Dispose ()
        {
            if (Sdb != null) {
                Sdb.Dispose();
                Sdb = null;
			}
		}
		//===============================================================
	}
}

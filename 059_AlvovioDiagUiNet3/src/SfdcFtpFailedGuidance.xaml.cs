/*
 * Code-behind and view model for the page shown after an upload fails. The control creates its
 * view model as LayoutRoot's DataContext and reads it back through ViewModel. The view model has
 * one Back button to the upload confirmation page, a command that shows Location in Explorer, and
 * a localized Title and Label built from Protocol.
 */
using Alvovio.Diag.Framework;
using Alvovio.Diag.Framework.WinApi;
using Alvovio.Diag.Framework.Sfdc;
using Alvovio.Diag.Framework.Language;
using System.Windows.Controls;
using Alvovio.Help;

namespace Alvovio.Diag.Ui.Net3
{
	public partial class SfdcFtpFailedGuidance : UserControl
	{
		public SfdcFtpFailedGuidance()
		{
			InitializeComponent();
			LayoutRoot.DataContext = new SfdcFtpFailedGuidanceVM(this);
		}

		/// <summary>
		/// Cast back from the DataContext; null if that was replaced by another type.
		/// </summary>
		internal SfdcFtpFailedGuidanceVM ViewModel { get { return LayoutRoot.DataContext as SfdcFtpFailedGuidanceVM; } }
	}

	[Localize]
	public class SfdcFtpFailedGuidanceVM : SfdcSessionViewModel<SfdcFtpFailedGuidance>
	{
		public override SfdcUploadVM.Page PageId { get { return SfdcUploadVM.Page.FtpFailedGuidance; } }

		/// <summary>
		/// "FTP" until a caller sets another protocol; DependsOn raises Title and Label again
		/// whenever Protocol changes.
		/// </summary>
		private string _Protocol = "FTP";
		public SfdcFtpFailedGuidanceVM(SfdcFtpFailedGuidance view) : base(view)
		{
			_Buttons =  new ButtonItem[] { 
				new SecondaryButtonItem { Label = "Back_LT", Command = BackCmd }
			};
		}

		#region Commands

		public System.Windows.Input.ICommand BackCmd
		{
			get
			{
				return new RelayCommand(o => { Parent.CurrentPage = SfdcUploadVM.Page.ConfirmUpload; });
			}
		}

		public System.Windows.Input.ICommand LocateCmd
		{
			get
			{
				return new RelayCommand(o =>
				{                   
					Framework.WinApi.FileSystem.ShowInExplorer(Location, SystemView.Native);
				});
			}
		}

		#endregion

		private string _Location;
		public string Location
		{
			get
			{
				return _Location;
			}
			set
			{
				_Location = value;
				OnPropertyChanged("Location");
			}
		}

		public string Protocol
		{
			get
			{
				return _Protocol;
			}
			set
			{
				_Protocol = value;
				OnPropertyChanged("Protocol");
			}
		}

		[DependsOn("Protocol")]
		public string Label
		{
			get
			{
				// The description text takes the application name and the protocol.
				return LtString.Format("SfdcFtpUploadFailedDescription_LT", UiNames.ThisApp, Protocol);
			}
		}

		[DependsOn("Protocol")]
		public string Title
		{
			get
			{
				return LtString.Format("SfdcFtpUploadFailed_LT", Protocol);
			}
		}

	}
}

/*
 * View model for the tools widget. The constructor sets the header and builds the
 * SMR-not-supported message from the name of the SdSystem record found for the app's execution
 * directory. ToolList is created empty when the view model is created. When the view is loaded
 * after a reboot for SMR, the first tool is displayed. DisplayTool runs a tool and turns its final
 * result into menu buttons or a shutdown.
 */
using System.Collections.ObjectModel;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Framework.Language;
using Alvovio.Diag.Os;
using Alvovio.Diag.Ui;
using Alvovio.Diag.Smr;
using Alvovio.Diag.Tables;
using Alvovio.Help;

namespace Alvovio.Diag.Ui.Net3
{
    [Localize]
    class WidgetToolsViewModel : UserControlViewModel<WidgetTools>
    {
		[Localize]
		public ObservableCollection<ToolModel> ToolList {get; private set;}

        /// <summary>
        /// Re-evaluated on every read, with no cached value.
        /// </summary>
        public bool IsSMRSupported { get { return SmrScanBase.IsSMRSupported(); } }

		public LtString ToolsHeader { get; set; }

		[Localize]
		public LtStringEx SMRNotSupportedStr { get; set; }

		public WidgetToolsViewModel(WidgetTools widgetTools)
			: base(widgetTools)
        {
			ToolsHeader = (LtString) "ThreatAnalysisTools_LT";
            // set our display string
            using (Db db = App.Current.Sdb.OpenDb())
            {
                SdSystem producer = DbVarClass<SdSystem>.Lookup(db, App.Current.ExecutionDir);
                SMRNotSupportedStr = new LtStringEx("SMRNotSupported_LT", producer.Name);
            }
			Created += WidgetToolsViewModel_Created;
			base.Loaded += WidgetToolsViewModel_Loaded;
		}

		private void WidgetToolsViewModel_Created(object sender, object eventArgs)
		{
			ToolList = new ObservableCollection<ToolModel>();
			// ToolList's private setter raises no notification, so the event is raised by hand for
			// bindings to pick up the new collection.
			OnPropertyChanged("ToolList");

			UpdateIsoText();
		}

        private void WidgetToolsViewModel_Loaded(object sender, object eventArgs)
        {
            if (AppUi.Current.RebootState == AppUi.RebootType.RebootForSmr)
            {
                // Depends on ToolList holding at least one tool at this point.
                DisplayTool(ToolList[0]);
            }
        }

        internal void DisplayTool(ToolModel toolModel)
        {
            FinalResultType result = toolModel.Display();
            switch (result)
            {
                // Both outcomes offer Save and Home, and only Foundrisks also triggers a Home
                // click right away.
                case FinalResultType.Foundrisks:
                case FinalResultType.Clean:
                    BrileRoUi3.Current.AddButton(AppUi.Button.Save);
                    BrileRoUi3.Current.AddButton(AppUi.Button.Home);
                    BrileRoUi3.Current.OnMenuButtonRefresh();

                    if (result == FinalResultType.Foundrisks)
                    {
                        BrileRoUi3.Current.MenuButtons.OnButtonClick(AppUi.Button.Home.ToString(), false);
                    }
                    break;
                // On an internal error, Exit is offered in place of Save.
                case FinalResultType.InternalError:
                    BrileRoUi3.Current.AddButton(AppUi.Button.Exit);
                    BrileRoUi3.Current.AddButton(AppUi.Button.Home);
                    BrileRoUi3.Current.OnMenuButtonRefresh();
                    break;
                // Both reboot outcomes shut the UI down, with no buttons added.
                case FinalResultType.RebootRequired:
                    AppUi.Current.Shutdown();
                    break;
                case FinalResultType.BootNextBoot:
                    AppUi.Current.Shutdown();
                    break;
            }        
        }
    }
}

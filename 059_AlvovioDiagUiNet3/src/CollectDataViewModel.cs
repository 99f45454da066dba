/*
 * Wizard page that runs the script engine while it is shown. On load it locks the wizard buttons,
 * enables scans on the product-selection page when that page exists, and starts the engine. When
 * the engine reports Done, the page updates the empty flags on the flow documents in the database,
 * unlocks the buttons and moves to the next page. Back stays disabled, and both progress
 * properties read the app's shared progress objects.
 */
using System;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Framework.Language;
using Alvovio.Diag.Ui;
using Alvovio.Help;

namespace Alvovio.Diag.Ui.Net3
{
	[Localize]
	class CollectDataViewModel : WizPageViewModel<CollectData>
	{
		public override string DisplayName
		{
			get { return LtStringEx.Translate("CollectDataViewModel_DisplayName_LT"); }
		}

		public override string Title
		{
			get { return LtStringEx.Translate("CollectDataViewModel_Title_LT"); }
		}

		public override bool IsBackEnabled
		{
			get { return false; }
		}

		public Diag.Framework.Progress Overall 
		{ 
			get { return App.Current.ProgressOverall; }
		}

		public Diag.Framework.Progress SubItems 
		{ 
			get { return App.Current.ProgressSubItem; }
		}

        public override SdScrollBarVisibility HorizontalScrollBar
        {
            get { return SdScrollBarVisibility.Hidden; }
        }

		internal CollectDataViewModel()
		{
			Loaded += CollectDataViewModel_Loaded;
		}

		void CollectDataViewModel_Loaded(object sender, object eventArgs)
		{
            // The buttons stay disabled until ScriptEngineDone re-enables them, so the user can't
            // leave mid-run.
            Wiz.DisableButtons();

            SelectProductViewModel selectProdVM = (Wiz.FindPage<SelectProductViewModel>() as SelectProductViewModel);
            if (selectProdVM != null)
            {
                selectProdVM.EnableScans();
            }
			// The handler is subscribed before Start, so a Done raised while Start is still
			// running is not missed.
			ScriptEngine.Current.Done += new ScriptEngine.DoneEventHandler(ScriptEngineDone);
			ScriptEngine.Current.Start();
		}

		void ScriptEngineDone()
		{
			// Unsubscribing keeps a later run of the shared engine from advancing this wizard
			// again.
			ScriptEngine.Current.Done -= ScriptEngineDone;
			//reset the empty flag on the flowdocs
			using (Db db = App.Current.Sdb.OpenDb())
			{
				Diag.Framework.FlowDoc3.UpdateEmptyDocs(db);
			}

            Wiz.EnableButtons();
            Wiz.NextButton();
		}
	}
}

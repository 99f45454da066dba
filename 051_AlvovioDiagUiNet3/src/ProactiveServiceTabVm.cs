/*
 * View model for one proactive service tab. It holds the service, exposes the service's flow
 * document for display, and offers a command that builds a Word document through the supplied
 * IPsWordDoc. When the view loads, it sends a single usage ping and then tries to load the stored
 * flow document. If no document was loaded while IsCreatingDoc is set, it generates the document
 * on a background worker and loads it again when the work completes.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Input;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Reporting;
using Alvovio.Help;
using Alvovio.Help.Pings;

namespace Alvovio.Diag.Ui.Net3
{
	public class ProactiveServiceTabVm: UserControlViewModel<ProactiveServiceTab>
    {
        private bool _WasLoadPingSent;
        private IPsWordDoc _iPsWordDoc;
        private FlowDocument _FlowDocument;
        private bool _IsCreatingDoc;

        protected ProactiveService ProactiveService { get; set; }

        public IDocumentPaginatorSource FlowDocSource
        {
            get { return _FlowDocument; }
        }

        public bool IsCreateDocVisible
        {
            get { return _iPsWordDoc != null; }
        }

        public bool IsCreatingDoc
        {
            get { return _IsCreatingDoc; }
            set
            {
                _IsCreatingDoc = value;
                OnPropertyChanged("IsCreatingDoc");
            }
        }

        /// <summary>
        /// A new RelayCommand is built on every get. It does nothing when no IPsWordDoc was
        /// supplied, which matches IsCreateDocVisible being false.
        /// </summary>
        public ICommand WordDocCmd
        {
            get
            {
                // CreateWordDoc 
                return new RelayCommand(o =>
                {
                    if (_iPsWordDoc != null)
                    {
                        _iPsWordDoc.Create(ProactiveService);
                    }
                });
            }
        }

        public ProactiveServiceTabVm(string psName, IPsWordDoc iPsWordDoc)
        {
            using (var db = Globals.UserSdb.Current.OpenDb())
            {
                var proactiveService = ProactiveService.Lookup(db, psName);
                // If the name is not found, Init is skipped: ProactiveService stays null and
                // IsCreatingDoc stays false. OnViewLoaded then skips both the ping and the
                // background build.
                if (proactiveService != null)
                {
                    Init(proactiveService, iPsWordDoc);
                }
            }
        }

        public ProactiveServiceTabVm(ProactiveService proactiveService, IPsWordDoc iPsWordDoc)
        {
            Init(proactiveService, iPsWordDoc);
        }

        private void Init(ProactiveService proactiveService, IPsWordDoc iPsWordDoc)
        {
            ProactiveService = proactiveService;
            _iPsWordDoc = iPsWordDoc;
            // True means the document may still need building. LoadFlowDoc clears it once a
            // document loads, and OnViewLoaded checks it before starting the background build.
            IsCreatingDoc = true;
        }

        internal void OnViewLoaded()
        {
            SendPing();

            // A document loaded earlier is kept when the view is loaded again, so only the
            // once-only ping is attempted.
            if (_FlowDocument != null)
                return;

            LoadFlowDoc();

            if (!IsCreatingDoc)
                return;

            SdBackgroundWorker.Do(DoWork, WorkCompleted);
        }

        /// <summary>
        /// Runs on the background worker's thread. It generates the document for the service's
        /// SourceClassName, and WorkCompleted then retries LoadFlowDoc.
        /// </summary>
        private void DoWork(BackgroundWorker obj)
        {
            var pnDoc = new ProactiveServiceFlowDoc(null);
            pnDoc.CreateDoc(ProactiveService.SourceClassName);
        }

        private void WorkCompleted()
        {
            LoadFlowDoc();
        }

        private void SendPing()
        {
            // Guards the ping so it fires at most once per view model, and never when no service
            // was resolved.
            if (_WasLoadPingSent || ProactiveService == null)
                return;

            _WasLoadPingSent = true;
            var ping = new JsonPing<UiActionProducts>(
                new UiActionProducts
                    {
                        Mode = UiModeType.Automatic, 
                        Activity = UiActivityType.PsView, 
                        Products = new System.Collections.Generic.List<ProductShortName>
                            {
                                new ProductShortName(ProactiveService.Product, Globals.UserSdb.Current.Sdb.Settings.SessionId)
                            }
                    });
            ping.Send();
        }

        private void LoadFlowDoc()
        {
            try
            {
                _FlowDocument = new FlowDoc3Loader(ProactiveService.FlowDocName).Load();
                // If Load throws, the catch leaves _FlowDocument and IsCreatingDoc unchanged. The
                // two notifications below fire in every case, so bindings always refresh.
                IsCreatingDoc = _FlowDocument == null;
            }
            catch (Exception)
            {
            }

            OnPropertyChanged("FlowDocSource");
            OnPropertyChanged("IsCreateDocVisible");
        }
    }
}

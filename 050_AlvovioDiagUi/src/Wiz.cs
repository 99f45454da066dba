/*
 * Drives a page-based wizard over a list of page view models, tracking the current index and page
 * and setting the Previous, Next and Cancel button states from the current page's flags. Pages are
 * attached with AddPage, which hands each page this wizard and the current IWizUi, so WizViewModel
 * must be set first. Navigation runs through NextButton, BackButton and CancelButton, each asking
 * the current page whether it may move, and leaving the application goes through the derived
 * class's ShutAppDown. Alongside, two string-keyed dictionaries of DebugModel hold previous and
 * working debug settings, which are committed, saved to the database and reloaded from it under
 * one shared key.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Alvovio.Diag.Framework;
using Alvovio.Help;

namespace Alvovio.Diag.Ui
{
    public abstract class Wiz
    {
        public List<WizButton> WizButtonList { get; private set; }
        public List<WizPageViewModel> PageList { get; private set; }
        /// <summary>
        /// Settings as they were before the wizard changed them, keyed like WorkingDebugSettings;
        /// only keys present in both dictionaries are saved.
        /// </summary>
        public Dictionary<string, DebugModel> PreviousDebugSettings { get; set; }
        /// <summary>
        /// Settings the wizard acts on: EnableDebug, DisableDebug, IsRebootRequired and
        /// DebugActionsToExecute all iterate this dictionary.
        /// </summary>
        public Dictionary<string, DebugModel> WorkingDebugSettings { get; set; }

        private WizPageViewModel _CurrentPage;

        public WizPageViewModel CurrentPage 
        {
            get 
            {
                return _CurrentPage;
            }
            private set 
            {
                // Records the outgoing page before replacing it, so PreviousPage is the page shown
                // before the latest SetCurrentPage call, and still null after the first one unless
                // set from outside.
                PreviousPage = _CurrentPage;

                _CurrentPage = value;
            } 
        }
        public int CurrentIndex { get; private set; }
        public WizPageViewModel PreviousPage { get; set; }

        private ViewModel _WizViewModel;
        public ViewModel WizViewModel
        {
            get { return _WizViewModel; }
            protected set 
            {
                _WizViewModel = value;
                // The as cast leaves WizUi null when the view model does not implement IWizUi, and
                // pages added afterwards receive that null.
                WizUi = _WizViewModel as IWizUi;
            }
        }
        public IWizUi WizUi { get; private set; }

        /// <summary>
        /// WIZARD COMMON CODE
        /// </summary>
        public Wiz()
        {
            CurrentIndex = 0;

            WizButtonList = new List<WizButton>();
            PageList = new List<WizPageViewModel>();
            PreviousDebugSettings = new Dictionary<string, DebugModel>();
            WorkingDebugSettings = new Dictionary<string, DebugModel>();
        }

        protected abstract void ShutAppDown();

        public void AddPage(WizPageViewModel wizPageViewModel)
        {
            InitWizPageViewModel(wizPageViewModel);

            PageList.Add(wizPageViewModel);
        }

        public void AddPage(WizPageViewModel wizPageViewModel, int atIndex)
        {
            InitWizPageViewModel(wizPageViewModel);

            PageList.Insert(atIndex, wizPageViewModel);
        }

        /// <summary>
        /// Copies WizUi at add time rather than reading it later, so a page added before
        /// WizViewModel is set keeps a null or outdated WizUi.
        /// </summary>
        private void InitWizPageViewModel(WizPageViewModel wizPageViewModel)
        {
            wizPageViewModel.WizUi = WizUi;

            wizPageViewModel.Wiz = this;
        }

        public void RemovePage(int atIndex)
        {
            PageList.RemoveAt(atIndex);
        }

        public void DisplayFirstPage()
        {
            if (PageList.Count > 0)
            {
                // Lets the UI render all pages before page 0 is selected and displayed; an empty
                // page list shows nothing.
                WizUi.DisplayWizPages();

                SetCurrentPage(0);
            }
        }

        public WizPageViewModel FindPage<T>()
        {                        
            // Matches the exact runtime type, so a subclass of T does not match; returns null when
            // no page matches.
            return PageList.Find(p => p.GetType().Equals(typeof(T)));
        }
   
        /// <summary>
        /// Sets the index, page and current flag, then refreshes the buttons from the new page's
        /// flags before the UI shows it, so the buttons match the page being displayed.
        /// </summary>
        private WizPageViewModel SetCurrentPage(int pageIndex)
        {
            CurrentIndex = pageIndex;

            CurrentPage = PageList[CurrentIndex];
            CurrentPage.IsCurrentPage = true;

            EnableButtons();

            WizUi.DisplayWizPage(CurrentPage);

            return CurrentPage;
        }


        public void DisableButtons()
        {
            ButtonAction(WizButton.ButtonType.Previous, WizButton.Action.Disabled);
            ButtonAction(WizButton.ButtonType.Next, WizButton.Action.Disabled);
            ButtonAction(WizButton.ButtonType.Cancel, WizButton.Action.Disabled);
        }


        public void EnableButtons()
        {
            // On the last page Previous and Next are hidden and Cancel is captioned Finish, so the
            // way out is through CancelButton.
            if (IsOnLastPage)
            {
                ButtonAction(WizButton.ButtonType.Previous, WizButton.Action.NotVisible);
                ButtonAction(WizButton.ButtonType.Next, WizButton.Action.NotVisible);
                FindButton(WizButton.ButtonType.Cancel).Text = "Finish";
                return;
            }

            // Enabled state and visibility are separate flags on WizButton, so Previous takes two
            // actions: one from IsBackEnabled and one from IsBackVisible.
            WizButton.Action action = CurrentPage.IsBackEnabled ? WizButton.Action.Enabled : WizButton.Action.Disabled;
            ButtonAction(WizButton.ButtonType.Previous, action);

            action = CurrentPage.IsBackVisible ? WizButton.Action.Visible : WizButton.Action.NotVisible;
            ButtonAction(WizButton.ButtonType.Previous, action);

            action = CurrentPage.IsNextEnabled ? WizButton.Action.Enabled : WizButton.Action.Disabled;
            ButtonAction(WizButton.ButtonType.Next, action);

            action = CurrentPage.IsCancelEnabled ? WizButton.Action.Enabled : WizButton.Action.Disabled;
            ButtonAction(WizButton.ButtonType.Cancel, action);
        }

        private bool IsOnLastPage
        {
            get
            {
                return CurrentIndex == PageList.Count - 1;
            }
        }

        public void ButtonAction(WizButton.ButtonType type, WizButton.Action action)
        {
            // Needs a button of this type in WizButtonList, which the constructor leaves empty for
            // the derived class to fill.
            FindButton(type).DoAction(action);
        }

        public WizButton FindButton(WizButton.ButtonType type)
        {
            return WizButtonList.Find(p => p.Type == type);
        }

        public void CancelButton()
        {
            // Cancel exits only when the current page allows moving on; otherwise the click is
            // ignored.
            if (PageList[CurrentIndex].IsNextPageOk)
            {
                Exit();
            }
        }

        public void Exit()
        {
            // The page gets its Exit hook before the derived class shuts the application down.
            PageList[CurrentIndex].Exit();
            ShutAppDown();           
        }

        public void NextButton()
        {
            // Does nothing on the last page. Example: with 3 pages at index 1, an allowed Next
            // marks page 1 done, clears its current flag and shows index 2.
            if (CurrentIndex < PageList.Count - 1)
            {

                // A page whose Next means exit shuts down directly, without calling the page's
                // Exit hook, and the index does not move.
                if (PageList[CurrentIndex].IsNextPageExit)
                {
                    if (PageList[CurrentIndex].IsNextPageOk)
                    {
                        ShutAppDown();
                    }
                }
                else if (PageList[CurrentIndex].IsNextPageOk)
                {
                    PageList[CurrentIndex].IsPageDone = true;
                    PageList[CurrentIndex].IsCurrentPage = false;

                    SetCurrentPage(++CurrentIndex);
                }
            }
        }

        public void BackButton()
        {
            // Both the page being left and the page returned to are marked not done, so the done
            // flags stay on the pages before the current one.
            if (CurrentIndex > 0 && PageList[CurrentIndex].IsPrevPageOk)
            {
                PageList[CurrentIndex].IsCurrentPage = false;
                PageList[CurrentIndex].IsPageDone = false;

                --CurrentIndex;

                PageList[CurrentIndex].IsPageDone = false;

                SetCurrentPage(CurrentIndex);
            }
        }

        public void EnableDebug()
        {
            // Each working setting is committed with false here and with true in DisableDebug; an
            // empty dictionary does nothing.
            if (WorkingDebugSettings.Count <=0)
            {
                return;
            }
            foreach (KeyValuePair<string,DebugModel> kvp in WorkingDebugSettings)
            {
                kvp.Value.Commit(false);
            }
        }

        public void DisableDebug()
        {
            if (WorkingDebugSettings.Count <= 0)
            {
                return;
            }
            foreach (KeyValuePair<string, DebugModel> kvp in WorkingDebugSettings)
            {                
                kvp.Value.Commit(true);
            }
        }

        public void  SavePreviousSettingsToDb ()
        {
            // Keeps only previous settings whose key is also in WorkingDebugSettings. Example:
            // previous A and B with working B and C saves just B.
            Dictionary<string, DebugModel> dic = new Dictionary<string, DebugModel>();

            foreach (KeyValuePair<string, DebugModel> kvp in PreviousDebugSettings)
            {
                if (WorkingDebugSettings.ContainsKey(kvp.Key))
                {
                    dic[kvp.Key] =  kvp.Value;
                }   
            }
            DebugValueCollection values = new DebugValueCollection(dic);
            using (Db db = App.Current.Sdb.OpenDb())
            {
                // This key is the same one LoadPreviousSettingsFromDb reads, so a save followed by
                // a load round-trips through one record.
                values.SaveToDb(db,"ProdDebug.PreviousSettings");
            }
        }

        public void LoadPreviousSettingsFromDb()
        {
            DebugValueCollection collection = null;
            using (Db db = App.Current.Sdb.OpenDb())
            {
                collection = DebugValueCollection.LoadFromDb(db, "ProdDebug.PreviousSettings");
            }
            if (collection != null)
            {
                // A null collection or a null result from Load leaves both dictionaries untouched;
                // only a non-null result clears the working settings.
                Dictionary<string, DebugModel> loaded = collection.Load(PreviousDebugSettings);
                if (loaded != null)
                {
                    WorkingDebugSettings.Clear();

                    // For each loaded key, the model already in PreviousDebugSettings moves to
                    // WorkingDebugSettings and the loaded model replaces it. Example: previous
                    // A=m1 with loaded A=m2 and B=m3 gives working A=m1 and previous A=m2, B=m3.
                    foreach (KeyValuePair<string, DebugModel> kvp in loaded)
                    {
                        DebugModel debugModel;
                        if (PreviousDebugSettings.TryGetValue(kvp.Key, out debugModel))
                        {                        
                            WorkingDebugSettings[kvp.Key] = debugModel;
                        }
                        PreviousDebugSettings[kvp.Key] = kvp.Value;
                    }
                }
            }
        }

        /// <summary>
        /// Check the debug models to determine if a reboot is required
        /// </summary>
        public bool IsRebootRequired
        {
            get
            {
                if ( WorkingDebugSettings.Count <= 0)
                {
                    return false;
                }

                foreach(KeyValuePair<string,DebugModel> a in WorkingDebugSettings)
                {
                    // Returns true as soon as any working setting needs a reboot; an empty
                    // dictionary gives false.
                    if (a.Value.RequiresReboot)
                    {
                        return true;
                    }
                }
                return false;
            }
        }

        public bool DebugActionsToExecute(bool Restoring = false)
        {
            // Returns false when the app is already in the wizard's reboot state, before any
            // setting is checked.
            if (AppUi.Current.RebootState == AppUi.RebootType.WizProdReboot)
            {
                return false;
            }
            // Walks the dictionary in enumeration order and stops at the first decisive entry: one
            // needing a reboot gives false, one needing a service restart for the Restoring flag
            // gives true.
            foreach (KeyValuePair<string, DebugModel> kvp in WorkingDebugSettings)
            {
                if (kvp.Value.RequiresReboot)
                {
                    return false;
                }
                if (kvp.Value.RequiresServiceRestart(Restoring))
                {
                    return true;
                }
            }

            return false;
        }
    }
}

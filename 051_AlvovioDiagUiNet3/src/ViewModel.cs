using System.Windows.Controls;
using System.Windows;
using System.Windows.Interop;
using System;

namespace Alvovio.Diag.Ui.Net3
{
    public class ViewModel : Alvovio.Diag.Ui.ViewModel
    {
        private object _UserControl;

        public override object Control
        {
            get { return _UserControl; }
        }

        /// <summary>
        /// Control must already return the view here, since a null Control throws on GetType.
        /// </summary>
        protected override void UnHookEvents()
        {
            Alvovio.Help.UiProperties.Current.IsoChanged -= ViewModel_IsoChanged;
            if (typeof(UserControl).IsAssignableFrom(Control.GetType()))
            {
                (Control as UserControl).Loaded -= ViewModel_Loaded;
                (Control as UserControl).Unloaded -= ViewModel_Unloaded;
            }
            else if (typeof(Window).IsAssignableFrom(Control.GetType()))
            {
                (Control as Window).Loaded -= ViewModel_Loaded;
                (Control as Window).Unloaded -= ViewModel_Unloaded;
                (Control as Window).Closing -= ViewModel_Closing;
            }
        }

        /// <summary>
        /// A UserControl forwards Loaded and Unloaded. A Window also forwards Initialized and
        /// Closing, and Closing passes its CancelEventArgs on so the handler can cancel the close.
        /// A view built in its constructor has raised Initialized already: Created is raised for it
        /// once the view model's constructors are done; a user control still being built by its
        /// parent's markup raises it when done.
        /// </summary>
        protected void HookEvents()
        {
            Alvovio.Help.UiProperties.Current.IsoChanged += ViewModel_IsoChanged;
            var element = (FrameworkElement)Control;
            if (element.IsInitialized)
                element.Dispatcher.BeginInvoke(new Action(() => ControlInitialized(element, EventArgs.Empty)));
            else if (element is UserControl)
                element.Initialized += ViewModel_Initialized;
            if (typeof(UserControl).IsAssignableFrom(Control.GetType()))
            {
                (Control as UserControl).Loaded += ViewModel_Loaded;
                (Control as UserControl).Unloaded += ViewModel_Unloaded;
            }
            else if (typeof(Window).IsAssignableFrom(Control.GetType()))
            {
                (Control as Window).Initialized += ViewModel_Initialized;
                (Control as Window).Loaded += ViewModel_Loaded;
                (Control as Window).Unloaded += ViewModel_Unloaded;
                (Control as Window).Closing += ViewModel_Closing;
            }
        }

        /// <summary>
        /// Runs the view model without showing its control (silent mode): RunningSilent does the
        /// work. Nothing is shown, so there is no dialog result.
        /// </summary>
        public Nullable<bool> Silent(object sender, object eventArgs, bool isDialog = false)
        {
            RunningSilent(sender, eventArgs);
            return null;
        }

        /// <summary>
        /// The work a view model does in silent mode.
        /// </summary>
        public virtual void RunningSilent(object sender, object eventArgs)
        {
        }

        /// <summary>
        /// Translates this view model's [Localize] properties into the UI language: an LtString
        /// is translated (from the session database when marked LocalizeFromCollected, else from
        /// the program's texts) and announced; the items of a collection are translated the same
        /// way. Before a session is open (a report still loading, a relaunch) the collected texts are left as they are.
        /// </summary>
        protected void UpdateIsoText()
        {
            using (var local = Framework.App.Current.OpenDbLang(Framework.TranslationContext.Local))
            using (var sdb = Alvovio.Help.Globals.UserSdb.Current.IsPresent ? Framework.App.Current.OpenDbLang(Framework.TranslationContext.Sdb) : null)
            {
                Translate(this, Alvovio.Help.UiProperties.Current.Iso, local, sdb, 0);
            }
        }

        private static void Translate(object o, string iso, Framework.DbLang local, Framework.DbLang sdb, int depth)
        {
            if (o == null || depth > 4) return;
            foreach (var property in o.GetType().GetProperties())
            {
                if (!property.IsDefined(typeof(Framework.Language.Localize), true) || property.GetIndexParameters().Length > 0) continue;
                var dbLang = property.IsDefined(typeof(Framework.Language.LocalizeFromCollected), true) ? sdb : local;
                if (dbLang == null) continue;
                var value = property.GetValue(o, null);
                var lt = value as Framework.LtString;
                if (lt != null)
                {
                    lt.SetTranslation(iso, dbLang);
                    var notify = o as Framework.IOnPropertyChanged;
                    if (notify != null) notify.OnPropertyChanged(property.Name);
                }
                else if (value is System.Collections.IEnumerable && !(value is string))
                {
                    foreach (var item in (System.Collections.IEnumerable)value)
                    {
                        Translate(item, iso, local, sdb, depth + 1);
                    }
                }
                else if (value != null && !(value is string) && !value.GetType().IsValueType)
                {
                    Translate(value, iso, local, sdb, depth + 1);
                }
            }
        }

        /// <summary>
        /// Translates the [Localize] texts again on each language change, until the view model
        /// takes IsoChanged off UiProperties.Current.IsoChanged.
        /// </summary>
        protected void HookIsoChanged()
        {
            Alvovio.Help.UiProperties.Current.IsoChanged += IsoChanged;
        }

        protected void IsoChanged(string iso)
        {
            UpdateIsoText();
        }

        /// <summary>
        /// Runs when the UI language changes, for view models whose content depends on it.
        /// </summary>
        protected virtual void OnIsoChanged()
        {
        }

        private void ViewModel_IsoChanged(string iso)
        {
            OnIsoChanged();
        }

        private void ViewModel_Initialized(object sender, EventArgs e)
        {
            ControlInitialized(sender, e);
        }

        private void ViewModel_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            ControlClosing(sender, e);
        }

        private void ViewModel_Unloaded(object sender, RoutedEventArgs e)
        {
            ControlUnloaded(sender, e);
        }

        private void ViewModel_Loaded(object sender, RoutedEventArgs e)
        {
            ControlLoaded(sender, e);
        }


        /// <summary>
        /// Empty hook for derived view models to override.
        /// </summary>
        public virtual void UpdateViewModel()
        {
        }

    }
}

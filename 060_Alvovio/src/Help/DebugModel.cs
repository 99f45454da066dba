using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace Alvovio.Help
{
    /// <summary>
    /// One product's debug settings: submodels of options. ReadFromSystem loads what the system
    /// holds; EnableDefaultDebug or DisableDebug set the values; Commit writes them back.
    /// </summary>
    public abstract class DebugModel : DebugStatusScope
    {

        private ICollection<IDebugActionItem> _DebugActionsOn;
        private ICollection<IDebugActionItem> _DebugActionsOff;

        protected abstract IEnumerable<DebugSubmodel> Submodels { get; }

        public abstract DebugModel Clone();

        public virtual bool Equals(DebugModel other)
        {
            return other != null && GetType() == other.GetType() && ToString() == other.ToString();
        }

        public virtual DebugStatus Status
        {
            get
            {
                var status = DebugStatus.Disabled;
                foreach (var submodel in Submodels)
                    if (submodel.Status > status)
                        status = submodel.Status;
                return status;
            }
        }

        public virtual bool RequiresReboot
        {
            get
            {
                foreach (var submodel in Submodels)
                    if (submodel.RequiresReboot) return true;
                return false;
            }
        }

        public virtual bool RequiresServiceRestart(bool Restoring = false)
        {
            foreach (var submodel in Submodels)
                if (submodel.RequiresServiceRestart(Restoring)) return true;
            return false;
        }

        /// <summary>
        /// The actions to run after switching debug on: those set here, else the submodels'.
        /// </summary>
        public virtual ICollection<IDebugActionItem> DebugActionsOn
        {
            get { return _DebugActionsOn ?? Collect(Submodels, s => s.DebugActionsOn); }
            set { _DebugActionsOn = value; }
        }

        public virtual ICollection<IDebugActionItem> DebugActionsOff
        {
            get { return _DebugActionsOff ?? Collect(Submodels, s => s.DebugActionsOff); }
            set { _DebugActionsOff = value; }
        }

        public void ReadFromSystem()
        {
            foreach (var submodel in Submodels) submodel.ReadFromSystem();
        }

        public void EnableDefaultDebug()
        {
            foreach (var submodel in Submodels) submodel.SetDefaultEnabledValue();
        }

        public void DisableDebug()
        {
            foreach (var submodel in Submodels) submodel.SetDisabledValue();
        }

        /// <summary>
        /// Writes the values to the system; restoring tells the submodels that saved values are
        /// being put back.
        /// </summary>
        public virtual void Commit(bool restoring = false)
        {
            foreach (var submodel in Submodels) submodel.Commit(restoring);
        }

        public void SaveValues(Dictionary<string, object> value_list)
        {
            foreach (var submodel in Submodels) submodel.SaveValues(value_list);
        }

        public void LoadValues(Dictionary<string, object> value_list)
        {
            foreach (var submodel in Submodels) submodel.LoadValues(value_list);
        }

        /// <summary>
        /// The stored values as a list (a preset); LoadValues takes such a list back.
        /// </summary>
        public List<DebugValue> SaveValuesAsList()
        {
            var values = new Dictionary<string, object>();
            SaveValues(values);
            var list = new List<DebugValue>();
            foreach (var kv in values) list.Add(new DebugValue { Name = kv.Key, Value = kv.Value });
            return list;
        }

        public void LoadValues(List<DebugValue> values)
        {
            var value_list = new Dictionary<string, object>();
            foreach (var v in values) value_list[v.Name] = v.Value;
            LoadValues(value_list);
        }

        public override string ToString()
        {
            var values = new Dictionary<string, object>();
            SaveValues(values);
            var parts = new List<string>();
            foreach (var kv in values) parts.Add(kv.Key + "=" + kv.Value);
            return String.Join(";", parts.ToArray());
        }
    }

    /// <summary>
    /// One stored value of a debug model, named by the key its submodel saves it under.
    /// </summary>
    public class DebugValue
    {
        public string Name { get; set; }
        public object Value { get; set; }
    }

    /// <summary>
    /// The type of DebugOption.NoChange.
    /// </summary>
    public class NoChangeValue
    {
    }

    /// <summary>
    /// What debug models and their submodels share: DebugStatus, and collecting their parts' actions.
    /// </summary>
    public abstract class DebugStatusScope
    {
        public enum DebugStatus { Disabled, Off = Disabled, Default, VerboseOrHigher }

        /// <summary>
        /// The actions of the parts (submodels or options) in their order; a part with none adds none.
        /// </summary>
        protected static ICollection<IDebugActionItem> Collect<T>(IEnumerable<T> parts, Func<T, ICollection<IDebugActionItem>> actions)
        {
            var list = new List<IDebugActionItem>();
            foreach (var part in parts)
            {
                var a = actions(part);
                if (a != null) list.AddRange(a);
            }
            return list;
        }
    }

    /// <summary>
    /// A group of options of one debug model, committed together.
    /// </summary>
    public abstract class DebugSubmodel : DebugStatusScope
    {
        private ICollection<IDebugActionItem> _DebugActionsOn;
        private ICollection<IDebugActionItem> _DebugActionsOff;

        protected DebugSubmodel()
        {
            Controls = new List<DebugOption>();
        }

        /// <summary>
        /// Deep copy: each option is cloned.
        /// </summary>
        protected DebugSubmodel(DebugSubmodel that)
        {
            Controls = that.Controls.ConvertAll(c => c.Clone());
        }

        public List<DebugOption> Controls { get; protected set; }

        /// <summary>The options a view shows: those with Visible set.</summary>
        public List<DebugOption> VisibleControls
        {
            get { return Controls.FindAll(c => c.Visible); }
        }

        public virtual DebugModel.DebugStatus Status
        {
            get
            {
                var status = DebugModel.DebugStatus.Disabled;
                foreach (var c in Controls)
                {
                    if (c.IsDebugDisabled) continue;
                    var s = c.IsDefaultEnabled ? DebugModel.DebugStatus.Default : DebugModel.DebugStatus.VerboseOrHigher;
                    if (s > status) status = s;
                }
                return status;
            }
        }

        public virtual bool RequiresReboot
        {
            get { return Controls.Exists(c => c.RequiresReboot); }
        }

        public virtual bool RequiresServiceRestart(bool Restoring = false)
        {
            return Controls.Exists(c => c.RequiresServiceRestart(Restoring));
        }

        public virtual ICollection<IDebugActionItem> DebugActionsOn
        {
            get { return _DebugActionsOn ?? Collect(Controls, c => c.DebugActionsOn); }
            set { _DebugActionsOn = value; }
        }

        public virtual ICollection<IDebugActionItem> DebugActionsOff
        {
            get { return _DebugActionsOff ?? Collect(Controls, c => c.DebugActionsOff); }
            set { _DebugActionsOff = value; }
        }

        public virtual void ReadFromSystem()
        {
            Controls.ForEach(c => c.ReadFromSystem());
        }

        public virtual void SetDefaultEnabledValue()
        {
            Controls.ForEach(c => c.SetDefaultEnabledValue());
        }

        public virtual void SetDisabledValue()
        {
            Controls.ForEach(c => c.SetDisabledValue());
        }

        /// <summary>
        /// Called before the options are written, then each option's own PreCommit; an option set to
        /// DebugOption.NoChange is left as the system holds it.
        /// </summary>
        public virtual void PreCommit()
        {
            Controls.ForEach(c => c.PreCommit());
        }

        public virtual void Commit(bool restoring = false)
        {
            PreCommit();
            Controls.ForEach(c => { if (!ReferenceEquals(c.Value, DebugOption.NoChange)) c.Commit(); });
        }

        /// <summary>
        /// Stores the option values under keys of this submodel (to restore them later).
        /// </summary>
        public virtual void SaveValues(Dictionary<string, object> value_list)
        {
            for (int i = 0; i < Controls.Count; i++)
                value_list[GetType().Name + "." + i] = Controls[i].Value;
        }

        public virtual void LoadValues(Dictionary<string, object> value_list)
        {
            for (int i = 0; i < Controls.Count; i++)
                Controls[i].LoadValue(value_list, GetType().Name + "." + i);
        }
    }

    /// <summary>
    /// One debug setting. Value is what will be written; null reads as InterpretIfMissingValue.
    /// </summary>
    public abstract class DebugOption : INotifyPropertyChanged
    {
        /// <summary>
        /// A Value that tells Commit to leave the setting as it is.
        /// </summary>
        public static readonly NoChangeValue NoChange = new NoChangeValue();

        private object _Value;

        protected DebugOption()
        {
            Visible = true;
            IsEnabled = true;
        }

        protected DebugOption(DebugOption that)
        {
            Title = that.Title;
            Visible = that.Visible;
            IsEnabled = that.IsEnabled;
            _Value = that._Value;
        }

        public string Title { get; set; }
        public bool Visible { get; set; }

        /// <summary>
        /// Whether the user may change the option; true unless set otherwise.
        /// </summary>
        public virtual bool IsEnabled { get; set; }
        public virtual string DisplayType { get { return null; } }

        public virtual object Value
        {
            get { return _Value; }
            set { _Value = value; OnValueChanged(); }
        }

        public virtual object DisplayValue
        {
            get { return Value ?? InterpretIfMissingValue; }
            set { Value = value; }
        }

        public virtual object InitialDisabledValue { get; set; }
        public virtual object InterpretIfMissingValue { get; set; }
        public virtual object DefaultDebugEnabledValue { get; set; }

        public virtual bool IsDefaultEnabled
        {
            get { return ValueEquals(DisplayValue, DefaultDebugEnabledValue); }
        }

        /// <summary>
        /// Numbers compare by value whatever their type (a DWORD read as uint equals the int 1).
        /// </summary>
        protected static bool ValueEquals(object a, object b)
        {
            if (Equals(a, b)) return true;
            if (a == null || b == null || a is string || b is string || !(a is IConvertible) || !(b is IConvertible)) return false;
            try { return Convert.ToDecimal(a) == Convert.ToDecimal(b); }
            catch (Exception) { return false; }
        }

        public virtual bool IsAtLeastDefaultEnabled
        {
            get { return IsDefaultEnabled; }
        }

        public virtual bool IsDebugDisabled
        {
            get { return !IsAtLeastDefaultEnabled; }
        }

        public virtual bool RequiresReboot { get { return false; } }

        public virtual bool RequiresServiceRestart(bool Restoring = false)
        {
            return false;
        }

        public virtual ICollection<IDebugActionItem> DebugActionsOn { get { return null; } }
        public virtual ICollection<IDebugActionItem> DebugActionsOff { get { return null; } }

        public abstract void ReadFromSystem();

        /// <summary>
        /// Called by its submodel before anything is committed, to set values that follow others.
        /// </summary>
        public virtual void PreCommit()
        {
        }

        public abstract void Commit();
        public abstract DebugOption Clone();

        public virtual void SetDefaultEnabledValue()
        {
            Value = DefaultDebugEnabledValue;
        }

        public virtual void SetDisabledValue()
        {
            Value = InitialDisabledValue;
        }

        public void LoadValue(Dictionary<string, object> value_list, string key)
        {
            object value;
            if (value_list.TryGetValue(key, out value))
                Value = value;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string name)
        {
            var handler = PropertyChanged;
            if (handler != null) handler(this, new PropertyChangedEventArgs(name));
        }

        protected virtual void OnValueChanged()
        {
            OnPropertyChanged("Value");
            OnPropertyChanged("DisplayValue");
        }
    }
}

namespace Alvovio.Help
{
    /// <summary>
    /// A debug option made of other options: read, set and committed together.
    /// </summary>
    public abstract class DebugOptionGroup : DebugOption
    {
        protected DebugOptionGroup(string title)
        {
            Title = title;
            Controls = new List<DebugOption>();
        }

        protected DebugOptionGroup(DebugOptionGroup that) : base(that)
        {
            Controls = that.Controls.ConvertAll(c => c.Clone());
        }

        public List<DebugOption> Controls { get; protected set; }

        public override bool IsDefaultEnabled
        {
            get { return Controls.TrueForAll(c => c.IsDefaultEnabled); }
        }

        public override void ReadFromSystem()
        {
            Controls.ForEach(c => c.ReadFromSystem());
        }

        public override void Commit()
        {
            Controls.ForEach(c => { if (!ReferenceEquals(c.Value, NoChange)) c.Commit(); });
        }

        public override void SetDefaultEnabledValue()
        {
            Controls.ForEach(c => c.SetDefaultEnabledValue());
        }

        public override void SetDisabledValue()
        {
            Controls.ForEach(c => c.SetDisabledValue());
        }
    }
}

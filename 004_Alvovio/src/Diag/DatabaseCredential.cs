using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Alvovio.Diag
{
    /// <summary>
    /// A product's database credential: its fields (Items), the value read from the product's
    /// configuration (ObtainedValue) and the result of the last connection test. Credentials are kept
    /// for the session under their name: Save stores one, Find and TryFind give it back.
    /// </summary>
    public abstract class DatabaseCredential
    {
        public enum StatusType
        {
            Unknown,
            Ok,
            ErrorConnect,
            OK = Ok
        }

        private static readonly Dictionary<string, DatabaseCredential> _Saved = new Dictionary<string, DatabaseCredential>();

        protected DatabaseCredential()
        {
            CreateItems();
        }

        public string Name { get; private set; }
        public string ForProduct { get; protected set; }
        public Dictionary<string, ICredField> Items { get; protected set; }
        public string ObtainedValue { get; set; }
        public StatusType Status { get; private set; }
        public string ErrorMesg { get; private set; }

        public abstract string ConnectionString { get; }
        public abstract void CreateItems();
        protected abstract StatusType OnTest(out string errMesg);

        public virtual void ParseObtainedValue()
        {
        }

        protected virtual void OnCloneThis(DatabaseCredential cloneTo)
        {
        }

        public T GetItemAs<T>(string id) where T : class, ICredField
        {
            ICredField field;
            return Items.TryGetValue(id, out field) ? field as T : null;
        }

        /// <summary>
        /// The text of ObtainedValue between start and the next end (case ignored), trimmed; empty
        /// when start is not in it.
        /// </summary>
        protected string FindValue(string start, string end)
        {
            if (string.IsNullOrEmpty(ObtainedValue))
                return string.Empty;
            int from = ObtainedValue.IndexOf(start, StringComparison.OrdinalIgnoreCase);
            if (from < 0)
                return string.Empty;
            from += start.Length;
            int to = ObtainedValue.IndexOf(end, from, StringComparison.OrdinalIgnoreCase);
            return (to < 0 ? ObtainedValue.Substring(from) : ObtainedValue.Substring(from, to - from)).Trim();
        }

        /// <summary>Every displayed field that is required holds a value.</summary>
        public bool IsAllDataProvided
        {
            get { return Items.Values.All(f => !f.IsDisplayed || !f.IsRequired || !f.IsEmpty); }
        }

        /// <summary>True when the last test of this credential failed; errMesg is its message.</summary>
        public bool HasInitialErrorState(out string errMesg)
        {
            errMesg = ErrorMesg;
            return Status != StatusType.Unknown && Status != StatusType.Ok;
        }

        public void Test()
        {
            string errMesg;
            Status = OnTest(out errMesg);
            ErrorMesg = errMesg;
        }

        public void Save()
        {
            lock (_Saved)
                _Saved[Name ?? GetType().Name] = this;
        }

        /// <summary>A copy whose fields can be edited without changing this credential.</summary>
        public DatabaseCredential Clone()
        {
            var clone = (DatabaseCredential) MemberwiseClone();
            clone.Items = Items.ToDictionary(i => i.Key, i => i.Value.Clone());
            OnCloneThis(clone);
            return clone;
        }

        /// <summary>The credential saved under name, or a new one of type T when none of that type is saved.</summary>
        public static T Find<T>(string name) where T : DatabaseCredential, new()
        {
            T credential;
            if (TryFind(name, out credential))
                return credential;
            return new T { Name = name };
        }

        public static bool TryFind<T>(string name, out T credential) where T : DatabaseCredential
        {
            DatabaseCredential saved;
            lock (_Saved)
                _Saved.TryGetValue(name, out saved);
            credential = saved as T;
            return credential != null;
        }

        /// <summary>The displayed fields and their values; secure fields are left out.</summary>
        public override string ToString()
        {
            var text = new StringBuilder(Name);
            foreach (var field in Items.Values.Where(f => f.IsDisplayed && !(f is CredFieldSecureString)))
                text.AppendFormat("; {0}={1}", field.Id, field.Text);
            return text.ToString();
        }
    }

    public interface IOracleCredentialFields
    {
        CredFieldString Server { get; }
        CredFieldInt Port { get; }
        CredFieldString Database { get; }
        CredFieldString Username { get; }
        CredFieldSecureString Password { get; }
        CredFieldLongString UserConnString { get; }
    }

    public interface IJavaOracleCredentialFields
    {
        CredFieldString Driver { get; }
        CredFieldString Java { get; }
        CredFieldString Jars { get; }
        CredFieldString Url { get; }
        CredFieldString Username { get; }
        CredFieldSecureString Password { get; }
    }
}

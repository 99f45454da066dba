using Alvovio.Diag.Framework;

namespace Alvovio.Diag
{
    /// <summary>One field of a DatabaseCredential as the credential pages show it.</summary>
    public interface ICredField
    {
        string Id { get; }
        bool IsDisplayed { get; set; }
        bool IsLocked { get; set; }
        bool IsRequired { get; }
        bool IsEmpty { get; }
        string Text { get; }
        ICredField Clone();
    }

    public abstract class CredField<T> : ICredField
    {
        protected CredField(string id, string label, T value, bool isRequired)
        {
            Id = id;
            Label = label;
            Value = value;
            IsRequired = isRequired;
            IsDisplayed = true;
        }

        public string Id { get; private set; }
        /// <summary>The language key of the field's caption.</summary>
        public string Label { get; private set; }
        public T Value { get; set; }
        public bool IsDisplayed { get; set; }
        public bool IsLocked { get; set; }
        public bool IsRequired { get; private set; }

        public virtual string Text
        {
            get { return Value == null ? string.Empty : Value.ToString(); }
        }

        public virtual bool IsEmpty
        {
            get { return string.IsNullOrEmpty(Text); }
        }

        public ICredField Clone()
        {
            return (ICredField) MemberwiseClone();
        }
    }

    public class CredFieldString : CredField<string>
    {
        public CredFieldString(string id, string label, string value, bool isRequired)
            : base(id, label, value, isRequired)
        {
        }
    }

    /// <summary>A string field shown with room for a long text (a connection string).</summary>
    public class CredFieldLongString : CredFieldString
    {
        public CredFieldLongString(string id, string label, string value, bool isRequired)
            : base(id, label, value, isRequired)
        {
        }
    }

    public class CredFieldInt : CredField<int>
    {
        public CredFieldInt(string id, string label, int value, bool isRequired)
            : base(id, label, value, isRequired)
        {
        }

        public override bool IsEmpty
        {
            get { return Value == 0; }
        }
    }

    public class CredFieldSecureString : CredField<ISecureString>
    {
        public CredFieldSecureString(string id, string label, ISecureString value, bool isRequired)
            : base(id, label, value, isRequired)
        {
        }

        public override string Text
        {
            get { return Value == null ? string.Empty : Value.GetStringInsecure(); }
        }
    }

    /// <summary>Makes a credential field of the type its name stands for; its caption key is the name with _LT.</summary>
    public static class CredFieldName
    {
        public static ICredField Field(string name, bool isRequired)
        {
            return Field(name, isRequired, null);
        }

        public static ICredField Field(string name, bool isRequired, object value)
        {
            string label = name + "_LT";
            switch (name)
            {
                case "ConnectionString":
                    return new CredFieldLongString(name, label, value as string ?? string.Empty, isRequired);
                case "Port":
                    return new CredFieldInt(name, label, value is int ? (int) value : 0, isRequired);
                case "Password":
                    return new CredFieldSecureString(name, label, value as ISecureString, isRequired);
                default:
                    return new CredFieldString(name, label, value as string ?? string.Empty, isRequired);
            }
        }
    }
}

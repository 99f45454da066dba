namespace Alvovio.Diag.Framework.Win
{
  public partial class RegKey
  {
    /// <summary>The value's text, or default_value when the key has no such value.</summary>
    public string GetStringValue (string name, string default_value = null)
    {
      RegValue value;
      return TryGetValue (name, out value) ? value.StringValue : default_value;
    }

    /// <summary>The value read as a flag (non-zero, "1", "true", ...), or default_value when the key has no such value.</summary>
    public bool GetBoolValue (string name, bool default_value)
    {
      RegValue value;
      return TryGetValue (name, out value) ? value.BoolValue : default_value;
    }
  }
}

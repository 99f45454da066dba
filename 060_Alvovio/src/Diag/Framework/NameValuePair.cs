namespace Alvovio.Diag.Framework
{
	/// <summary>
	/// A named value, such as one segmentation of a score ping.
	/// </summary>
	public class NameValuePair<T>
	{
		public NameValuePair() { }

		public NameValuePair(string name, T value)
		{
			Name = name;
			Value = value;
		}

		public string Name { get; set; }
		public T Value { get; set; }
	}

	public class NameValuePair : NameValuePair<object>
	{
		public NameValuePair() { }

		public NameValuePair(string name, object value) : base(name, value) { }
	}
}

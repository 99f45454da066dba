/*
 * Walks a string left to right, returning the text before each next occurrence of a given
 * delimiter; pos marks the unread start and goes past the end after the last token.
 */
using System;

namespace Alvovio.Diag.Framework
{
	public class SdStringTokenizer
	{
		string str;
		int pos = 0;
		public SdStringTokenizer(string str) { this.str = str; }

		public string NextToken(string delimiter)
		{
			if (!HasMoreTokens)
				return null;

			int p = str.IndexOf(delimiter, pos);
			if (p >= pos)
			{
				int start = pos;
				pos = p + 1;
				return str.Substring(start, pos-start-1);
			}
			else
			{
				int start = pos;
				pos = str.Length + 1;
				return str.Substring(start);
			}
		}


		/// <summary>
		/// pos equal to Length still counts, so "a," yields "a" and then an empty token.
		/// </summary>
		public bool HasMoreTokens { get { return str != null && pos <= str.Length; } }

		public string PeekNext(int count)
		{
			if (!HasMoreTokens)
				return "";

			return str.Substring(pos, Math.Min(count, str.Length - pos));
		}

		public override string ToString()
		{
			if (!HasMoreTokens)
				return null;

			return str.Substring(pos);
		}
	}
}

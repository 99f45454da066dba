/*
 * Static string helpers for comma lists, delimited placeholders and two-line wrapping. StrVarList
 * scans for start/end delimiter pairs and wraps each match in a StrVar holding both the delimited
 * text and the bare name. BreakIntoTwoLines picks the break character nearest the middle and lets
 * its private overload do the split. UndoBreakIntoTwoLines joins every line break back into single
 * spaces.
 */
using System;
using System.Collections.Generic;

namespace Alvovio.Diag.Framework
{
	public static class SdString
	{
		static char[] whitespace_and_hyphen = new char[] {' ', '\r', '\n', '\t', '\f', '-'};
		static char[] return_characters = new char[] { '\r', '\n' };
		public class StrVar
		{
			public string Var { get; set; }
			public string VarInStr { get; set; }
			public string Value { get; set; }
			/// <summary>
			/// Strips delimStart from the front and delimEnd from the back, so "%name%" with "%"
			/// gives Var "name"; Value is left unset here.
			/// </summary>
			public StrVar(string strVar, string delimStart, string delimEnd)
			{
				VarInStr = strVar;
				Var = strVar.Remove(0,delimStart.Length);
				Var = Var.Remove(Var.Length - delimEnd.Length);
			}
		}
		// the static forms callers name through SdString; System.ExtensionMethods does the work
		public static string BisectAt(string str, char delimiter, out string second_part)
		{
			return str.BisectAt(delimiter, out second_part);
		}

		public static string BisectAtLast(string str, char delimiter, out string second_part)
		{
			return str.BisectAtLast(delimiter, out second_part);
		}

		public static bool Contains(string source, string value, StringComparison compareMode)
		{
			return source.Contains(value, compareMode);
		}

		public static string[] ToArray(string strCommaList)
		{
			List<string> l = ToList(strCommaList);
			string[] t = new string[l.Count];
			l.CopyTo(t);
			return t;
		}
		public static List<string> ToList(string strCommaList)
		{
			List<string> l = new List<string>();
			if (!string.IsNullOrEmpty(strCommaList))
			{
				// Split neither trims nor drops empty entries, so "a,,b" gives three items, the
				// middle one empty.
				foreach(string s in strCommaList.Split(new char[]{','}))
					l.Add(s);
			}
			return l;
		}
		public static List<StrVar> StrVarList(string str, string delim)
		{ return StrVarList(str, delim, delim); }

		public static List<StrVar> StrVarList(string str, string delimStart, string delimEnd)
		{
			List<StrVar> vars = new List<StrVar>();
			int start = 0;
			int end;
			// Each search resumes just past the previous closing delimiter, so matches never
			// overlap. For "$a$ $b$" with "$" this gives "$a$" then "$b$"; an opening delimiter
			// with no closing one ends the scan.
			while((start = str.IndexOf(delimStart, start)) != -1)
			{
				end = str.IndexOf(delimEnd, start+delimStart.Length);
				if (end != -1)
				{
					vars.Add(new StrVar(str.Substring(start, end-start+delimEnd.Length), delimStart, delimEnd));
				}
				else
					break;
				start = end+delimEnd.Length;
			}
			return vars;
		}
		public static string BreakIntoTwoLines(string str)
		{
			if (str == null)
				return null;
			str = str.Trim();
			int middle = str.Length / 2;

			int newline = str.IndexOfAny(return_characters);
			if (newline > 0)
			{
				return str;  //already contains a new line, don't insert a new line
			}
			
			// Both searches include middle itself. For "ab cd ef" (middle 4) the spaces are at 5
			// and 2, so the forward distance 1 wins and the result is "ab cd" and "ef" on two
			// lines.
			int nextSpace = str.IndexOfAny(whitespace_and_hyphen, middle);
			int prevSpace = str.LastIndexOfAny(whitespace_and_hyphen, middle);

			if (nextSpace < 0 && prevSpace < 0)
			{
				return str; // no white space in str, return as is
			}
			else if (nextSpace < 0)
			{
				return BreakIntoTwoLines(str, prevSpace);
			}
			else if (prevSpace < 0)
			{
				return BreakIntoTwoLines(str, nextSpace);
			}
			else // Find whitespace closest to middle of str
			{
				int forwardDistance = nextSpace - middle;
				int backwardDistance = middle - prevSpace;
				// Equal distances choose the earlier break.
				if (forwardDistance < backwardDistance)
				{
					return BreakIntoTwoLines(str, nextSpace);
				}
				else
				{
					return BreakIntoTwoLines(str, prevSpace);
				}
			}

		}

		public static string UndoBreakIntoTwoLines(string str)
		{
			if (str == null)
				return null;
			str = str.Trim();
			int newline = str.IndexOfAny(return_characters);
			if (newline < 0)
				return str; // no new lines found.  return as is

			// Each pass removes the first break, treating two adjacent return characters as one,
			// and trims and joins the sides with one space, so "a \r\n b\nc" becomes "a b c".
			int len;
			do
			{
				len = 1;
				if (str.Length > newline + len)
				{
					char c = str[newline + len];
					if (c == '\r' || c == '\n')
					{
						len = 2;
					}
				}

				string front = str.Substring(0, newline).Trim();
				if (str.Length > newline + len)
				{
					string back = str.Substring(newline + len).Trim();
					str = front + " " + back;
				}
				else
					str = front;
				newline = str.IndexOfAny(return_characters);

			} while (newline >= 0);
			return str;
		}
		/// <summary>
		/// Splits just after index at, so a hyphen used as the break stays at the end of the first
		/// line; an empty side or any exception returns the input unchanged.
		/// </summary>
		static string BreakIntoTwoLines(string str, int at)
		{
			try
			{
				string s1 = str.Substring(0, at+1).Trim();
				string s2 = str.Substring(at + 1).Trim();
				if (s1 == "" || s2 == "")
					return str;
				return s1 + System.Environment.NewLine + s2;
			}
			catch
			{
				return str;
			}
		}
	}
}

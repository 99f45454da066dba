using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;

namespace Alvovio.Diag.Framework
{
	/// <summary>
	/// One element of a proactive-service document (the older model, stored with the
	/// ProactiveService): text, headers, SQL tables and fixed text tables, shown in order.
	/// </summary>
	[Serializable]
	[XmlInclude(typeof(PsText))]
	[XmlInclude(typeof(PsTextHeader))]
	[XmlInclude(typeof(PsTextSubheader))]
	[XmlInclude(typeof(PsSqlTable))]
	[XmlInclude(typeof(PsTextTable))]
	public abstract class PsElement
	{
		/// <summary>
		/// Where text is translated from: not at all, from the language strings, or from the file's
		/// own strings.
		/// </summary>
		public enum LocalizeType
		{
			None,
			LtString,
			LtFile,
			DoNotLocalize = None,
			LocalizeZero = None,
			Local = LtString,
			Headers = LtString,
			Sdb = LtFile
		}

		/// <summary>
		/// Which documents show the element: the Html (flow document) view, or only the Word
		/// document made from it.
		/// </summary>
		public enum DocType { All, Html, Child }

		public DocType Type { get; set; }
	}

	[Serializable]
	public class PsText : PsElement
	{
		public PsText() { }

		public PsText(string text, PsStyleText.TextStyleType style = PsStyleText.TextStyleType.Text)
		{
			Text = text;
			Style = style;
		}

		public string Text { get; set; }
		public PsStyleText.TextStyleType Style { get; set; }
	}

	[Serializable]
	public class PsTextHeader : PsText
	{
		public PsTextHeader() { }
		public PsTextHeader(string text) : base(text, PsStyleText.TextStyleType.Header) { }
	}

	[Serializable]
	public class PsTextSubheader : PsText
	{
		public PsTextSubheader() { }
		public PsTextSubheader(string text) : base(text, PsStyleText.TextStyleType.Header) { }
	}

	/// <summary>
	/// A table read from the session database: Sql, or all of SqlTable when no Sql is given.
	/// </summary>
	[Serializable]
	public class PsSqlTable : PsElement
	{
		public PsSqlTable()
		{
			IsHeadersDisplayed = true;
		}

		public PsSqlTable(LocalizeType localizeHeadersFrom) : this()
		{
			LocalizeHeadersFrom = localizeHeadersFrom;
		}

		public string Sql { get; set; }
		public string SqlTable { get; set; }
		/// <summary>
		/// The name of the table in the Word document.
		/// </summary>
		public string TableName { get; set; }
		public bool IsHeadersDisplayed { get; set; }
		public bool IsLtAddedToHeader { get; set; }
		public LocalizeType LocalizeHeadersFrom { get; set; }
	}

	/// <summary>
	/// A table of fixed texts: a header row and rows of columns.
	/// </summary>
	[Serializable]
	public class PsTextTable : PsElement
	{
		public LocalizeType LocalizeFrom { get; set; }
		public PsTextCollection Headers { get; set; }
		public PsTextRowCollection Rows { get; set; }
	}

	[Serializable]
	public class PsTextCollection
	{
		public PsTextCollection()
		{
			Items = new List<PsText>();
		}

		public PsTextCollection(List<PsText> items)
		{
			Items = items;
		}

		public List<PsText> Items { get; set; }
	}

	[Serializable]
	public class PsTextRow
	{
		public PsTextRow()
		{
			Columns = new List<PsText>();
		}

		public PsTextRow(params PsText[] columns)
		{
			Columns = new List<PsText>(columns);
		}

		public List<PsText> Columns { get; set; }
	}

	[Serializable]
	public class PsTextRowCollection
	{
		public PsTextRowCollection()
		{
			Items = new List<PsTextRow>();
		}

		public PsTextRowCollection(List<PsTextRow> items)
		{
			Items = items;
		}

		public List<PsTextRow> Items { get; set; }
	}

	/// <summary>
	/// The style names the document uses for each kind of text.
	/// </summary>
	[Serializable]
	public class PsStyleText
	{
		public enum TextStyleType { Text, Header, Heading1, Heading2 }

		public string Text { get; set; }
		public string Header { get; set; }
		public string Heading1 { get; set; }
		public string Heading2 { get; set; }

		public string GetStyleString(TextStyleType style)
		{
			switch (style)
			{
				case TextStyleType.Header: return Header;
				case TextStyleType.Heading1: return Heading1;
				case TextStyleType.Heading2: return Heading2;
				default: return Text;
			}
		}
	}

	[Serializable]
	public class PsStyles
	{
		public PsStyles()
		{
			Text = new PsStyleText();
		}

		public PsStyleText Text { get; set; }
	}

	/// <summary>
	/// The styles a collector's document starts with: the flow document's own.
	/// </summary>
	public static class ProactiveServiceStyles
	{
		public static PsStyles Create()
		{
			return new PsStyles();
		}
	}

	/// <summary>
	/// One job of a proactive-service collector's XML file: a named query, run only for the
	/// product versions from MinVersion to MaxVersion (either may be empty).
	/// </summary>
	[Serializable]
	[XmlType("Sql")]
	public class PsSqlXml
	{
		public string Name { get; set; }
		public string Description { get; set; }
		[XmlElement("Query")]
		public string Sql { get; set; }
		public string MinVersion { get; set; }
		public string MaxVersion { get; set; }

		/// <summary>
		/// Reads the jobs of a file whose root element is PsSqls.
		/// </summary>
		public static List<PsSqlXml> Create(Stream stream)
		{
			return (List<PsSqlXml>)new XmlSerializer(typeof(List<PsSqlXml>), new XmlRootAttribute("PsSqls")).Deserialize(stream);
		}

		public bool IsRunable(string version)
		{
			var v = new SdVersion(SdVersion.Type.Product, version);
			return (String.IsNullOrEmpty(MinVersion) || SdVersion.IsResultGreaterThanOrEqual(v.CompareTo(MinVersion)))
				&& (String.IsNullOrEmpty(MaxVersion) || v.CompareTo(MaxVersion) <= SdVersion.Result.EqualBuildDiffer);
		}
	}

	/// <summary>
	/// A job as kept with the ProactiveService, for the reports that read its table.
	/// </summary>
	[Serializable]
	public class PsSql
	{
		public PsSql() { }

		public PsSql(PsSqlXml psSqlXml)
		{
			Name = psSqlXml.Name;
			Description = psSqlXml.Description;
		}

		public string Name { get; set; }
		public string Description { get; set; }
	}
}

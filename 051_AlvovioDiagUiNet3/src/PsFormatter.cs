/*
 * Turns PsDoc elements into WPF flow-document content. A static table maps element types to shared
 * formatter instances, and Format picks the one registered for the element's type or its nearest
 * base type, skipping elements whose Display is not for flow documents. Block formatters append to
 * the FlowDocument's Blocks, while span formatters append inlines to a WPF paragraph. Span text is
 * split at line breaks into runs and LineBreaks, then styled from the parent style merged with the
 * span's own.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Framework.PsDoc;

using System.Windows.Documents;

using FontStyle = Alvovio.Diag.Framework.PsDoc.FontStyle;
using Paragraph = Alvovio.Diag.Framework.PsDoc.Paragraph;
using Table = Alvovio.Diag.Framework.PsDoc.Table;

namespace Alvovio.Diag.Ui.Net3
{
	internal abstract class PsFormatter
	{
		/// <summary>
		/// One formatter instance per key is shared by every call; lookups go through GetFormatter,
		/// so types derived from a key reuse its formatter.
		/// </summary>
		private static readonly Dictionary<Type, PsFormatter> _TypeMappings;

		static PsFormatter()
		{
			_TypeMappings = new Dictionary<Type, PsFormatter>();
			_TypeMappings[typeof( SpanBase )] = new PsSpanFormatter();
			_TypeMappings[typeof( Url )] = new PsUrlFormatter();
			_TypeMappings[typeof( Paragraph )] = new PsParagraphFormatter();
			_TypeMappings[typeof( BulletList )] = new PsBulletListFormatter();
			_TypeMappings[typeof( Table )] = new PsTableFormatter();
		}
		
		/// <summary>
		/// Nothing is added when the element is not shown in flow documents or no formatter
		/// matches; a null parent_style means no inherited style.
		/// </summary>
		public static void Format( System.Windows.Documents.FlowDocument doc, Element e, FontStyle parent_style = null )
		{
			if( e.Display.IsFlowDoc() )
			{
				PsFormatter formatter = GetFormatter( e.GetType() );
				if( formatter != null )
					formatter.DoFormat( doc, e, parent_style );
			}
		}
		
		/// <summary>
		/// Inline route for spans inside a paragraph or list item; a formatter that only overrides
		/// the document overload adds nothing here, because the base paragraph overload is empty.
		/// </summary>
		public static void Format( System.Windows.Documents.Paragraph paragraph, Element e, FontStyle parent_style )
		{
			if( e.Display.IsFlowDoc() )
			{
				PsFormatter formatter = GetFormatter( e.GetType() );
				if( formatter != null )
					formatter.DoFormat( paragraph, e, parent_style );
			}
		}

		/// <summary>
		/// The walk starts at the exact type, so a Url finds PsUrlFormatter before reaching its
		/// SpanBase ancestor; if nothing matches before object, it returns null.
		/// </summary>
		private static PsFormatter GetFormatter( Type t )
		{
			for( ; t != null && t != typeof( object ); t = t.BaseType )
			{
				PsFormatter result;
				if( _TypeMappings.TryGetValue( t, out result ) )
					return result;
			}
			return null;
		}

		protected abstract void DoFormat( FlowDocument doc, Element e, FontStyle parent_style );

		protected virtual void DoFormat( System.Windows.Documents.Paragraph paragraph, Element e, FontStyle parent_style )
		{
		}

		internal static IEnumerable<System.Windows.Documents.Inline> SpanToRuns( SpanBase span, FontStyle parent_style )
		{
			// The parent style is merged with the span's own style before the runs are styled, so
			// span settings combine with inherited ones.
			return FormatRuns( SpanToRunsUnformatted( span ), FontStyle.Merge( parent_style, span.Style ) );
		}
		
		private static IEnumerable<System.Windows.Documents.Inline> SpanToRunsUnformatted( SpanBase span )
		{
			// A null span yields no inlines at all.
			if( span != null )
			{
				if( span.Translate == Translate.Always )
				{
					// Special case:
					// Legacy $ReturnValue translation requires special handling
					// beacuse PsDisplay will parse all $'s and see that the
					// text isn't localized.
					foreach( Inline inline in SplitLinesToRuns( span.Text ) )
						yield return inline;
				}
				else if( span.Text.StartsWith( "|" ) )
				{
					// Special case for nested substitutions:
					// PsDisplay pre-localizes substitutions, which happens
					// unneccessarily early for the case where our subsitution
					// involves variables of our own.  Detect that case, and
					// allow our own variable localization to occur after the
					// outer localization.
					yield return new RunLt( span.Text ) { LocalizeFrom = Alvovio.Diag.Framework.FlowDoc3.LocalizeType.Parent };
				}
				else
				{
					// Normal case:
					// Parse all variables of our own, but assume any variables
					// that come out have already been processed
					foreach( Inline inline in SplitLinesToRunLts( span.Text ) )
						yield return inline;
				}
			}
		}

		private static IEnumerable<System.Windows.Documents.Inline> SplitLinesToRuns( string text )
		{
			foreach( var part in SplitLines( text ) )
			{
				if( part == null )
					yield return new LineBreak();
				else
					yield return new Run( part );
			}
		}
		
		private static IEnumerable<System.Windows.Documents.Inline> SplitLinesToRunLts( string text )
		{
			foreach( var part in SplitLines( text ) )
			{
				if( part == null )
					yield return new LineBreak();
				else
					yield return new RunLt( part );
			}
		}
		
		private static char[] newlines = new char[] {'\n'};
		/// <summary>
		/// Turns "\r\n" and a lone "\r" into "\n", then yields a null between parts as a line-break
		/// marker. For example, "a\r\nb" yields "a", null, "b"; "a\n" yields "a", null, "", and an
		/// empty string yields just "".
		/// </summary>
		private static IEnumerable<string> SplitLines( string text )
		{
			bool first = true;
			foreach( var part in text.Replace( "\r\n", "\n" ).Replace( '\r', '\n' ).Split( newlines ) )
			{
				if( first )
					first = false;
				else
					yield return null;
				yield return part;
			}
		}

		/// <summary>
		/// Styling happens lazily as the caller enumerates. Only Run instances are styled, so
		/// LineBreaks and other inlines pass through unchanged, and a style property left null
		/// keeps whatever the run already had. An Underline of false sets an empty collection to
		/// clear decorations.
		/// </summary>
		internal static IEnumerable<Inline> FormatRuns( IEnumerable<Inline> inlines, FontStyle style )
		{
			if( inlines != null )
			{
				foreach( Inline inline in inlines )
				{
					if( style != null )
					{
						var run = inline as Run;
						if( run != null )
						{
							if( style.Bold != null ) run.FontWeight = style.Bold.Value ? FontWeights.Bold : FontWeights.Normal;
							if( style.Italic != null ) run.FontStyle = style.Italic.Value ? FontStyles.Italic : FontStyles.Normal;
							if( style.Size != null ) run.FontSize = style.Size.Value;
							if( style.Underline != null ) run.TextDecorations = style.Underline.Value ? TextDecorations.Underline : new TextDecorationCollection();
						}
					}
					yield return inline;
				}
			}
		}
	}
	
	internal abstract class PsFormatter<T> : PsFormatter where T : Element
	{
		// The element is handed on as T to the overloads the formatters write.
		protected override void DoFormat( FlowDocument doc, Element e, FontStyle parent_style )
		{
			// The cast relies on GetFormatter returning only a formatter registered for e's type
			// or one of its base types.
			DoFormat( doc, (T)e, parent_style );
		}

		protected override void DoFormat( System.Windows.Documents.Paragraph paragraph, Element e, FontStyle parent_style )
		{
			DoFormat( paragraph, (T)e, parent_style );
		}

		protected abstract void DoFormat( FlowDocument doc, T e, FontStyle parent_style );

		protected virtual void DoFormat( System.Windows.Documents.Paragraph paragraph, T e, FontStyle parent_style )
		{
		}
	}
	
	internal class PsBulletListFormatter : PsFormatter<BulletList>
	{
		protected override void DoFormat( FlowDocument doc, BulletList bullet_list, FontStyle parent_style ) 
		{
			// The title gets its own WPF paragraph ahead of the list, and only when it has
			// content.
			if( !SpanBase.IsNullOrEmpty( bullet_list.Title ) )
			{
				var paragraph = new System.Windows.Documents.Paragraph();
				foreach( Inline inline in SpanToRuns( bullet_list.Title, parent_style ) )
					paragraph.Inlines.Add( inline );
				doc.Blocks.Add( paragraph );
			}

			if( bullet_list.Items != null )
			{
				// A null Items adds no list, but an empty Items still adds an empty disc list;
				// null items and items not shown in flow documents are skipped.
				var list = new System.Windows.Documents.List(){MarkerStyle = TextMarkerStyle.Disc};
				foreach( var item in bullet_list.Items )
				{
					if( item != null && item.Display.IsFlowDoc() )
					{
						System.Windows.Documents.ListItem list_item = new System.Windows.Documents.ListItem();
						System.Windows.Documents.Paragraph para = new System.Windows.Documents.Paragraph();
						// Each span gets the list's parent_style and goes through the inline route
						// into this item's paragraph.
						foreach( SpanBase span in item.Spans )
							PsFormatter.Format( para, span, parent_style );
						list_item.Blocks.Add( para );
						list.ListItems.Add( list_item );
					}
				}
				doc.Blocks.Add( list );
			}
		}
	}
	
	internal class PsParagraphFormatter : PsFormatter<Paragraph>
	{
		protected override void DoFormat( FlowDocument doc, Paragraph paragraph, FontStyle parent_style )
		{
			System.Windows.Documents.Paragraph para = new System.Windows.Documents.Paragraph();
			foreach( SpanBase span in paragraph.Spans )
				PsFormatter.Format( para, span, FontStyle.Merge( parent_style, paragraph.Style ) );
			doc.Blocks.Add( para );
		}
	}
	
	internal abstract class PsSpanFormatter<T> : PsFormatter<T> where T : SpanBase
	{
		protected override void DoFormat( FlowDocument doc, T span, FontStyle parent_style )
		{
			// A span placed straight in the document gets its own WPF paragraph, which the
			// paragraph overload then fills.
			var paragraph = new System.Windows.Documents.Paragraph();
			DoFormat( paragraph, span, parent_style );
			doc.Blocks.Add( paragraph );
		}
	}
	
	internal class PsSpanFormatter : PsSpanFormatter<SpanBase>
	{
		protected override void DoFormat( System.Windows.Documents.Paragraph paragraph, SpanBase span, FontStyle parent_style )
		{
			foreach( Inline inline in SpanToRuns( span, parent_style ) )
				paragraph.Inlines.Add( inline );
		}
	}
	
	internal class PsUrlFormatter : PsSpanFormatter<Url>
	{
		protected override void DoFormat( System.Windows.Documents.Paragraph paragraph, Url span, FontStyle parent_style )
		{
			// parent_style is not applied here; the link is shown as a WebLink control wrapped in
			// an InlineUIContainer, using the span text for both its Text and its Url.
			paragraph.Inlines.Add( new InlineUIContainer(
				new WebLink
				{
					Url = new Alvovio.Diag.Framework.Grid.Url( span.Text, span.Uri, "", false ),
					Text = span.Text
				}
			));
		}
	}
}

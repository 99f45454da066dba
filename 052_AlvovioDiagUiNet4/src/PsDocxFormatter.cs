/*
 * Renders the elements of a PsDoc into a Word document. A static registry maps element types to
 * single shared formatter instances. Format first checks whether the element is shown in a Word
 * document for the given context, then finds a formatter by walking up the element's base types.
 * Each formatter either adds its own block (paragraph, list or chart) or, for spans, appends into
 * a paragraph it is handed, so paragraphs and bullet lists call back into Format for each child
 * span. The pie and bar formatters turn the element's rows into chart series before inserting the
 * chart.
 */
using System;
using System.Collections.Generic;

using Novacode;
using Alvovio.Diag.Framework;
using Alvovio.Help;
using Paragraph = Novacode.Paragraph;

namespace Alvovio.Diag.Ui.Net4
{
  internal abstract class PsDocxFormatter
  {
    #region Constructor

    protected PsDocxFormatter()
    {
    }

    /// <summary>
    /// The _TypeMappings field initializer runs before this body, so the dictionary already exists
    /// when it is filled. Types derived from the registered ones reach these formatters through the
    /// base-type walk in GetFormatter.
    /// </summary>
    static PsDocxFormatter()
    {
      _TypeMappings[typeof (PsDoc.SpanBase)] = new PsDocxSpanFormatter();
      _TypeMappings[typeof(PsDoc.Paragraph)] = new PsDocxParagraphFormatter();
      _TypeMappings[typeof(PsDoc.BulletList)] = new PsDocxBulletListFormatter();
      _TypeMappings[typeof(PsDoc.Table)] = new PsDocxTableFormatter();
      _TypeMappings[typeof(PsDoc.PieChart)] = new PsDocxPieChartFormatter();
      _TypeMappings[typeof(PsDoc.BarGraph)] = new PsDocxBarGraphFormatter();
    }

    #endregion

    #region Private static fields

    private static readonly Dictionary<Type, PsDocxFormatter> _TypeMappings = new Dictionary<Type, PsDocxFormatter>();

    #endregion

    #region Static methods

    /// <summary>
    /// Elements not shown in Word for this context, or with no registered formatter, are skipped
    /// without error.
    /// </summary>
    public static void Format(DocX doc, PsDoc.Element e, PsDoc.Display context, PsDoc.FontStyle parent_style)
    {
      if (e.Display.IsWordDoc(context))
      {
        var fmtr = GetFormatter(e.GetType());
        if (fmtr != null)
        {
          fmtr.DoFormat(doc, e, context, parent_style);
        }
      }
    }

    /// <summary>
    /// This overload adds the element into an existing paragraph. Among the formatters here only
    /// the span formatter overrides it, so any other element type passed this way adds nothing.
    /// </summary>
    public static void Format(DocX doc, Paragraph paragraph, PsDoc.Element e, PsDoc.Display context, PsDoc.FontStyle parent_style)
    {
      if (e.Display.IsWordDoc(context))
      {
        var fmtr = GetFormatter(e.GetType());
        if (fmtr != null)
        {
          fmtr.DoFormat(doc, paragraph, e, context, parent_style);
        }
      }
    }

    private static PsDocxFormatter GetFormatter(Type t)
    {
      // The walk stops at object or null. For example, a type derived from PsDoc.Paragraph
      // resolves to the paragraph formatter, and an unrelated type gets null.
      while (t != null && 
        t != typeof (System.Object))
      {
        PsDocxFormatter fi;
        if (_TypeMappings.TryGetValue(t, out fi))
        {
          return fi;
        }

        t = t.BaseType;
      }

      return null;
    }

    #endregion

    #region protected methods

    protected abstract void DoFormat(DocX doc, PsDoc.Element e, PsDoc.Display context, PsDoc.FontStyle parent_style);

    protected virtual void DoFormat(DocX doc, Paragraph paragraph, PsDoc.Element e, PsDoc.Display context, PsDoc.FontStyle parent_style)
    {
    }

    #endregion
  }

  /// <summary>
  /// Casts the untyped element to T for the typed overloads. Since GetFormatter chose this
  /// formatter from the element's own type chain, the element is always a T.
  /// </summary>
  internal abstract class PsDocxFormatter<T> : PsDocxFormatter where T : PsDoc.Element
  {
    protected override void DoFormat(DocX doc, PsDoc.Element e, PsDoc.Display context, PsDoc.FontStyle parent_style)
    {
      DoFormat(doc, (T)e, context, parent_style);
    }

    protected override void DoFormat(DocX doc, Paragraph paragraph, PsDoc.Element e, PsDoc.Display context, PsDoc.FontStyle parent_style)
    {
      DoFormat(doc, paragraph, (T)e, context, parent_style);
    }

    protected abstract void DoFormat(DocX doc, T e, PsDoc.Display context, PsDoc.FontStyle parent_style);

    protected virtual void DoFormat(DocX doc, Paragraph paragraph, T e, PsDoc.Display context, PsDoc.FontStyle parent_style)
    {
    }
  }

  internal class PsDocxSpanFormatter : PsDocxFormatter<PsDoc.SpanBase>
  {
    protected override void DoFormat(DocX doc, PsDoc.SpanBase span, PsDoc.Display context, PsDoc.FontStyle parent_style)
    {
      // A standalone span gets a new paragraph of its own.
      var p = doc.InsertParagraph();
      DoFormat(doc, p, span, context, parent_style);
    }

    protected override void DoFormat(DocX doc, Paragraph paragraph, PsDoc.SpanBase span, PsDoc.Display context, PsDoc.FontStyle parent_style)
    {
      Paragraph p;
      var url = span as PsDoc.Url;
      var sectionLink = span as PsDoc.SectionLink;
      // A link span becomes a hyperlink showing the span text. A section link shows the translated
      // text and is then pointed at the section's bookmark.
      if (url != null)
      {
        var hyperlink = doc.AddHyperlink(span.Text, new Uri(url.Uri));
        p = paragraph.AppendHyperlink(hyperlink);
      }
      else if (sectionLink != null)
      {
        var symUrl = "http://www.vendor.example";

        var hyperlink = doc.AddHyperlink(span.TranslatedText, new Uri(symUrl));
        p = paragraph.AppendHyperlink(hyperlink);

        hyperlink.SetBookmark(sectionLink.SectionBookmark, sectionLink.SectionNumberAndTitle);
      }
      else
      {
        // Plain spans append their translated text.
        p = paragraph.Append(PsDoc.SpanBase.TranslateSpan(span));
      }

      // The span's style is merged with the inherited one. The nullable flags apply only when
      // exactly true, so both null and false leave the text unstyled.
      var style = PsDoc.FontStyle.Merge(parent_style, span.Style);

      if (style.Bold == true)
      {
        p.Bold();
      }
      if (style.Italic == true)
      {
        p.Italic();
      }
      if (style.Underline == true)
      {
        p.UnderlineStyle(UnderlineStyle.singleLine);
      }
      if (style.Size != null)
      {
        p.FontSize(style.Size.Value);
      }
    }
  }

  internal class PsDocxParagraphFormatter : PsDocxFormatter<PsDoc.Paragraph>
  {
    protected override void DoFormat(DocX doc, PsDoc.Paragraph paragraph, PsDoc.Display context, PsDoc.FontStyle parent_style)
    {
      var p = doc.InsertParagraph();
      // Every paragraph gets a spacing of 12 before it.
      p.LineSpacingBefore = 12;

      if (paragraph.KeepWithNext)
      {
        // Both settings together keep the paragraph intact and on the same page as the block that
        // follows.
        p.KeepLinesTogether(true);
        p.KeepWithNext(true);
      }

      foreach (var span in paragraph.Spans)
      {
        // Each span receives the parent style merged with the paragraph's own style.
        PsDocxFormatter.Format(doc, p, span, context, PsDoc.FontStyle.Merge(parent_style, paragraph.Style));
      }
    }
  }

  internal class PsDocxBulletListFormatter : PsDocxFormatter<PsDoc.BulletList>
  {
    protected override void DoFormat(DocX doc, PsDoc.BulletList bulletlist, PsDoc.Display context, PsDoc.FontStyle parent_style)
    {
      var L = doc.AddList(null, 0, ListItemType.Bulleted);
      int i = 0;
      foreach (var li in bulletlist.Items)
      {
        // Hidden items add no list item, so i counts only the added items and L.Items[i] is always
        // the item just added.
        if (li.Display.IsWordDoc(context))
        {
          doc.AddListItem(L, "", 0, ListItemType.Bulleted);
          foreach (var span in li.Spans)
          {
            // Spans here receive parent_style as is, with no list style merged in.
            PsDocxFormatter.Format(doc, L.Items[i], span, context, parent_style);
          }
          ++i;
        }
      }

      // The first item gets the same spacing of 12 as paragraphs, unless NoSpaceBefore is set or
      // no item was shown.
      if (!(bulletlist.NoSpaceBefore) && (L.Items.Count > 0))
      {
        L.Items[0].LineSpacingBefore = 12;
      }

      doc.InsertList(L);
    }
  }

  internal class PsDocxPieChartFormatter : PsDocxFormatter<PsDoc.PieChart>
  {
    protected override void DoFormat(DocX doc, PsDoc.PieChart source, PsDoc.Display context, PsDoc.FontStyle parent_style)
    {
      if (source != null && source.DataSource != null)
      {
        var categories = new List<string>();
        var values = new List<long>();

        string column0 = "";
        // Only the first column's header is read. An "_LTHD" ending on it marks the category
        // column for translation.
        foreach (var column in source.DataSource.Columns)
        {
          column0 = column.Text;
          break;
        }

        bool translate = column0.EndsWith("_LTHD");
        using (var dblang = App.Current.OpenDbLang())
        {
          foreach (var rows in source.DataSource.Rows)
          {
            var rowList = new List<object>(rows);
            // Rows with fewer than two cells are skipped. Cell 0 is the category and cell 1 the
            // value: ("Disk", "42") adds Disk with 42, while a null or non-numeric value such as
            // "n/a" adds 0, because TryParse leaves 0 on failure.
            if (rowList.Count >= 2)
            {
              var category = (rowList[0] ?? "").ToString();
              if (translate)
              {
                category = category.Translate(dblang);
              }

              long value = 0;
              var str = (rowList[1] ?? "0").ToString();
              long.TryParse(str, out value);

              categories.Add(category);
              values.Add(value);
            }
          }
        }

        // With no usable rows, neither a chart nor its paragraph is inserted.
        if (categories.Count > 0)
        {
          var pChart = new PieChart();
          var title = "";
          if(source.Title != null)
          {
            title = source.Title.TranslatedText;
          }
          var s1 = new Series(title);
          s1.Bind(categories, values);
          pChart.AddSeries(s1);
          pChart.View3D = true;
          pChart.AddLegend(ChartLegendPosition.Bottom, true);

          // The empty paragraph before the chart is kept with the next block, so it stays on the
          // page with the chart.
          doc.InsertParagraph().KeepWithNext(true);

          using(new OverrideCurrentCulture())
          {
            doc.InsertChart(pChart);
          }
        }
      }
    }
  }

  internal class PsDocxBarGraphFormatter : PsDocxFormatter<PsDoc.BarGraph>
  {
    protected override void DoFormat(DocX doc, PsDoc.BarGraph source, PsDoc.Display context, PsDoc.FontStyle parent_style)
    {
      if (source != null && source.DataSource != null)
      {
        List<string> categories;
        // A null result, meaning no value columns or no rows, inserts nothing.
        var series = CreateSeries(source, out categories);
        if (series != null)
        {
          var empty = false;
          if (series.Count == 0)
          {
            var values = new List<object>();
            foreach (var cat in categories)
            {
              values.Add(0);
            }

            var nodatafound = "NoDataFound_LT".Translate();

            using(new OverrideCurrentCulture())
            {
              var s1 = new Series(nodatafound);
              s1.Bind(categories.ConvertAll(c => nodatafound), values);
              series.Add(s1);
            }

            empty = true;
          }

          var barChart = new BarChart();
          var title = "";
          if (source.Title != null)
          {
            title = source.Title.TranslatedText;
          }
          using(new OverrideCurrentCulture())
          {
            foreach (var s in series)
            {
              barChart.AddSeries(s);
            }
          }
          barChart.View3D = false;
          if (!empty)
          {
            // The legend sits on the right, and horizontal graphs move it to the bottom.
            barChart.AddLegend(ChartLegendPosition.Right, false);
          }
          barChart.BarGrouping = BarGrouping.Standard;
          if (source.GraphOrientation == PsDoc.BarGraph.Orientation.horizontal)
          {
            // BarDirection.Bar draws horizontal bars; other orientations keep the chart's default
            // direction.
            barChart.BarDirection = BarDirection.Bar;
            barChart.Legend.Position = ChartLegendPosition.Bottom;
          }

          doc.InsertParagraph().KeepWithNext(true);

          if (!string.IsNullOrEmpty(title))
          {
            barChart.SetTitle(title);
          }

          using(new OverrideCurrentCulture())
          {
            doc.InsertChart(barChart);
          }
        }
      }
    }

    /// <summary>
    /// Series are built one per value column, with the rows as categories.
    /// </summary>
    private List<Series> CreateSeries(PsDoc.BarGraph source, out List<string> categories)
    {
      return CreateRowMajorSeries(source, out categories);
    }

    private List<Novacode.Series> CreateColumnMajorSeries(PsDoc.BarGraph source, out List<string> categories)
    {
      categories = GetColumnHeaders(source);
      if (categories.Count <= 0)
      {
        return null;
      }
      var seriesList = new List<Novacode.Series>();
      foreach(var row in source.DataSource.Rows)
      {
        var i = 0;
        var s_title = "";
        var values = new List<object>();
        foreach(var column in row)
        {
          if (i == 0)
          {
            s_title = column.ToString();
          }
          else
          {
            values.Add(column);
          }

          ++i;
        }

        using(new OverrideCurrentCulture())
        {
          var s1 = new Novacode.Series(s_title);
          s1.Bind(categories, values);
          seriesList.Add(s1);
        }
      }

      return seriesList;
    }

    /// <summary>
    /// The first column is skipped because GetRowHeaders uses its cells as row labels. The
    /// remaining headers, translated, name one series each.
    /// </summary>
    private List<string> GetColumnHeaders(PsDoc.BarGraph source)
    {
      var headers = new List<string>();
      var first = true;
      foreach (var column in source.DataSource.Columns)
      {
        if(first == false)
        {
          headers.Add(column.TranslatedText);
        }
        first = false;
      }

      return headers;
    }

    /// <summary>
    /// Takes the first cell of each row, or "" for a null cell or an empty row, so there is one
    /// category per row.
    /// </summary>
    private List<string> GetRowHeaders(PsDoc.BarGraph source)
    {
      var headers = new List<string>();
      foreach (var row in source.DataSource.Rows)
      {
        var header = "";
        foreach (var column in row)
        {
          header = (column ?? "").ToString();
          break;
        }

        headers.Add(header);
      }

      return headers;
    }

    /// <summary>
    /// Each series binds every row's label to that row's value in one column. If there are no value
    /// columns or no rows, the method returns null.
    /// </summary>
    private List<Novacode.Series> CreateRowMajorSeries(PsDoc.BarGraph source, out List<string> categories)
    {
      categories = new List<string>();

      // headers
      var headers = GetColumnHeaders(source);

      if (headers.Count <= 0)
      {
        return null;
      }

      categories = GetRowHeaders(source);
      if (categories.Count <= 0)
      {
        return null;
      }

      // Both lists are reversed, and cell i goes to colvals[Length - i], which sits under original
      // header i-1. For example, with columns Name, A, B and rows (r1,1,2),(r2,3,4), headers
      // become B, A and categories r2, r1; colvals[0] collects 2,4 for B and colvals[1] collects
      // 1,3 for A.
      categories.Reverse();
      headers.Reverse();

      var colvals = new List<object>[headers.Count];
      for (var i = 0; i < colvals.Length; ++i)
      {
        colvals[i] = new List<object>();
      }

      foreach (var row in source.DataSource.Rows)
      {
        var i = 0;
        foreach (var column in row)
        {
          if (i > 0)
          {
            colvals[colvals.Length - i].Add(column);
          }
          ++i;
        }
      }

      var seriesList = new List<Novacode.Series>();
      int c = 0;
      foreach (var values in colvals)
      {
        // Each value list was filled in the original row order, so it is reversed to match the
        // reversed categories: B then binds r2 to 4 and r1 to 2.
        values.Reverse();
        using (new OverrideCurrentCulture())
        {
          var s1 = new Novacode.Series(headers[c]);
          s1.Bind(categories, values);
          seriesList.Add(s1);
        }

        ++c;
      }

      return seriesList;
    }
  }
}

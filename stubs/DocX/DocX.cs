// Stub: stands in for the DocX library under its old namespace Novacode (DocX.dll), which no registry serves.
// It has only the members that 052 (SharedUi4: the proactive-service Word export) calls. Like DocX it keeps
// the document body as XML (the Xml properties that WordDocExt edits); the package, its parts and their
// relationships (numbering, hyperlinks, charts, images) are made and saved through DocumentFormat.OpenXml.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;

namespace Novacode
{
    public enum Alignment { center }
    public enum UnderlineStyle { singleLine }
    public enum ListItemType { Bulleted }
    public enum BorderStyle { Tcbs_single, Tcbs_nil }
    public enum BorderSize { one }
    public enum TableCellBorderType { Top, Bottom, Left, Right }
    public enum ChartLegendPosition { Bottom, Right }
    public enum BarGrouping { Standard }
    public enum BarDirection { Bar }

    public class Formatting
    {
        public double? Size { get; set; }
    }

    public class Border
    {
        public Border() { Tcbs = BorderStyle.Tcbs_single; Size = BorderSize.one; }
        public BorderStyle Tcbs { get; set; }
        public BorderSize Size { get; set; }
    }

    /// <summary>
    /// A section of the document (only named by WordDocExt.RemoveHeaderFooter).
    /// </summary>
    public class Section { }

    internal static class X
    {
        public static readonly XNamespace w = "http://schemas.openxmlformats.org/wordprocessingml/2006/main";
        public static readonly XNamespace r = "http://schemas.openxmlformats.org/officeDocument/2006/relationships";
        public static readonly XNamespace wp = "http://schemas.openxmlformats.org/drawingml/2006/wordprocessingDrawing";
        public static readonly XNamespace a = "http://schemas.openxmlformats.org/drawingml/2006/main";
        public static readonly XNamespace pic = "http://schemas.openxmlformats.org/drawingml/2006/picture";
        public static readonly XNamespace c = "http://schemas.openxmlformats.org/drawingml/2006/chart";

        // schema order of the property elements written here
        public static readonly string[] PPr = { "pStyle", "keepNext", "keepLines", "numPr", "pBdr", "spacing", "ind", "jc" };
        public static readonly string[] RPr = { "b", "i", "color", "sz", "szCs", "u" };
        public static readonly string[] TcPr = { "tcW", "gridSpan", "tcBorders", "shd" };
        public static readonly string[] TcBorders = { "top", "left", "bottom", "right" };

        public static XElement W(string name, params object[] content) { return new XElement(w + name, content); }
        public static XAttribute Val(object value) { return new XAttribute(w + "val", value); }

        /// <summary>
        /// The child of that name, made and put in schema order when missing.
        /// </summary>
        public static XElement Prop(XElement parent, string[] order, string name)
        {
            var e = parent.Element(w + name);
            if (e != null)
                return e;
            e = W(name);
            var after = parent.Elements().LastOrDefault(x => x.Name.Namespace == w && Array.IndexOf(order, x.Name.LocalName) >= 0
                && Array.IndexOf(order, x.Name.LocalName) < Array.IndexOf(order, name));
            if (after != null)
                after.AddAfterSelf(e);
            else
                parent.AddFirst(e);
            return e;
        }

        /// <summary>
        /// The element's pPr, rPr or tcPr, which comes first in it.
        /// </summary>
        public static XElement Pr(XElement parent, string name)
        {
            var e = parent.Element(w + name);
            if (e == null)
                parent.AddFirst(e = W(name));
            return e;
        }

        public static IEnumerable<XElement> Runs(string text)
        {
            var lines = (text ?? "").Split('\n');
            for (int i = 0; i < lines.Length; i++)
            {
                if (i > 0)
                    yield return W("r", W("br"));
                yield return W("r", W("t", new XAttribute(XNamespace.Xml + "space", "preserve"), lines[i]));
            }
        }
    }

    public class DocX : IDisposable
    {
        private readonly WordprocessingDocument _Package;
        private readonly MainDocumentPart _Main;
        private readonly XDocument _Xml;
        private XDocument _Numbering;
        private int _DrawingId;

        private DocX(WordprocessingDocument package, XDocument xml)
        {
            _Package = package;
            _Main = package.MainDocumentPart;
            _Xml = xml;
            if (_Main.NumberingDefinitionsPart != null)
                using (var s = _Main.NumberingDefinitionsPart.GetStream(FileMode.Open, FileAccess.Read))
                    _Numbering = XDocument.Load(s);
        }

        internal XElement Body { get { return _Xml.Root.Element(X.w + "body"); } }

        /// <summary>
        /// A new empty document at filename; Save writes it.
        /// </summary>
        public static DocX Create(string filename)
        {
            var package = WordprocessingDocument.Create(filename, WordprocessingDocumentType.Document);
            package.AddMainDocumentPart();
            var xml = new XDocument(new XElement(X.w + "document",
                new XAttribute(XNamespace.Xmlns + "w", X.w), new XAttribute(XNamespace.Xmlns + "r", X.r),
                new XAttribute(XNamespace.Xmlns + "wp", X.wp), new XAttribute(XNamespace.Xmlns + "a", X.a),
                new XAttribute(XNamespace.Xmlns + "pic", X.pic), new XAttribute(XNamespace.Xmlns + "c", X.c),
                X.W("body", X.W("sectPr",
                    X.W("pgSz", new XAttribute(X.w + "w", 12240), new XAttribute(X.w + "h", 15840)),
                    X.W("pgMar", new XAttribute(X.w + "top", 1440), new XAttribute(X.w + "right", 1440), new XAttribute(X.w + "bottom", 1440),
                        new XAttribute(X.w + "left", 1440), new XAttribute(X.w + "header", 720), new XAttribute(X.w + "footer", 720), new XAttribute(X.w + "gutter", 0))))));
            return new DocX(package, xml);
        }

        /// <summary>
        /// Opens the document at filename for change; Save writes it back.
        /// </summary>
        public static DocX Load(string filename)
        {
            var package = WordprocessingDocument.Open(filename, true);
            using (var s = package.MainDocumentPart.GetStream(FileMode.Open, FileAccess.Read))
                return new DocX(package, XDocument.Load(s));
        }

        public void Save()
        {
            Write(_Main, _Xml);
            if (_Numbering != null)
                Write(_Main.NumberingDefinitionsPart ?? _Main.AddNewPart<NumberingDefinitionsPart>(), _Numbering);
            _Package.Save();
        }

        public void Dispose()
        {
            _Package.Dispose();
        }

        private static void Write(OpenXmlPart part, XDocument xml)
        {
            using (var s = part.GetStream(FileMode.Create, FileAccess.Write))
                xml.Save(s);
        }

        /// <summary>
        /// Adds the block at the end of the body, before its section properties.
        /// </summary>
        private void InsertBlock(XElement block)
        {
            var sectPr = Body.Elements(X.w + "sectPr").LastOrDefault();
            if (sectPr != null)
                sectPr.AddBeforeSelf(block);
            else
                Body.Add(block);
        }

        public List<Table> Tables
        {
            get { return Body.Descendants(X.w + "tbl").Select(t => new Table(this, t)).ToList(); }
        }

        public Paragraph InsertParagraph()
        {
            var p = X.W("p");
            InsertBlock(p);
            return new Paragraph(this, p);
        }

        public Paragraph InsertParagraph(string text, bool trackChanges, Formatting formatting)
        {
            var p = InsertParagraph().Append(text);
            if (formatting != null && formatting.Size != null)
                p.FontSize(formatting.Size.Value);
            return p;
        }

        /// <summary>
        /// A table of rows x columns of empty cells, not yet in the document (InsertTable puts it there).
        /// </summary>
        public Table AddTable(int rowCount, int columnCount)
        {
            int width = 9360 / Math.Max(columnCount, 1);
            var borders = X.W("tblBorders", X.TcBorders.Concat(new[] { "insideH", "insideV" })
                .Select(b => X.W(b, X.Val("single"), new XAttribute(X.w + "sz", 4), new XAttribute(X.w + "space", 0), new XAttribute(X.w + "color", "auto"))));
            var tbl = X.W("tbl",
                X.W("tblPr", X.W("tblW", new XAttribute(X.w + "w", 0), new XAttribute(X.w + "type", "auto")), borders, X.W("tblLook", X.Val("04A0"))),
                X.W("tblGrid", Enumerable.Range(0, columnCount).Select(i => X.W("gridCol", new XAttribute(X.w + "w", width)))));
            var table = new Table(this, tbl);
            for (int i = 0; i < rowCount; i++)
                table.InsertRow();
            return table;
        }

        public void InsertTable(Table t)
        {
            InsertBlock(t.Xml);
        }

        /// <summary>
        /// A link to uri showing text; Paragraph.AppendHyperlink puts it in a paragraph.
        /// </summary>
        public Hyperlink AddHyperlink(string text, Uri uri)
        {
            var rel = _Main.AddHyperlinkRelationship(uri, true);
            var run = X.W("r", X.W("rPr", X.W("color", X.Val("0000FF")), X.W("u", X.Val("single"))),
                X.W("t", new XAttribute(XNamespace.Xml + "space", "preserve"), text ?? ""));
            return new Hyperlink(X.W("hyperlink", new XAttribute(X.r + "id", rel.Id), new XAttribute(X.w + "history", 1), run));
        }

        /// <summary>
        /// A new list with its own numbering; its items are added by AddListItem and put in the document by InsertList.
        /// </summary>
        public List AddList(string listText, int level, ListItemType listType)
        {
            if (_Numbering == null)
                _Numbering = new XDocument(X.W("numbering", new XAttribute(XNamespace.Xmlns + "w", X.w)));
            var root = _Numbering.Root;
            int abstractId = root.Elements(X.w + "abstractNum").Select(e => (int)e.Attribute(X.w + "abstractNumId")).DefaultIfEmpty(-1).Max() + 1;
            int numId = root.Elements(X.w + "num").Select(e => (int)e.Attribute(X.w + "numId")).DefaultIfEmpty(0).Max() + 1;
            var abstractNum = X.W("abstractNum", new XAttribute(X.w + "abstractNumId", abstractId), X.W("multiLevelType", X.Val("hybridMultilevel")),
                X.W("lvl", new XAttribute(X.w + "ilvl", level), X.W("start", X.Val(1)), X.W("numFmt", X.Val("bullet")), X.W("lvlText", X.Val("\u2022")),
                    X.W("lvlJc", X.Val("left")), X.W("pPr", X.W("ind", new XAttribute(X.w + "left", 720 * (level + 1)), new XAttribute(X.w + "hanging", 360)))));
            var lastAbstract = root.Elements(X.w + "abstractNum").LastOrDefault();
            if (lastAbstract != null)
                lastAbstract.AddAfterSelf(abstractNum);
            else
                root.AddFirst(abstractNum);
            root.Add(X.W("num", new XAttribute(X.w + "numId", numId), X.W("abstractNumId", X.Val(abstractId))));
            var list = new List(numId);
            if (listText != null)
                AddListItem(list, listText, level, listType);
            return list;
        }

        public List AddListItem(List list, string listText, int level, ListItemType listType)
        {
            var p = X.W("p", X.W("pPr", X.W("numPr", X.W("ilvl", X.Val(level)), X.W("numId", X.Val(list.NumId)))));
            if (!string.IsNullOrEmpty(listText))
                p.Add(X.Runs(listText));
            list.Items.Add(new Paragraph(this, p));
            return list;
        }

        public void InsertList(List list)
        {
            foreach (var item in list.Items)
                InsertBlock(item.Xml);
        }

        /// <summary>
        /// Saves the chart as a chart part of the document and puts it in a new paragraph at the end.
        /// </summary>
        public void InsertChart(Chart chart)
        {
            var part = _Main.AddNewPart<ChartPart>();
            Write(part, chart.Xml);
            var graphic = new XElement(X.a + "graphicData", new XAttribute("uri", X.c.NamespaceName), new XElement(X.c + "chart", new XAttribute(X.r + "id", _Main.GetIdOfPart(part))));
            InsertParagraph().Xml.Add(Drawing(5486400, 3200400, "Chart", graphic));
        }

        /// <summary>
        /// Adds the image (PNG) as a part of the document; Image.CreatePicture shows it.
        /// </summary>
        public Image AddImage(Stream stream)
        {
            var part = _Main.AddImagePart(ImagePartType.Png);
            var bytes = new MemoryStream();
            stream.CopyTo(bytes);
            bytes.Position = 0;
            part.FeedData(bytes);
            var b = bytes.ToArray();
            // the PNG header (IHDR) holds width and height as big-endian numbers at bytes 16 and 20
            Func<int, int> be = i => b.Length >= i + 4 ? (b[i] << 24) | (b[i + 1] << 16) | (b[i + 2] << 8) | b[i + 3] : 0;
            return new Image(this, _Main.GetIdOfPart(part), be(16), be(20));
        }

        /// <summary>
        /// A run holding an inline drawing of cx by cy EMU with the given graphic data.
        /// </summary>
        internal XElement Drawing(long cx, long cy, string name, XElement graphicData)
        {
            int id = ++_DrawingId;
            return X.W("r", X.W("drawing", new XElement(X.wp + "inline",
                new XElement(X.wp + "extent", new XAttribute("cx", cx), new XAttribute("cy", cy)),
                new XElement(X.wp + "effectExtent", new XAttribute("l", 0), new XAttribute("t", 0), new XAttribute("r", 0), new XAttribute("b", 0)),
                new XElement(X.wp + "docPr", new XAttribute("id", id), new XAttribute("name", name + " " + id)),
                new XElement(X.a + "graphic", graphicData))));
        }
    }

    public class Paragraph
    {
        private readonly DocX _Doc;
        // what the last Append added: the runs that Bold, Italic, FontSize and UnderlineStyle change
        private List<XElement> _Runs;

        internal Paragraph(DocX doc, XElement xml)
        {
            _Doc = doc;
            Xml = xml;
            _Runs = xml.Elements(X.w + "r").ToList();
        }

        public XElement Xml { get; private set; }

        public Paragraph Append(string text)
        {
            _Runs = X.Runs(text).ToList();
            Xml.Add(_Runs);
            return this;
        }

        public Paragraph AppendHyperlink(Hyperlink h)
        {
            Xml.Add(h.Xml);
            _Runs = h.Xml.Elements(X.w + "r").ToList();
            return this;
        }

        private Paragraph RunProperty(string name, params object[] content)
        {
            foreach (var run in _Runs)
            {
                var e = X.Prop(X.Pr(run, "rPr"), X.RPr, name);
                e.RemoveAttributes();
                e.Add(content);
            }
            return this;
        }

        public Paragraph Bold() { return RunProperty("b"); }

        public Paragraph Italic() { return RunProperty("i"); }

        public Paragraph UnderlineStyle(UnderlineStyle underlineStyle) { return RunProperty("u", X.Val("single")); }

        public Paragraph FontSize(double fontSize)
        {
            // half-points
            RunProperty("sz", X.Val((int)(fontSize * 2)));
            return RunProperty("szCs", X.Val((int)(fontSize * 2)));
        }

        private XElement ParagraphProperty(string name)
        {
            return X.Prop(X.Pr(Xml, "pPr"), X.PPr, name);
        }

        /// <summary>
        /// Space above the paragraph, in points.
        /// </summary>
        public float LineSpacingBefore
        {
            set { ParagraphProperty("spacing").SetAttributeValue(X.w + "before", (int)(value * 20)); }
        }

        public Alignment Alignment
        {
            set { ParagraphProperty("jc").SetAttributeValue(X.w + "val", value.ToString()); }
        }

        public Paragraph KeepWithNext(bool keepWithNext) { return Keep("keepNext", keepWithNext); }

        public Paragraph KeepLinesTogether(bool keepTogether) { return Keep("keepLines", keepTogether); }

        private Paragraph Keep(string name, bool on)
        {
            if (on)
                ParagraphProperty(name);
            else if (Xml.Element(X.w + "pPr") != null)
                Xml.Element(X.w + "pPr").Elements(X.w + name).Remove();
            return this;
        }

        public void Remove(bool trackChanges)
        {
            Xml.Remove();
        }
    }

    public class Hyperlink
    {
        internal Hyperlink(XElement xml) { Xml = xml; }

        public XElement Xml { get; private set; }
    }

    public class List
    {
        internal List(int numId)
        {
            NumId = numId;
            Items = new List<Paragraph>();
        }

        internal int NumId { get; private set; }

        public List<Paragraph> Items { get; private set; }
    }

    public class Table
    {
        private readonly DocX _Doc;

        internal Table(DocX doc, XElement xml)
        {
            _Doc = doc;
            Xml = xml;
        }

        public XElement Xml { get; private set; }

        public string TableDescription
        {
            get
            {
                var description = Xml.Elements(X.w + "tblPr").Elements(X.w + "tblDescription").FirstOrDefault();
                return description == null ? null : (string)description.Attribute(X.w + "val");
            }
        }

        public int ColumnCount
        {
            get { return Xml.Elements(X.w + "tblGrid").Elements(X.w + "gridCol").Count(); }
        }

        public List<Row> Rows
        {
            get { return Xml.Elements(X.w + "tr").Select(tr => new Row(_Doc, tr)).ToList(); }
        }

        /// <summary>
        /// Adds a row of empty cells, one to each grid column, at the end.
        /// </summary>
        public Row InsertRow()
        {
            var tr = X.W("tr", Xml.Elements(X.w + "tblGrid").Elements(X.w + "gridCol").Select(col =>
                X.W("tc", X.W("tcPr", X.W("tcW", new XAttribute(X.w + "w", (string)col.Attribute(X.w + "w") ?? "0"), new XAttribute(X.w + "type", "dxa"))), X.W("p"))));
            Xml.Add(tr);
            return new Row(_Doc, tr);
        }
    }

    public class Row
    {
        private readonly DocX _Doc;

        internal Row(DocX doc, XElement xml)
        {
            _Doc = doc;
            Xml = xml;
        }

        public XElement Xml { get; private set; }

        public List<Cell> Cells
        {
            get { return Xml.Elements(X.w + "tc").Select(tc => new Cell(_Doc, tc)).ToList(); }
        }

        /// <summary>
        /// Merges cells startIndex to endIndex into the first: their paragraphs move into it and it spans their columns.
        /// </summary>
        public void MergeCells(int startIndex, int endIndex)
        {
            var cells = Cells;
            if (startIndex < 0 || endIndex <= startIndex || endIndex >= cells.Count)
                return;
            int span = 0;
            for (int i = startIndex; i <= endIndex; i++)
            {
                var gridSpan = cells[i].Xml.Elements(X.w + "tcPr").Elements(X.w + "gridSpan").FirstOrDefault();
                span += gridSpan == null ? 1 : (int)gridSpan.Attribute(X.w + "val");
                if (i > startIndex)
                {
                    cells[startIndex].Xml.Add(cells[i].Xml.Elements(X.w + "p"));
                    cells[i].Xml.Remove();
                }
            }
            X.Prop(X.Pr(cells[startIndex].Xml, "tcPr"), X.TcPr, "gridSpan").SetAttributeValue(X.w + "val", span);
        }

        public bool BreakAcrossPages
        {
            set
            {
                var trPr = X.Pr(Xml, "trPr");
                trPr.Elements(X.w + "cantSplit").Remove();
                if (!value)
                    trPr.Add(X.W("cantSplit"));
            }
        }
    }

    public class Cell
    {
        private readonly DocX _Doc;

        internal Cell(DocX doc, XElement xml)
        {
            _Doc = doc;
            Xml = xml;
        }

        public XElement Xml { get; private set; }

        public List<Paragraph> Paragraphs
        {
            get { return Xml.Elements(X.w + "p").Select(p => new Paragraph(_Doc, p)).ToList(); }
        }

        public bool RemoveParagraphAt(int index)
        {
            var p = Xml.Descendants(X.w + "p").ElementAtOrDefault(index);
            if (p == null)
                return false;
            p.Remove();
            return true;
        }

        public System.Drawing.Color FillColor
        {
            set
            {
                var shd = X.Prop(X.Pr(Xml, "tcPr"), X.TcPr, "shd");
                shd.SetAttributeValue(X.w + "val", "clear");
                shd.SetAttributeValue(X.w + "color", "auto");
                shd.SetAttributeValue(X.w + "fill", string.Format("{0:X2}{1:X2}{2:X2}", value.R, value.G, value.B));
            }
        }

        public void SetBorder(TableCellBorderType borderType, Border border)
        {
            var tcBorders = X.Prop(X.Pr(Xml, "tcPr"), X.TcPr, "tcBorders");
            var e = X.Prop(tcBorders, X.TcBorders, borderType.ToString().ToLowerInvariant());
            e.RemoveAttributes();
            // Tcbs_single -> single; size one is 2 eighths of a point
            e.Add(X.Val(border.Tcbs.ToString().Substring(5)), new XAttribute(X.w + "sz", 2), new XAttribute(X.w + "space", 0), new XAttribute(X.w + "color", "auto"));
        }
    }

    public class Image
    {
        private readonly DocX _Doc;
        private readonly string _Id;
        private readonly int _Width, _Height;

        internal Image(DocX doc, string id, int width, int height)
        {
            _Doc = doc;
            _Id = id;
            _Width = width;
            _Height = height;
        }

        /// <summary>
        /// A run showing the image at its own size (Picture.Width and Height change it).
        /// </summary>
        public Picture CreatePicture()
        {
            var pic = new XElement(X.pic + "pic",
                new XElement(X.pic + "nvPicPr", new XElement(X.pic + "cNvPr", new XAttribute("id", 0), new XAttribute("name", _Id)), new XElement(X.pic + "cNvPicPr")),
                new XElement(X.pic + "blipFill", new XElement(X.a + "blip", new XAttribute(X.r + "embed", _Id)), new XElement(X.a + "stretch", new XElement(X.a + "fillRect"))),
                new XElement(X.pic + "spPr", new XElement(X.a + "xfrm", new XElement(X.a + "off", new XAttribute("x", 0), new XAttribute("y", 0)),
                    new XElement(X.a + "ext", new XAttribute("cx", 0), new XAttribute("cy", 0))), new XElement(X.a + "prstGeom", new XAttribute("prst", "rect"))));
            var picture = new Picture(_Doc.Drawing(0, 0, "Picture", new XElement(X.a + "graphicData", new XAttribute("uri", X.pic.NamespaceName), pic)));
            picture.Width = _Width;
            picture.Height = _Height;
            return picture;
        }
    }

    public class Picture
    {
        internal Picture(XElement xml) { Xml = xml; }

        public XElement Xml { get; private set; }

        // pixels at 96 dpi, 9525 EMU each
        public int Width { set { SetExtent("cx", value); } }

        public int Height { set { SetExtent("cy", value); } }

        private void SetExtent(string name, int pixels)
        {
            foreach (var ext in Xml.Descendants().Where(e => e.Name == X.wp + "extent" || e.Name == X.a + "ext"))
                ext.SetAttributeValue(name, pixels * 9525L);
        }
    }

    public class ChartLegend
    {
        internal ChartLegend(XElement xml) { Xml = xml; }

        internal XElement Xml { get; private set; }

        public ChartLegendPosition Position
        {
            set { Xml.Element(X.c + "legendPos").SetAttributeValue("val", value == ChartLegendPosition.Bottom ? "b" : "r"); }
        }
    }

    /// <summary>
    /// A chart (chartSpace XML) whose series carry their values as literals.
    /// </summary>
    public abstract class Chart
    {
        protected Chart(XElement chartElement)
        {
            ChartElement = chartElement;
            Xml = new XDocument(new XElement(X.c + "chartSpace",
                new XAttribute(XNamespace.Xmlns + "c", X.c), new XAttribute(XNamespace.Xmlns + "a", X.a), new XAttribute(XNamespace.Xmlns + "r", X.r),
                new XElement(X.c + "roundedCorners", new XAttribute("val", 0)),
                new XElement(X.c + "chart", new XElement(X.c + "autoTitleDeleted", new XAttribute("val", 0)),
                    new XElement(X.c + "plotArea", new XElement(X.c + "layout"), chartElement, Axes()),
                    new XElement(X.c + "plotVisOnly", new XAttribute("val", 1)))));
        }

        protected XElement ChartElement { get; private set; }

        protected virtual IEnumerable<XElement> Axes() { return new XElement[0]; }

        public XDocument Xml { get; private set; }

        public ChartLegend Legend { get; private set; }

        public void AddSeries(Series series)
        {
            var ser = ChartElement.Elements(X.c + "ser").ToList();
            series.Xml.AddFirst(new XElement(X.c + "idx", new XAttribute("val", ser.Count)), new XElement(X.c + "order", new XAttribute("val", ser.Count)));
            (ser.LastOrDefault() ?? ChartElement.Element(X.c + "varyColors")).AddAfterSelf(series.Xml);
        }

        public void AddLegend(ChartLegendPosition position, bool overlay)
        {
            Legend = new ChartLegend(new XElement(X.c + "legend", new XElement(X.c + "legendPos", new XAttribute("val", "r")), new XElement(X.c + "overlay", new XAttribute("val", overlay ? 1 : 0))));
            Legend.Position = position;
            Xml.Root.Element(X.c + "chart").Element(X.c + "plotArea").AddAfterSelf(Legend.Xml);
        }

        /// <summary>
        /// A 3D chart: pieChart becomes pie3DChart, with a view3D before the plot area.
        /// </summary>
        public bool View3D
        {
            set
            {
                if (value && !ChartElement.Name.LocalName.Contains("3D"))
                {
                    ChartElement.Name = X.c + ChartElement.Name.LocalName.Replace("Chart", "3DChart");
                    Xml.Root.Element(X.c + "chart").Element(X.c + "plotArea").AddBeforeSelf(new XElement(X.c + "view3D",
                        new XElement(X.c + "rotX", new XAttribute("val", 30)), new XElement(X.c + "rotY", new XAttribute("val", 0)), new XElement(X.c + "rAngAx", new XAttribute("val", 0))));
                }
            }
        }
    }

    public class PieChart : Chart
    {
        public PieChart() : base(new XElement(X.c + "pieChart", new XElement(X.c + "varyColors", new XAttribute("val", 1)))) { }
    }

    public class BarChart : Chart
    {
        public BarChart() : base(new XElement(X.c + "barChart",
            new XElement(X.c + "barDir", new XAttribute("val", "col")), new XElement(X.c + "grouping", new XAttribute("val", "clustered")),
            new XElement(X.c + "varyColors", new XAttribute("val", 0)), new XElement(X.c + "gapWidth", new XAttribute("val", 150)),
            new XElement(X.c + "axId", new XAttribute("val", 1)), new XElement(X.c + "axId", new XAttribute("val", 2)))) { }

        // the category axis (1) at the bottom and the value axis (2) on the left, crossing each other
        protected override IEnumerable<XElement> Axes()
        {
            foreach (var ax in new[] { new { Name = "catAx", Id = 1, Pos = "b", Cross = 2 }, new { Name = "valAx", Id = 2, Pos = "l", Cross = 1 } })
                yield return new XElement(X.c + ax.Name, new XElement(X.c + "axId", new XAttribute("val", ax.Id)),
                    new XElement(X.c + "scaling", new XElement(X.c + "orientation", new XAttribute("val", "minMax"))),
                    new XElement(X.c + "delete", new XAttribute("val", 0)), new XElement(X.c + "axPos", new XAttribute("val", ax.Pos)),
                    new XElement(X.c + "crossAx", new XAttribute("val", ax.Cross)));
        }

        public BarGrouping BarGrouping
        {
            set { ChartElement.Element(X.c + "grouping").SetAttributeValue("val", "standard"); }
        }

        public BarDirection BarDirection
        {
            set { ChartElement.Element(X.c + "barDir").SetAttributeValue("val", "bar"); }
        }
    }

    public class Series
    {
        public Series(string name)
        {
            Xml = new XElement(X.c + "ser", new XElement(X.c + "tx", new XElement(X.c + "v", name)));
        }

        internal XElement Xml { get; private set; }

        /// <summary>
        /// The categories and values, written with the current culture.
        /// </summary>
        public void Bind(ICollection categories, ICollection values)
        {
            Func<string, ICollection, XElement[]> points = (format, items) =>
            {
                var list = new List<XElement>();
                if (format != null)
                    list.Add(new XElement(X.c + "formatCode", format));
                list.Add(new XElement(X.c + "ptCount", new XAttribute("val", items.Count)));
                int i = 0;
                foreach (var item in items)
                    list.Add(new XElement(X.c + "pt", new XAttribute("idx", i++), new XElement(X.c + "v", Convert.ToString(item))));
                return list.ToArray();
            };
            Xml.Elements(X.c + "cat").Remove();
            Xml.Elements(X.c + "val").Remove();
            Xml.Add(new XElement(X.c + "cat", new XElement(X.c + "strLit", points(null, categories))),
                new XElement(X.c + "val", new XElement(X.c + "numLit", points("General", values))));
        }
    }
}

/*
 * Extension and helper methods that edit the WordprocessingML and DrawingML XML behind DocX
 * objects, and parts inside a .docx package. They cover paragraph borders, hyperlink anchors,
 * table autofit, a floating logo picture, chart titles, heading and TOC styles, and list
 * numbering. Every lookup goes through the private Find helpers, which match only direct children
 * by local name, so the namespace prefix used in the XML does not matter. New elements and
 * attributes are built with CreateElement and GetName from the fixed prefix table at the end. The
 * style and numbering methods change an XElement in memory only; ReadPackedXmlFile and
 * ReplacePackedXmlFile load XML from a package part and store it back.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.IO;
using System.IO.Packaging;
using System.Xml;
using System.Xml.Linq;
using Novacode;

namespace Alvovio.Diag.Ui.Net4
{
    internal static class WordDocExt
    {
        /// <summary>
        /// Appends a w:pBdr holding a single-line top border (sz 4, space 1, automatic color) to
        /// the paragraph's first direct pPr child. A paragraph without pPr is left unchanged, and
        /// each call adds another pBdr rather than replacing one.
        /// </summary>
        public static void AddTopBorder(this Paragraph paragraph)
        {
            var pPr = paragraph.Xml.FindElement("pPr");

            if (pPr != null)
            {
                // create a <w:top> element:
                var top = CreateElement("top", "w");
                top.SetAttributeValue(GetName("val", "w"), "single");
                top.SetAttributeValue(GetName("sz", "w"), 4);
                top.SetAttributeValue(GetName("space", "w"), 1);
                top.SetAttributeValue(GetName("color", "w"), "auto");

                // create a <w:pBdr> element and add the <w:top> element to it:
                var pBdr = CreateElement("pBdr", "w");
                pBdr.Add(top);

                // add the <w:pBdr> element to the <w:pPr> element
                pPr.Add(pBdr);
            }
        }

        public static void RemoveHeaderFooter(this Section section)
        {
            // For unknown reasons, DocX v1.6 has no support for this. There is a PR on github
            // addressing it (dated 2017.05.02) https://github.com/xceedsoftware/DocX/pull/289
            // but it never got merged upstream.
        }

        /// <summary>
        /// Makes the hyperlink point to a bookmark in the same document. The id attribute is
        /// removed in whatever namespace it has, then w:anchor names the bookmark and w:tooltip
        /// gives the hover text; a null Xml makes the call do nothing.
        /// </summary>
        public static void SetBookmark(this Hyperlink hyperlink, string bookmark_id, string tooltip)
        {
            // Hacking at DocX v1.6 rev 24340e26db9c: the code only sets the bookmark ID, and it sets
            // it using XML attribute "id", which is wrong. The right one is "anchor".
            var xml = hyperlink.Xml;
            if (xml != null)
            {
                xml.RemoveAttribute("id");
                xml.SetAttributeValue(GetName("anchor", "w"), bookmark_id);
                xml.SetAttributeValue(GetName("tooltip", "w"), tooltip);
            }
        }

        /// <summary>
        /// Sets the table-wide width (tblW) and each cell width (tcW) to 0 with type auto, so Word
        /// sizes the columns from their content. Each step visits direct children only: tblPr and
        /// tr under the table, tc under tr, tcPr under tc, and tcW under tcPr.
        /// </summary>
        public static void SetAutofit(this Table table)
        {
            // tblPr contains run properties for the table, overriding the cells
            foreach (var tblPr in table.Xml.FindElements("tblPr"))
            {
                // Set tblW value to zero and tag it as autofit
                foreach (var tblW in tblPr.FindElements("tblW"))
                {
                    tblW.SetAttributeValue(GetName("w", "w"), 0);
                    tblW.SetAttributeValue(GetName("type", "w"), "auto");
                }
            }

            // tr contains all the cells in a table row
            foreach (var tr in table.Xml.FindElements("tr"))
            {
                // tc contains all the paragraphs and run elements for a table cell
                foreach (var tc in tr.FindElements("tc"))
                {
                    // tcPr contains the run properties for the run containing the text
                    foreach (var tcPr in tc.FindElements("tcPr"))
                    {
                        // Set tcW value to zero and tag it as autofit
                        foreach (var tcW in tcPr.FindElements("tcW"))
                        {
                            tcW.SetAttributeValue(GetName("w", "w"), 0);
                            tcW.SetAttributeValue(GetName("type", "w"), "auto");
                        }
                        // Leaving after the first tcPr means any further tcPr in the same cell
                        // keeps its width.
                        break;  // there's only one
                    }
                }
            }
        }

        /// <summary>
        /// Loads the PNG embedded in the assembly that defines AppUi3, adds it to the document as
        /// an image and returns a picture of the given width. When the resource is not found it
        /// returns null, so callers must check before inserting.
        /// </summary>
        public static Picture CreateAlvovioLogoPicture(this DocX docx, int width)
        {
            var shared_ui = Assembly.GetAssembly(typeof(Alvovio.Diag.Ui.Net3.AppUi3));
            using (var stream = shared_ui.GetManifestResourceStream("Alvovio.Diag.Ui.Net3.Images.Alvovio481x129Black.png"))
            {
                if (stream != null)
                {
                    var image = docx.AddImage(stream);
                    var picture = image.CreatePicture();
                    picture.Width = width;
                    // keep the native 481x129 aspect ratio
                    picture.Height = width * 129 / 481;
                    return picture;
                }
            }
            return null;
        }

        /// <summary>
        /// Turns the picture's wp:inline drawing into a wp:anchor pinned at offset 0,0 from the
        /// page's top-left corner, with square text wrapping. It needs drawing and inline as direct
        /// children at each level; any other shape is left unchanged.
        /// </summary>
        public static void PositionTopLeftOfPage(this Picture pic)
        {
            var drawing = pic.Xml.FindElement("drawing");
            if (drawing != null)
            {
                var inline = drawing.FindElement("inline");
                if (inline != null)
                {
                    // turn the inline picture into a floating one anchored to the page
                    inline.Name = GetName("anchor", "wp");
                    // Sets a quarter-inch gap, converted by WordDoc.InToEMU, between the picture
                    // and the text on its left and right.
                    inline.SetAttributeValue(GetSimpleName("distL"), WordDoc.InToEMU(0.25));
                    inline.SetAttributeValue(GetSimpleName("distR"), WordDoc.InToEMU(0.25));
                    // simplePos set to 1 tells a consumer to take the position from the simplePos
                    // child at 0,0. The positionH and positionV offsets give the same page corner.
                    inline.SetAttributeValue(GetSimpleName("simplePos"), 1);
                    inline.SetAttributeValue(GetSimpleName("relativeHeight"), 0);
                    inline.SetAttributeValue(GetSimpleName("behindDoc"), 0);
                    inline.SetAttributeValue(GetSimpleName("locked"), 1);
                    inline.SetAttributeValue(GetSimpleName("layoutInCell"), 1);
                    inline.SetAttributeValue(GetSimpleName("allowOverlap"), 1);

                    // <wp:simplePos x="0" y="0"/>
                    var simple_pos = CreateElement("simplePos", "wp");
                    simple_pos.SetAttributeValue(GetSimpleName("x"), 0);
                    simple_pos.SetAttributeValue(GetSimpleName("y"), 0);

                    // <wp:positionH relativeFrom="page"><wp:posOffset>0</wp:posOffset></wp:positionH>
                    var position_h = CreateElement("positionH", "wp");
                    position_h.SetAttributeValue(GetSimpleName("relativeFrom"), "page");
                    var pos_offset = CreateElement("posOffset", "wp");
                    pos_offset.Add(0);
                    position_h.Add(pos_offset);

                    // <wp:positionV relativeFrom="page"><wp:posOffset>0</wp:posOffset></wp:positionV>
                    var position_v = CreateElement("positionV", "wp");
                    position_v.SetAttributeValue(GetSimpleName("relativeFrom"), "page");
                    pos_offset = CreateElement("posOffset", "wp");
                    pos_offset.Add(0);
                    position_v.Add(pos_offset);

                    // text wraps on the right of the picture
                    var wrap_square = CreateElement("wrapSquare", "wp");
                    wrap_square.SetAttributeValue(GetSimpleName("wrapText"), "right");
                    wrap_square.SetAttributeValue(GetSimpleName("distT"), 0);
                    wrap_square.SetAttributeValue(GetSimpleName("distB"), 0);
                    wrap_square.SetAttributeValue(GetSimpleName("distL"), WordDoc.InToEMU(0.25));
                    wrap_square.SetAttributeValue(GetSimpleName("distR"), WordDoc.InToEMU(0.25));

                    // AddFirst inserts at the front, so adding positionV, then positionH, then
                    // simplePos leaves them in the order simplePos, positionH, positionV, ahead of
                    // the existing children.
                    inline.AddFirst(position_v);
                    inline.AddFirst(position_h);
                    inline.AddFirst(simple_pos);

                    // the wrap element must follow <wp:effectExtent> when there is one
                    var effect_extent = inline.FindElement("effectExtent");
                    if (effect_extent != null)
                    {
                        effect_extent.AddAfterSelf(wrap_square);
                        return;
                    }
                    // Without an effectExtent, the wrap element goes to the very front, ahead of
                    // simplePos.
                    inline.AddFirst(wrap_square);
                }
            }
        }

        /// <summary>
        /// Adds a c:title holding a rich-text run with the given text as the first child of each
        /// direct chart child of the chart XML root. A chart that already has a title keeps it
        /// unchanged, so a second call does not rename it.
        /// </summary>
        public static void SetTitle(this Chart chart, string title)
        {
            var root = chart.Xml.Root;
            foreach (var chart_elem in root.FindElements("chart"))
            {
                var elem_title = chart_elem.FindElement("title");
                if (elem_title == null)
                {
                    var defrpr = CreateElement("defRPr", "a");  // necessary;
                    var pPr = CreateElement("pPr", "a");
                    pPr.Add(defrpr);

                    var t = CreateElement("t", "a");
                    t.Add(title);
                    var r = CreateElement("r", "a");
                    var rpr = CreateElement("rPr", "a");
                    r.Add(rpr);
                    r.Add(t);

                    var p = CreateElement("p", "a");
                    p.Add(pPr);
                    p.Add(r);

                    var body = CreateElement("bodyPr", "a");

                    var rich = CreateElement("rich", "c");   // namespace is chart because this is a chart.<title> not a drawing.
                    rich.Add(body);
                    rich.Add(p);

                    var tx = CreateElement("tx", "c");
                    tx.Add(rich);

                    var overlay = CreateElement("overlay", "c");
                    // The overlay val attribute has no namespace; 0 keeps the title from being
                    // drawn over the plot area.
                    overlay.SetAttributeValue("val", 0);

                    elem_title = CreateElement("title", "c");
                    elem_title.Add(tx);
                    elem_title.Add(overlay);

                    chart_elem.AddFirst(elem_title);
                }
            }
        }

        /// <summary>
        /// Finds the style whose styleId equals the given name among the direct children of styles
        /// and reworks its run properties. The first color and rFonts entries are removed so that
        /// inherited settings apply, and sz/szCs are set or created. Sizes are half-points in
        /// WordprocessingML, so the default 24 means 12 points. If the style or its rPr is missing,
        /// nothing changes.
        /// </summary>
        public static void AdjustHeadingStyle(XElement styles, string paragraph_style_name,
            int size = 24, bool bottom_border = false, bool italic = false)
        {
            var style_paragraph = styles.FindElement("style", "styleId", paragraph_style_name);
            if (style_paragraph != null)
            {
                var rPr = style_paragraph.FindElement("rPr");
                if (rPr != null)
                {
                    rPr.RemoveElement("color");
                    rPr.RemoveElement("rFonts");
                    rPr.SetOrCreateElementAttribute("sz", "val", size);
                    rPr.SetOrCreateElementAttribute("szCs", "val", size);
                    // Passing italic as false leaves any existing w:i untouched; this branch can
                    // only turn italics on.
                    if (italic)
                    {
                        rPr.SetOrCreateElementAttribute("i", "val", "true");
                    }
                    // The border goes into the style's pPr, so every paragraph using the style
                    // gets a single bottom rule. A style without pPr gets no border, and repeated
                    // calls append further pBdr elements.
                    if (bottom_border)
                    {
                        var pPr = style_paragraph.FindElement("pPr");
                        if (pPr != null)
                        {
                            // create a <w:bottom> element:
                            var bottom = CreateElement("bottom", "w");
                            bottom.SetAttributeValue(GetName("val", "w"), "single");
                            bottom.SetAttributeValue(GetName("sz", "w"), 4);
                            bottom.SetAttributeValue(GetName("space", "w"), 1);
                            bottom.SetAttributeValue(GetName("color", "w"), "auto");

                            // create a <w:pBdr> element and add the <w:bottom> element to it:
                            var pBdr = CreateElement("pBdr", "w");
                            pBdr.Add(bottom);

                            // add the <w:pBdr> element to the <w:pPr> element
                            pPr.Add(pBdr);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Walks TOC1, TOC2 and so on in order and stops at the first number with no matching
        /// style, so a gap in the numbering ends the loop. For level n, the hanging indent is
        /// 180*(n+1) twips and the left indent is 360*(n-1) plus that hanging indent.
        /// </summary>
        public static void AdjustTOCStyles(XElement styles)
        {
            for (var n = 0; ; )
            {
                n += 1;
                var h = 180 * (n + 1);  // hanging indent
                // For example, n=1 gives hanging 360 and left 360; n=2 gives 540 and 900; n=3
                // gives 720 and 1440.
                var l = 360 * (n - 1) + h;  // left indent
                var style = styles.FindElement("style", "styleId", "TOC" + n);
                if (style == null)
                {
                    break;  // ran out
                }
                var pPr = style.FindElement("pPr");
                if (pPr != null)
                {
                    // SetElementAttribute changes only an existing ind element; a style without
                    // one keeps its indent.
                    pPr.SetElementAttribute("ind", "left", l);
                    pPr.SetElementAttribute("ind", "hanging", h);
                    var spacing = pPr.FindElement("spacing");
                    if (spacing != null)
                    {
                        // All spacing attributes are dropped first, so only 60 twips before the
                        // paragraph remain and the other spacing values fall back to inherited
                        // ones.
                        spacing.RemoveAttributes();
                        spacing.SetAttributeValue(GetName("before", "w"), 60);
                    }
                }
            }
        }

        /// <summary>
        /// Rewrites each lvl of the abstractNum with the given abstractNumId as a decimal level
        /// whose label lists every parent number. Level k gets 360 + 180*k twips as both left and
        /// hanging indent. Children other than lvl are skipped and do not advance the counter.
        /// </summary>
        public static void SetDottedDecimalNumbering(XElement numbering, int abstract_id)
        {
            var abstract_num = numbering.FindElement("abstractNum", "abstractNumId", abstract_id.ToString());
            if (abstract_num != null)
            {
                var lvl_text = "%1";
                var dot = 1;

                // loop over .lvl elements in <abstractNum>
                foreach (var level_element in abstract_num.Elements())
                {
                    // Change the format to "decimal" to get a numbered list
                    // Change pPr/ind values for left margin to match text, adding 180 twips
                    // for each "dot" counter
                    if (level_element.Name.LocalName == "lvl")
                    {
                        // Level 1 gets 540 with text %1, level 2 gets 720 with %1.%2, and level 3
                        // gets 900 with %1.%2.%3.
                        var left_indent = 360 + 180 * dot;

                        level_element.SetElementAttribute("numFmt", "val", "decimal");
                        level_element.SetElementAttribute("lvlText", "val", lvl_text);

                        var pPr = level_element.FindElement("pPr");
                        if (pPr != null)
                        {
                            var ind = pPr.FindElement("ind");
                            // Only an existing ind is rewritten; removing its other attributes
                            // first leaves left and hanging as the only indent values.
                            if (ind != null)
                            {
                                ind.RemoveAttributes();
                                ind.SetAttributeValue(GetName("left", "w"), left_indent);
                                ind.SetAttributeValue(GetName("hanging", "w"), left_indent);
                            }
                        }
                        dot += 1;
                        lvl_text = lvl_text + ".%" + dot;
                    }
                }
            }
        }

        /// <summary>
        /// Follows the w:num with the given numId to the abstractNumId it refers to and passes that
        /// id to the string overload below. If any element or attribute along the way is missing,
        /// the call does nothing.
        /// </summary>
        public static void SetAppendixNumbering(XElement numbering, int numid)
        {
            var num = numbering.FindElement("num", "numId", numid.ToString());
            if (num != null)
            {
                var abstractNumId = num.FindElement("abstractNumId");
                if (abstractNumId != null)
                {
                    var abstractnumid = abstractNumId.GetAttributeValue("val");
                    if (abstractnumid != null)
                    {
                        // The argument is a string, so this call binds to the private extension
                        // overload, not back to this method.
                        numbering.SetAppendixNumbering(abstractnumid);
                    }
                }
            }
        }

        // Change the numbering to upper-case letters with the "Appendix_LT" label
        // in the current language, and give the list a distinct nsid.
        private static void SetAppendixNumbering(this XElement numbering, string abstractnumid)
        {
            var abstractNum = numbering.FindElement("abstractNum", "abstractNumId", abstractnumid.ToString());
            if (abstractNum != null)
            {
                // dot counts the lvl elements seen so far and sets both the depth of the label and
                // the indent.
                var dot = 1;

                // change appendix label in current UI language
                string appendix_lt = null;
                // The language database is opened only for this lookup and disposed right after
                // it. The translated label gets " %1" appended as the placeholder for the level's
                // letter.
                using(var dblang = Help.Globals.UserSdb.Current.Sdb.OpenDbLang())
                {
                    appendix_lt = Help.LtStringEx.Translate("Appendix_LT", dblang) + " %1";
                }

                // loop over .lvl elements in <abstractNum>
                foreach (var level_element in abstractNum.Elements())
                {
                    if (level_element.Name.LocalName == "nsid")
                    {
                        var val = level_element.FindAttribute("val");
                        if (val != null)
                        {
                            // the nsid is an 8-digit hex number; bump it by one
                            val.Value = ToHex32(FromHex32(val.Value) + 1);
                        }
                    }
                    // Change the format to "upperLetter" and set the label
                    // Change pPr/ind values for left margin to match text, adding 180 twips
                    // for each "dot" counter
                    //
                    if (level_element.Name.LocalName == "lvl")
                    {
                        // Level 1 gets 360 twips and level 2 gets 540. The label grows as in the
                        // decimal case: label %1, then label %1.%2.
                        var left_indent = 180 + 180 * dot;

                        level_element.SetElementAttribute("numFmt", "val", "upperLetter");
                        level_element.SetElementAttribute("lvlText", "val", appendix_lt);

                        var pPr = level_element.FindElement("pPr");
                        if (pPr != null)
                        {
                            var ind = pPr.FindElement("ind");
                            if (ind != null)
                            {
                                ind.RemoveAttributes();
                                ind.SetAttributeValue(GetName("left", "w"), left_indent);
                                ind.SetAttributeValue(GetName("hanging", "w"), left_indent);
                            }
                        }
                        dot += 1;
                        appendix_lt = appendix_lt + ".%" + dot;
                    }
                }
            }
        }

        /// <summary>
        /// Parses hex digits given without a 0x prefix; null, empty or invalid input yields 0
        /// instead of throwing.
        /// </summary>
        private static UInt32 FromHex32(string s)
        {
            UInt32 n;
            if (UInt32.TryParse(s, System.Globalization.NumberStyles.AllowHexSpecifier, null, out n))
            {
                return n;
            }
            return 0;
        }

        private static string ToHex32(UInt32 i)
        {
            // X8 pads to eight upper-case hex digits, so 32 becomes 00000020.
            return i.ToString("X8");
        }

        /// <summary>
        /// Copies one part of a .docx package to a new part name, keeping its content type and
        /// using maximum compression. The source part must exist and the destination must not, or
        /// the packaging API throws; the changes are written when the package is disposed.
        /// </summary>
        public static void CopyPackedFile(string docx_path, string packed_source_path, string packed_dest_path)
        {
            using (var package = Package.Open(docx_path, FileMode.Open, FileAccess.ReadWrite))
            {
                var source_part = package.GetPart(PackUriHelper.CreatePartUri(new Uri(packed_source_path, UriKind.Relative)));

                using (var input = source_part.GetStream(FileMode.Open, FileAccess.Read))
                {
                    var dest_part = package.CreatePart(PackUriHelper.CreatePartUri(new Uri(packed_dest_path, UriKind.Relative)), source_part.ContentType, CompressionOption.Maximum);
                    using (var output = dest_part.GetStream(FileMode.Open, FileAccess.Write))
                    {
                        input.CopyTo(output);
                    }
                }
            }
        }

        /// <summary>
        /// Loads one package part into an XDocument. DTDs are prohibited and no resolver is set, so
        /// no external entities are fetched, and a part containing a DOCTYPE makes loading throw.
        /// </summary>
        public static XDocument ReadPackedXmlFile(string docx_path, string packed_path)
        {
            using (var package = Package.Open(docx_path, FileMode.Open, FileAccess.ReadWrite))
            {
                var part = package.GetPart(PackUriHelper.CreatePartUri(new Uri(packed_path, UriKind.Relative)));

                using (var input = part.GetStream(FileMode.Open, FileAccess.Read))
                {
                    var settings = new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null };
                    using (var reader = XmlReader.Create(input, settings))
                    {
                        // Load reads the whole part before the using blocks close the stream and
                        // the package, so the returned document stays usable.
                        return XDocument.Load(reader);
                    }
                }
            }
        }

        public static void ReplacePackedXmlFile(string docx_path, string packed_path, XDocument new_content)
        {
            // There is no way to overwrite a part in place, so get it, record its content type,
            // delete it, then re-create and save it.
            using (var package = Package.Open(docx_path, FileMode.Open, FileAccess.ReadWrite))
            {
                var uri = PackUriHelper.CreatePartUri(new Uri(packed_path, UriKind.Relative));
                var part = package.GetPart(uri);
                var content_type = part.ContentType;

                package.DeletePart(uri);

                // Re-creating the part under the same URI keeps its name, so relationships
                // elsewhere that target it by that name still resolve; the compression is now
                // maximum whatever it was before.
                part = package.CreatePart(uri, content_type, CompressionOption.Maximum);

                using (var output = part.GetStream(FileMode.Open, FileAccess.Write))
                {
                    new_content.Save(output);
                }
            }
        }

        //
        // We also have to be able to read XML elements and attributes independent of XML namespaces:
        //
        private static XAttribute FindAttribute(this XElement element, string attribute_local_name)
        {
            // Returns the first attribute whose local name matches, whatever its namespace, so
            // w:val and an unqualified val both match "val"; returns null if none does.
            for (var attribute=element.FirstAttribute; attribute != null; attribute=attribute.NextAttribute)
            {
                if (attribute.Name.LocalName == attribute_local_name)
                {
                    return attribute;
                }
            }
            return null;
        }

        private static void RemoveAttribute(this XElement element, string attribute_local_name)
        {
            var attribute = element.FindAttribute(attribute_local_name);
            if(attribute!=null)
            {
                attribute.Remove();
            }
        }

        private static string GetAttributeValue(this XElement element, string attribute_local_name)
        {
            var attribute = element.FindAttribute(attribute_local_name);
            if(attribute!=null)
            {
                return attribute.Value;
            }
            return null;
        }

        /// <summary>
        /// Searches direct children only, and the first match by local name wins.
        /// </summary>
        private static XElement FindElement(this XElement parent_element, string element_local_name)
        {
            foreach (var element in parent_element.Elements())
            {
                if (element.Name.LocalName == element_local_name)
                {
                    return element;
                }
            }
            return null;
        }

        /// <summary>
        /// Yields each direct child with the given local name, in document order, ignoring
        /// namespaces.
        /// </summary>
        private static IEnumerable<XElement> FindElements(this XElement parent_element, string element_local_name)
        {
            foreach (var element in parent_element.Elements())
            {
                if (element.Name.LocalName == element_local_name)
                {
                    yield return element;
                }
            }
        }

        /// <summary>
        /// Returns the first direct child with the given local name that has an attribute, in any
        /// namespace, with the given local name and exactly that value (an ordinal, case-sensitive
        /// comparison).
        /// </summary>
        private static XElement FindElement(this XElement parent_element, string element_local_name, string attribute_name, string attribute_value)
        {
            foreach (var element in parent_element.Elements())
            {
                if (element.Name.LocalName == element_local_name)
                {
                    foreach (var attribute in element.Attributes())
                    {
                        if (attribute.Name.LocalName == attribute_name && attribute.Value == attribute_value)
                        {
                            return element;
                        }
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Removes only the first matching child and reports whether one was found.
        /// </summary>
        private static bool RemoveElement(this XElement parent_element, string element_local_name)
        {
            var element = parent_element.FindElement(element_local_name);
            if (element != null)
            {
                element.Remove();
                return true;
            }
            return false;
        }

        /// <summary>
        /// Sets the attribute on the first matching child, or else appends a new child in
        /// namespace_id that carries it. In both paths the attribute itself is placed in the w
        /// namespace.
        /// </summary>
        private static void SetOrCreateElementAttribute(this XElement parent_element,
                    string element_local_name, string attribute_name, object attribute_value,
                    string namespace_id="w")
        {
            if (!parent_element.SetElementAttribute(element_local_name, attribute_name, attribute_value))
            {
                var element = CreateElement(element_local_name, namespace_id);
                element.SetAttributeValue(GetName(attribute_name, "w"), attribute_value);
                parent_element.Add(element);
            }
        }

        /// <summary>
        /// Returns false and changes nothing when no such child exists; otherwise it sets the
        /// attribute in the w namespace and returns true.
        /// </summary>
        private static bool SetElementAttribute(this XElement parent_element, string element_local_name, string attribute_name, object attribute_value)
        {
            var element = parent_element.FindElement(element_local_name);
            if (element != null)
            {
                element.SetAttributeValue(GetName(attribute_name, "w"), attribute_value);
                return true;
            }
            return false;
        }

        private static XElement CreateElement(string element_name, string namespace_id="w")
        {
            return new XElement(GetName(element_name, namespace_id));
        }

        /// <summary>
        /// An unknown prefix makes the dictionary indexer throw KeyNotFoundException.
        /// </summary>
        private static XName GetName(string element_name, string namespace_id="w")
        {
            return XName.Get(element_name, xmlnamespace[namespace_id]);
        }

        // To refer to namespaces, use "a", "c", "w", and "wp": to get xmlns:a we just do GetName("element", "a")
        private static Dictionary<string, string> xmlnamespace = new Dictionary<string, string>
        {
            { "a", "http://schemas.openxmlformats.org/drawingml/2006/main" },
            { "c", "http://schemas.openxmlformats.org/drawingml/2006/chart" },
            { "w", "http://schemas.openxmlformats.org/wordprocessingml/2006/main" },
            { "wp", "http://schemas.openxmlformats.org/drawingml/2006/wordprocessingDrawing" },
        };

        private static XName GetSimpleName(string element_name)
        {
            // Used for element in drawings that are independent of namespace
            return XName.Get(element_name);    // no namespace
        }
    }
}

/*
 * Writes a minimal .xlsx package. A Workbook holds a list of Worksheet objects and one
 * SharedStrings table, and Save writes the package relationships, workbook.xml, its relationships,
 * one part per sheet, and the shared-strings part. A sheet's position sets its numbers: the n-th
 * sheet, counted from 1, becomes sheetn.xml, relationship rIdn and sheetId n, and the
 * shared-strings relationship takes the next number. SharedStrings gives each distinct string a
 * fixed zero-based index, and its sst element is built from that table only when Save runs.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Packaging;
using System.Xml;
using System.Xml.Linq;

namespace Alvovio.Diag.Ui.Net4.Xlsx
{
    public class SharedStrings
    {
        /// <summary>
        /// Returns the existing index for a string already registered, otherwise the next free one:
        /// Register("a") gives 0, Register("b") gives 1, and Register("a") again gives 0. A null
        /// string makes the dictionary throw.
        /// </summary>
        public int Register(string s)
        {
            int n;
            if (_Strings.TryGetValue(s, out n))
            {
                return n;
            }
            _Strings[s] = _NextId;
            _NextId++;
            return _NextId - 1;
        }

        /// <summary>
        /// Builds a new sst element on every read, holding all strings registered so far.
        /// </summary>
        public XElement Xml
        {
            get
            {
                return new SST(_Strings);
            }
        }

        private Dictionary<string, int> _Strings = new Dictionary<string, int>();
        /// <summary>
        /// The next index to hand out. Indexes run without gaps from 0, which SST relies on to
        /// place each string in an array slot.
        /// </summary>
        int _NextId;

        private class SST : XElement
        {
            public SST(Dictionary<string, int> dict)
                : base(XName.Get("sst", Workbook.Namespaces.Main))
            {
                // Both attributes get the number of distinct strings, since a repeated string is
                // stored only once.
                this.SetAttributeValue("count", dict.Count.ToString());
                this.SetAttributeValue("uniqueCount", dict.Count.ToString());

                var ordered = new string[dict.Count];

                foreach(var kvp in dict)
                {
                    // Putting each string at its index restores registration order, so the n-th si
                    // element matches the index that Register returned.
                    ordered[kvp.Value] = kvp.Key;
                }

                foreach(var s in ordered)
                {
                    Add(new SI(s));
                }
            }
        }

        private class SI : XElement
        {
            public SI(string s)
                : base(XName.Get("si", Workbook.Namespaces.Main),
                       new XElement(XName.Get("t", Workbook.Namespaces.Main), s))
            {
            }
        }
    }

    public class Workbook
    {
        public List<Worksheet> Sheets
        {
            get
            {
                return _Sheets;
            }
        }

        public SharedStrings Strings
        {
            get
            {
                return _Strings;
            }
        }

        /// <summary>
        /// FileMode.Create replaces any existing file at filepath. The package writes
        /// [Content_Types].xml itself from the content type given to each part, so that part is not
        /// saved here.
        /// </summary>
        public void Save(string filepath)
        {
            using (var package = Package.Open(filepath, FileMode.Create, FileAccess.ReadWrite))
            {
                SavePart(package, "_rels\\.rels", TopRelsXml, ContentTypes.PackageRels);
                SavePart(package, "xl\\workbook.xml", this.Xml, ContentTypes.Workbook);
                SavePart(package, "xl\\_rels\\workbook.xml.rels", WorkbookRelsXml, ContentTypes.PackageRels);

                // Sheet numbering starts at 1 and follows list order, as in WorkbookRelsXml and
                // WorkbookSheets, so sheetn.xml, rIdn and sheetId n all refer to the same sheet.
                var n = 1;
                foreach (var sheet in Sheets)
                {
                    SavePart(package, string.Concat(@"xl\worksheets\sheet", n, ".xml"), sheet.Xml, ContentTypes.Worksheet);
                    n++;
                }

                SavePart(package, @"xl\sharedStrings.xml", _Strings.Xml, ContentTypes.SharedStrings);
            }
        }

        /// <summary>
        /// Creates a new part, whose name must not already exist in the package, and writes the
        /// element to it as an XML document. The writer is disposed before the stream, so all
        /// output is flushed.
        /// </summary>
        private void SavePart(Package package, string packed_path, XElement xml, string content_type)
        {
            var sharedstrings_part = package.CreatePart(PackUriHelper.CreatePartUri(new Uri(packed_path, UriKind.Relative)), content_type, CompressionOption.Maximum);
            using (var output = sharedstrings_part.GetStream(FileMode.Open, FileAccess.Write))
            {
                using (var xmlw = XmlWriter.Create(output))
                {
                    var document = new XDocument(xml);
                    document.WriteTo(xmlw);
                }
            }
        }

        XElement Xml
        {
            get
            {
                return new WorkbookBook(Sheets);
            }
        }

        XElement TopRelsXml
        {
            get
            {
               // The only package-level relationship, rId1, points at xl/workbook.xml as the main
               // office document.
               return  new Relationships(
                    new Relationship(1, @"xl/workbook.xml",
                    @"http://schemas.openxmlformats.org/officeDocument/2006/relationships/officeDocument")
                    );
            }
        }

        XElement WorkbookRelsXml
        {
            get
            {
                var rels = new Relationships();

                int n = 1;
                foreach (var sheet in Sheets)
                {
                    rels.Add(new Relationship(n, string.Concat("worksheets/sheet", n, ".xml"), @"http://schemas.openxmlformats.org/officeDocument/2006/relationships/worksheet"));
                    n = n + 1;
                }

                // With two sheets, the sheets get rId1 and rId2 and the shared strings get rId3;
                // WorkbookSheet uses only the sheet numbers, so the ids never collide.
                rels.Add(new Relationship(n, @"sharedStrings.xml", @"http://schemas.openxmlformats.org/officeDocument/2006/relationships/sharedStrings"));

                return rels;
            }
        }

        private List<Worksheet> _Sheets = new List<Worksheet>();
        private SharedStrings _Strings = new SharedStrings();

        private class WorkbookBook : XElement
        {
            public WorkbookBook(IEnumerable<Worksheet> sheets)
                : base(XName.Get("workbook", Workbook.Namespaces.Main),
                       new XAttribute(XNamespace.Xmlns+"r", Workbook.Namespaces.DocRelationships),
                       new WorkbookSheets(sheets))
            {
            }


        }

        // A collection of <sheet> elements in the <sheets> element in workbook.xml
        private class WorkbookSheets : XElement
        {
            public WorkbookSheets(IEnumerable<Worksheet> sheets)
                : base(XName.Get("sheets", Workbook.Namespaces.Main))
            {
                // One set is shared by all sheets of the workbook, so each name is checked, in
                // lower case, against every earlier sheet.
                var taken_names = new Set<string>();

                int n = 1;
                foreach (var sheet in sheets)
                {
                    this.Add(new WorkbookSheet(n, sheet, taken_names));
                    n++;
                }
            }
        }

        private class WorkbookSheet : XElement
        {
            public WorkbookSheet(int n, Worksheet sheet, Set<string> taken_names)
                : base(XName.Get("sheet", Workbook.Namespaces.Main))
            {
                this.SetAttributeValue("name", ResolveConflict(sheet.Name, taken_names));
                this.SetAttributeValue("sheetId", n.ToString());
                // r:id links the sheet to the rIdn relationship that WorkbookRelsXml creates for
                // the same position.
                this.SetAttributeValue(XName.Get("id", Workbook.Namespaces.DocRelationships), "rId" + n);
            }

            string ResolveConflict(string name, Set<string> taken)
            {
                int n = 1;
                string tail = name;
                // Retries with the original name plus 1, 2 and so on until the lower-cased result
                // is free: sheets named Data, data and Data1 come out as Data, data1 and Data11.
                while (taken.Contains(name.ToLowerInvariant()))
                {
                    name = Combine(tail, n.ToString());
                    n = n + 1;
                }

                // The lower-cased form is stored, so later names clash regardless of case.
                taken.Add(name.ToLowerInvariant());

                return name;
            }

            string Combine(string base_name, string suffix)
            {
                // sheet names are limited to 31 characters
                if (base_name.Length + suffix.Length > 31)
                {
                    // For a 31-character base with suffix "1", the base is cut to 30 characters,
                    // so the result is exactly 31.
                    base_name = base_name.Substring(0, 31 - suffix.Length);
                }

                return base_name + suffix;
            }
        }

        // elements of [Content_Types].xml

        private class ContentTypesTypes : XElement
        {
            /// <summary>
            /// Root of a content-types document; a Default element maps a file extension, and an
            /// Override element a single part name, to a content type.
            /// </summary>
            public ContentTypesTypes(params object[] content)
                : base(XName.Get("Types", Namespaces.ContentTypes), content)
            {
            }
        }

        private class ContentTypesDefault : XElement
        {
            public ContentTypesDefault(string extension, string content_type)
                : base(XName.Get("Default", Namespaces.ContentTypes))
            {
                this.SetAttributeValue("Extension", extension);
                this.SetAttributeValue("ContentType", content_type);
            }
        }

        private class ContentTypesOverride : XElement
        {
            public ContentTypesOverride(string part_name, string content_type)
                : base(XName.Get("Override", Namespaces.ContentTypes))
            {
                this.SetAttributeValue("PartName", part_name);
                this.SetAttributeValue("ContentType", content_type);
            }
        }

        private class Relationships : XElement
        {
            public Relationships(params object[] content)
                : base(XName.Get("Relationships", Namespaces.Relationships), content)
            {
            }
        }

        private class Relationship : XElement
        {
            /// <summary>
            /// Id is "rId" followed by n, the same form that TopRelsXml and the r:id in
            /// WorkbookSheet use.
            /// </summary>
            public Relationship(int n, string target, string type)
                : base(XName.Get("Relationship", Namespaces.Relationships))
            {
                this.SetAttributeValue("Id", "rId" + n);
                this.SetAttributeValue("Type", type);
                this.SetAttributeValue("Target", target);
            }
        }

        /// <summary>
        /// Content types passed to CreatePart; PackageRels is used for both relationship parts.
        /// </summary>
        internal static class ContentTypes
        {
            public const string Xml = "application/xml";
            public const string PackageRels = "application/vnd.openxmlformats-package.relationships+xml";

            public const string SharedStrings = "application/vnd.openxmlformats-officedocument.spreadsheetml.sharedStrings+xml";
            public const string Workbook = "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet.main+xml";
            public const string Worksheet = "application/vnd.openxmlformats-officedocument.spreadsheetml.worksheet+xml";
        }

        internal static class Namespaces
        {
            public const string ContentTypes = @"http://schemas.openxmlformats.org/package/2006/content-types";
            public const string Relationships = @"http://schemas.openxmlformats.org/package/2006/relationships";
            public const string Main = @"http://schemas.openxmlformats.org/spreadsheetml/2006/main";
            public const string DocRelationships = @"http://schemas.openxmlformats.org/officeDocument/2006/relationships";
        }
    }
}

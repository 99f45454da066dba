/*
 * Base class for flow documents generated into a database table: a subclass builds its content in
 * CreateDoc, and static helpers find rows whose document is empty, create the subclass named in
 * each row's CreateClass, and run Create on it. Create parses the row's Xaml template into
 * FlowDocument, lets CreateDoc fill it, then stores the serialized XAML through Update, reporting
 * any exception to a window instead of throwing it. Convert turns a stored XAML value back into a
 * FlowDocument, and CreateSummary appends the blocks of several stored documents to a summary
 * template read from an embedded resource.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Text;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Markup;
using System.Xml;
using System.IO;
using Alvovio.Diag.Os;
using Alvovio.Help;
using Alvovio.Diag.Tables;

namespace Alvovio.Diag.Framework
{
    public abstract class FlowDoc3

    {

        public const string OsSummary = "OsSummary";

        /// <summary>
        /// Where a text is translated from: Resource is the program's own text (Local); LTString and
        /// Parent texts are translated as the document's.
        /// </summary>
        public enum LocalizeType { DoNotLocalize, Local, Sdb, LTString, Parent, Resource = Local, None = DoNotLocalize, LTFile = Sdb,
            Net4 = Local };
        /// <summary>
        /// Set from the template by CreateFlowDoc or directly by a subclass; CreateDoc
        /// implementations add blocks to it, so it must exist before they run.
        /// </summary>
        public FlowDocument FlowDocument { get; protected set; }

        public abstract void CreateDoc();

        /// <summary>
        /// Database row whose Xaml template seeds FlowDocument and which receives the finished
        /// document on Update.
        /// </summary>
        public Tables.FlowDoc FlowDocDb { get; protected set; }

        public Db Db { get; set; }
        protected FlowDoc3()

        {

        }

        protected FlowDoc3(FlowDocument flowDocument)

        {

            this.FlowDocument = flowDocument;

        }

        protected FlowDoc3(Tables.FlowDoc flowDocDb)

        {

            this.FlowDocDb = flowDocDb;

        }

        /**
         * Create the FlowDoc. When this routine is called the child routines will set
         * member variable to the correct values
         */

        public void Create(Db db, Tables.FlowDoc flowDoc)

        {

            // Both fields must be set first: CreateFlowDoc reads FlowDocDb.Xaml, and CreateDoc
            // implementations query through Db.
            this.Db = db;

            this.FlowDocDb = flowDoc;

            try

            {

                // The template must be parsed before CreateDoc so there is a FlowDocument to add
                // blocks to.
                CreateFlowDoc();

                CreateDoc();

                // Serializes the finished document back to XAML and stores it on the row; skipped
                // when either earlier step throws.
                FlowDocDb.Update(this.Db, XamlWriter.Save(FlowDocument));

            }

            catch (Exception ex)

            {

                // Errors from parsing, building or saving are shown in a window and go no further.
                ex.ReportTo(ReportException.To.Window);

            }

        }

        /**
         * Update the SDB with the FlowDoc data
         */
        public FlowDoc Write(Db db, string name, ObjectName source)
        {
            // Serializes the current FlowDocument into a new FlowDoc record with the given name
            // and source and writes it; FlowDocument must already be built.
            FlowDoc flowDoc = new FlowDoc(name, XamlWriter.Save(FlowDocument), source);
            flowDoc.Write(db);
            return flowDoc;
        }
        private void CreateFlowDoc()

        {

            // Throws if the Xaml is not valid XAML or its root is not a FlowDocument; Create
            // catches this.
            XmlReader reader = XmlReader.Create(new StringReader(FlowDocDb.Xaml));

            this.FlowDocument = (FlowDocument)XamlReader.Load(reader);

        }

        public static FlowDocument Convert(object value)

        {

            // Null input returns null with no parsing.
            if (value != null)
            {
                try
                {

                    // The value's text form is written into a memory stream, flushed and rewound
                    // to position 0 so XamlReader reads it from the start.
                    MemoryStream s = new MemoryStream();
                    StreamWriter writer = new StreamWriter(s);
                    writer.Write(value);
                    writer.Flush();
                    s.Position = 0;

                    // Any parse or cast failure is swallowed in the empty catch and falls through
                    // to the null return.
                    return (FlowDocument)XamlReader.Load(s);
                }
                catch (Exception)
                {
                }
            }


            return null;
        }



        public static void UpdateEmptyDocs(Db db)

        {

            // Selects only rows whose FlowDoc column is null, the documents not yet generated.
            SqlWhere where = new SqlWhere();

            where.And(SdFlowDocTbl.FlowDoc, SqlWhere.Operator.IsNull, string.Empty);

            List<Tables.FlowDoc> list = (List<Tables.FlowDoc>)Tables.FlowDoc.LookupList(db, where);

            foreach (Tables.FlowDoc flowDoc in list)

            {

                // A row whose CreateClass resolves to no FlowDoc3 type is skipped without error.
                FlowDoc3 flowDoc3 = CreateClass(flowDoc.CreateClass);

                if (flowDoc3 != null)
                {
                    flowDoc3.Create(db, flowDoc);
                }

            }

        }
        /**
         * Use this routine to update an empty doc. This routine will use the createClass to create the flow doc
         */

        public static void UpdateEmptyDoc(Db db, long rowId)

        {

            // Both public overloads, by row id and by name, feed the private overload below, which
            // does nothing if the lookup returns null.
            Tables.FlowDoc flowDoc = Tables.FlowDoc.Lookup(db, rowId);

            UpdateEmptyDoc(db, flowDoc);

        }

        public static void UpdateEmptyDoc(Db db, string name)
        {
            Tables.FlowDoc flowDoc = Tables.FlowDoc.Lookup(db, name);
            UpdateEmptyDoc(db, flowDoc);
        }

        private static void UpdateEmptyDoc(Db db, Tables.FlowDoc flowDoc)

        {

            if (flowDoc != null)

            {

                FlowDoc3 flowDoc3 = CreateClass(flowDoc.CreateClass);

                if (flowDoc3 != null)
                {
                    flowDoc3.Create(db, flowDoc);
                }

            }

        }

        /**
         * Create a class instance with a class name, like "SystemSummaryDoc"
         */
        private static FlowDoc3 CreateClass(string className)

        {
            // The name is tried as given first, so a namespaced or assembly-qualified name works;
            // a bare name is then retried in the Alvovio.Diag.Framework namespace.
            Type type = Type.GetType(className);

            if (type == null)
            {
                type = Type.GetType("Alvovio.Diag.Framework." + className);

                if (type == null)
                {
                    return null;
                }
            }

            // Activator needs a public parameterless constructor; a type that is not a FlowDoc3
            // gives null through the as cast.
            return Activator.CreateInstance(type) as FlowDoc3;

        }
        /**
         * Create the Summary docment from FlowDocs
         */

        public static FlowDocument CreateSummary(Db db, List<Tables.FlowDoc> flowDocList)

        {

            FlowDocument summaryDoc = null;

            try

            {
                // Reads the summary template from an embedded resource; any failure here returns
                // null before any source document is added.
                string xmlDoc = SdResource.GetString(Assembly.GetExecutingAssembly(),
                    "Alvovio.Diag.Framework.Docs.SummaryDoc.xaml");
                XmlReader xmlReader = XmlReader.Create(new StringReader(xmlDoc));
                summaryDoc = (FlowDocument)XamlReader.Load(xmlReader);
            }

            catch (Exception)

            {

                return null;

            }

            // Source documents are appended in list order; one that fails to convert is skipped
            // inside AddToSummaryDoc.
            foreach (Tables.FlowDoc flowDoc in flowDocList)

            {

                AddToSummaryDoc(summaryDoc, flowDoc);

            }

            return summaryDoc;

        }

        /**
         * The PsElement has a local enum for name spacing. Lookup the PsElement type and return the correct LocalizeName
         */
        internal static LocalizeType ConvertLocalizeType(PsElement.LocalizeType localize)
        {
            // Values other than the three matched here map to DoNotLocalize.
            switch (localize)
            {
                case PsElement.LocalizeType.DoNotLocalize:
                    return LocalizeType.DoNotLocalize;
                case PsElement.LocalizeType.Local:
                    return LocalizeType.Local;
                case PsElement.LocalizeType.Sdb:
                    return LocalizeType.Sdb;
                default:
                    return LocalizeType.DoNotLocalize;
            }

        }

        private static void AddToSummaryDoc(FlowDocument summaryDoc, Tables.FlowDoc sourceDoc)

        {

            try

            {

                // Convert gives null for unreadable XAML, so flowDoc.Blocks then throws and the
                // empty catch skips this source.
                FlowDocument flowDoc = Convert(sourceDoc.Doc);

                // Takes a snapshot of the source blocks as a list, then appends them all to the
                // summary's block collection in order.
                List<System.Windows.Documents.Block> list = new List<System.Windows.Documents.Block>((IEnumerable<System.Windows.Documents.Block>)flowDoc.Blocks);

                summaryDoc.Blocks.AddRange((IEnumerable)list);

            }

            catch (Exception)

            {

            }

        }



    }

}

/*
 * Builds a WPF flow document for one proactive service. The service is looked up by class name,
 * and each of its elements goes to a type-specific IFlowDocCreate handler chosen through a static
 * type map. The handlers append their blocks back through Add. PsStyles must be taken from the
 * service before any element is added, because the handlers read it to pick style names, which
 * GetStyle resolves against the dictionaries merged in the constructor. Every appended block
 * reports progress to the optional worker, and the finished document is written to the database
 * under the service's FlowDocName.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Documents;

using Alvovio.Diag.Framework;
using Alvovio.Help;
using Alvovio.Help.Factory;

namespace Alvovio.Diag.Ui.Net3
{
    /// <summary>
    /// ProactiveServiceFlowDoc.
    /// </summary>
    public class ProactiveServiceFlowDoc : FlowDoc3
    {
        private readonly BackgroundWorker _backgroundWorker;

        /// <summary>
        /// Gets the ps styles.
        /// </summary>
        /// <value>The ps styles.</value>
        public Alvovio.Diag.Framework.PsStyles PsStyles { get; protected set; }

        /// <summary>
        /// Pairs each element type with the handler type that renders it into the flow document.
        /// </summary>
        static readonly List<KeyValuePair<Type, Type>> _TypeMappings = new List<KeyValuePair<Type, Type>>
        {
            new KeyValuePair<Type, Type>(typeof(PsText), typeof(PsTextInFlowDoc)),
            new KeyValuePair<Type, Type>(typeof(PsTextHeader), typeof(PsTextHeaderInFlowDoc)),
            new KeyValuePair<Type, Type>(typeof(PsTextSubheader), typeof(PsTextSubheaderInFlowDoc)),
            new KeyValuePair<Type, Type>(typeof(PsSqlTable), typeof(PsSqlTableInFlowDoc)),
            new KeyValuePair<Type, Type>(typeof(PsTextTable), typeof(PsTextTableInFlowDoc))
        };

        static readonly TypeFactory _FlowDocCreateTypes = new TypeFactory(_TypeMappings);

        /// <summary>
        /// Initializes a new instance of the <see cref="ProactiveServiceFlowDoc"/> class.
        /// </summary>
        /// <param name="backgroundWorker">The background worker.</param>
        public ProactiveServiceFlowDoc(BackgroundWorker backgroundWorker) : base(new FlowDocument())
        {
            _backgroundWorker = backgroundWorker;

            base.FlowDocument.Resources = new ResourceDictionary();

            // GetStyle looks styles up in these two merged dictionaries, so a style name found in
            // neither resolves to null.
            base.FlowDocument.Resources.MergedDictionaries.Add(
                new ResourceDictionary { Source = new Uri("/SharedUi3;component/Resources/Dictionary.xaml", UriKind.Relative) });

            base.FlowDocument.Resources.MergedDictionaries.Add(
                new ResourceDictionary { Source = new Uri("/SharedUi3;component/Resources/ExpanderTemplates/ButtonExpander.xaml", UriKind.Relative) });
        }

        internal void Add(Block block, string styleName = null)
        {
            if (!string.IsNullOrEmpty(styleName))
                block.Style = GetStyle(styleName);

            base.FlowDocument.Blocks.Add(block);

            // Reports one step per appended block; a null worker skips this, and a worker without
            // WorkerReportsProgress would make ReportProgress throw InvalidOperationException.
            if(_backgroundWorker != null)
                _backgroundWorker.ReportProgress(1);
        }

        internal Style GetStyle(string styleName)
        {
            // The as cast yields null for a missing key or a resource that is not a Style, and Add
            // then assigns that null to the block.
            return base.FlowDocument.Resources[styleName] as Style;
        }

        void Add(PsElement psElement)
        {
            if (psElement.Type == PsElement.DocType.Child)
                return; //ignore child

            // The handler is chosen by the element's runtime type; a result that is not an
            // IFlowDocCreate is dropped without output.
            var psCreate = _FlowDocCreateTypes.ReturnMapped(psElement.GetType()) as IFlowDocCreate;

            if (psCreate == null)
                return;

            psCreate.Add(this, PsStyles, psElement);
        }

        /// <summary>
        /// Obsoleted try using CreateDoc(string) or CreateDoc(ProactiveService).
        /// </summary>
        /// <exception cref="NotSupportedException"/>
        [Obsolete("Use CreateDoc(string) or CreateDoc(ProactiveService)", true)]
        public override void CreateDoc()
        {
            // Marked obsolete as an error, so direct calls fail to compile; the throw only covers
            // calls made through a base-type reference.
            throw new NotSupportedException("Use CreateDoc(string) or CreateDoc(ProactiveService)");
        }

        /// <summary>
        /// Creates the doc.
        /// </summary>
        /// <param name="className">Name of the class.</param>
        public void CreateDoc(string className)
        {
            try
            {
                using (var db = Globals.UserSdb.Current.OpenDb())
                {
                    // An unknown class name ends the call with nothing rendered and nothing
                    // written.
                    var ps = ProactiveService.Lookup(db, className);
                    if (ps == null)
                        return;
                    
                    CreateDoc(ps);
                    // Runs even if rendering failed part-way, since CreateDoc(ProactiveService)
                    // logs its own exceptions instead of rethrowing them.
                    Write(db, ps.FlowDocName, new ObjectName(className));
                }
            }
            catch (Exception e)
            {
                // Lookup, rendering and write failures are logged and swallowed, so the caller
                // gets no error signal.
                e.ReportTo(ReportException.To.Log);
            }
        }

        /// <summary>
        /// Creates the doc.
        /// </summary>
        /// <param name="ps">ps.</param>
        void CreateDoc(ProactiveService ps)
        {
            if (ps == null)
                return;

            try
            {
                // Set before the loop because Add passes PsStyles to every handler.
                PsStyles = ps.PsStyles;

                foreach (var psElement in ps.PsElements)
                {
                    Add(psElement);
                }

            }
            catch (Exception e)
            {
                // An exception in one element stops the remaining ones; blocks already added stay
                // in the document.
                e.ReportTo(ReportException.To.Log);
            }
        }
    }
}

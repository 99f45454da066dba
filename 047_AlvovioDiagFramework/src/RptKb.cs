using System;
using System.ComponentModel;
using System.Linq;
using System.Text;

using Alvovio.Diag.Database.ProdScan;

namespace Alvovio.Diag.Framework
{
    /// <summary>
    /// Report link to a knowledge-base article: a translatable title, a launch Url that is built
    /// lazily from Source when not set, and a DestUrl used by grids, exports and clipboard.
    /// </summary>
    public class RptKb
    {
        /// <summary>The report sub guid a report passes for its own KB article (as the reports pass 0).</summary>
        public static class RptType
        {
            public const int Custom = 0;
        }

        #region Properties and Fields
        private LtString _Title;
        public string Title
        {
            get
            {
                return (_Title != null) ? _Title.Text : string.Empty;
            }
            set
            {
                _Title = new LtString(value);
            }
        }

        // url: primarily used to launch Web docs/CED,
        // and for exporting report via email (Title --> <a href="URL">Title</a>),
        private string _url;
        public string Url
        {
            get
            {
                // An empty Url with a Source set is rebuilt from the Source name and ReportSubGuid
                // on first read and then cached, and the link is marked as a CED link.
                if (String.IsNullOrEmpty(_url) && (Source != null))
                {
                    _url = CED.UrlForCedKb(CreateKbId(Source), ReportSubGuid);
                    IsCedUrl = true;
                }

                return _url;
            }

            set
            {
                _url = value;
            }
        }

        // mainly used for CSV exports
        // because with CED, we can collapse multiple products under one CED url,
        // for CSV we have to know somehow what the original product was
        public bool IsCedUrl { get; set; }
        public string ProductShortName { get; set; }
        public string Purpose { get; set; }
        public ObjectName Source { get; set; }

        public int ReportSubGuid { get; set; }

        // DestUrl:
        // 1) used in SDR report, grid,
        // 2) also used in exports (html, xml, pdf),
        // 3) and clipboard
        // may contain string 'TECH' or 'DOC' which needs the docs site prefix prepended to it
        LtString _dest_url;
        public string DestUrl
        {
            get { return LtString.GetText(_dest_url); }
            set
            {
                if (value != null)
                {
                    // Only values that start with "TECH" or "DOC" get the docs site prefix; any
                    // other value, including a full link, is stored unchanged.
                    if (value.StartsWith("TECH") || value.StartsWith("DOC"))
                    {
                        value = "http://www.kb-docs.example/docs/" + value;
                    }
                }
                // A null value is stored as is, so the getter returns whatever LtString.GetText
                // gives for null.
                _dest_url = value;
            }
            
        }
    
        // IsDisplayed: mainly intended for use in SDR report, grid
        // ability to hide [Show all, Hide all] article links belonging to a single test
        public bool IsDisplayed { get; set; }

        // for suggested article selection
        public Diag.Database.ProdScan.CategoryType Category { get; set; }

        // specifically used for reporting in the English locale 
        // follow up calls may modify the text when call center modifies text
        public string TitleForReporting { get; set; }
        #endregion

        // ctor
        public RptKb()
        {
            IsDisplayed = true;
            // Defaults to true, so only the dynamic-url constructor clears it.
            IsCedUrl = true;
        }
        public RptKb(string title, string url, string destUrl)
            : this()
        {
            Title = title;
            Url = url;
            DestUrl = destUrl;
        }
        public RptKb(string title, string url, string destUrl, string isoLang, DbLang dbLang)
            : this(title, url, destUrl)
        {
            SetTranslation(isoLang, dbLang);
        }

        // used to construct url for CED
        public RptKb(string RptKBTitle, ObjectName Object, int TestId, string RptKbPurpose, string DocumentId)
            : this()
        {
            Title = RptKBTitle;
            // The Url is built from source here, so a null source fails in CreateKbId before
            // Source is stored.
            Url = CED.UrlForCedKb(CreateKbId(Object), TestId);
            IsCedUrl = true;
            Source = Object;
            ReportSubGuid = TestId;
            Purpose = RptKbPurpose;
            DestUrl = DocumentId;
        }
        /// <summary>
        /// Constructs a CED URL whilst allowing additional product short-name to be specified.
        /// The additional product short name is useful for the KBs being ignored because they mirror a core malstone product.
        /// e.g.
        /// "New Essentials SupportTool"
        /// "NIS Essentials Support Tool"
        /// </summary>
        public RptKb(string title, ObjectName source, int reportSubGuid, string purpose, string url,
            string productShortName)
            : this(title, source, reportSubGuid, purpose, url)
        {
            // Overrides the CED Url built by the chained constructor with the caller's url, which
            // is also used as DestUrl there.
            Url = url;
            IsCedUrl = true;
            ProductShortName = productShortName;
        }

        // used when Kb is Dynamic -> isDynamic is true
        // For Ex: The URL for the Kb is configurable and the URL provided is 
        // not CED/Stale Omega based
        public RptKb(string title, ObjectName source, int reportSubGuid, string purpose, string url,
            bool isUrlDynamic)
            : this(title, source, reportSubGuid, purpose, url)
        {
            System.Diagnostics.Debug.WriteLine("Checking if isUrlDynamic");

            // When false, the CED Url from the chained constructor stays and IsCedUrl stays true.
            if (isUrlDynamic)
            {
                Url = url;
                IsCedUrl = false;

                System.Diagnostics.Debug.WriteLine("Source: " + source);

                // The product short name is the first dotted part of the Kb id, for example
                // "VfdBaseDeiceTest" from "VfdBaseDeiceTest.DiskAndVolume".
                string[] nameArray = CreateKbId(source).Split(new char[] { '.' });
                ProductShortName = nameArray[0];
                System.Diagnostics.Debug.WriteLine("ProductShortName: " + ProductShortName);
            }

        }

        // create "Kb Id" from a ObjectName
        // TestResultEx.ShortName carries the id used in KBs like so:
        // <*.NET class> . <shortname>, e.g.:
        // DiskAndVolume.VfdBaseDeiceTest --> VfdBaseDeiceTest.DiskAndVolume
        // ProductAndVersion.VfdBaseDeiceTest --> VfdBaseDeiceTest.ProductAndVersion
        // --------------------
        // Update (2010-07-07): with Shared Code ParseName class we need some way to test,
        // later in codebase - if Source.Name had been created by Source.Source.Name + "." + string
        // for example
        // Source.Source = DatAndVolume --> Source = VfdBaseDeiceTest --> Source.Name = DiskAndVolume.VfdBaseDeiceTest 
        // so we can just test if Source.Name had more than two "dots", pull out last two as dotted couple
        // otherwise Source.Name has only one , in number, and just leave it alone
        private string CreateKbId(ObjectName source)
        {
                        string[] nameArray = source.Name.Split(new char[] { '.' });
            
            // A name with no dot comes back unchanged; otherwise the last two parts are swapped,
            // for example "A.B.C" gives "C.B" and "X.Y" gives "Y.X".
            if (nameArray.Length < 2)
                return source.Name;
            else
                return nameArray[nameArray.Length - 1] + '.' + nameArray[nameArray.Length - 2];
        }

        public void CopyToClipboard(StringBuilder clipBoardData, bool bSubSection = false)
        {                                                          
            clipBoardData.AppendLine(this.Title);

            // The tab is written after the title's line break, so it indents the DestUrl line in a
            // sub-section.
            if(bSubSection)
                clipBoardData.Append("\t");

            clipBoardData.AppendLine(this.DestUrl);   
        }

        public void SetTranslation(string isoLang, DbLang dbLang)
        {
            if (_Title != null)
            {
                // For a non-English language the English text is resolved first and kept in
                // TitleForReporting, then the title is switched to the user's language.
                if (isoLang != "en")
                {
                    _Title.SetTranslation("en", dbLang);
                    TitleForReporting = _Title.Text;
                }

                _Title.SetTranslation(isoLang, dbLang);

                // For English, a single translation serves for both the display title and the
                // reporting title.
                if (isoLang == "en") TitleForReporting = _Title.Text;
            }

            if (_dest_url != null)
                _dest_url.SetTranslation(isoLang, dbLang);
        }
        #region ToUrl
        public Alvovio.Diag.Framework.Grid.Url ToUrl()
        {
            // BuildUrl has no side effect beyond reading Url, which fills a lazy CED Url before
            // the grid link is made.
            BuildUrl();
            return new Alvovio.Diag.Framework.Grid.Url(Title, Url, ProductShortName, IsCedUrl);
        }

        private string BuildUrl()
        {
            return Url;
        }
        #endregion

        
    } // end of class RptKb
}

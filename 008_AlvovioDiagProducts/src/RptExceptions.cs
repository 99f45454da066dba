using System.Collections.Generic;
using System.Windows.Markup;

using Alvovio.Diag.Framework;
using Alvovio.Diag.Tables;
using Alvovio.Help;
using Alvovio.Diag.Reports.RptHelper;
using Alvovio.Diag.Framework.Win;

namespace Alvovio.Diag.Products
{
	/// <summary>
	/// Reports whether any critical SEP files or directories 
	/// have been excluded by SEP.
	/// </summary>
	[ContentProperty("Exceptions")]
	public class RptExceptions : ParameterizedReporter
	{
        /// <summary>
        /// Public property used to set the value to be 
        /// displayed on the webpage beside the title.
        /// </summary>
		public override string TitleForReporting 
		{
			get { return "Are the specified folders or files excluded by SEP?"; }
		}

        public RptExceptions() 
        {
            // Starts with an empty list so the list is never null when items are added from
            // markup, which fills it through the ContentProperty.
            Exceptions = new List<DirectoryExceptionToCheck>();
        }

        /// <summary>
        /// Needed for LTBinding support.
        /// </summary>
        sealed override protected string ReportName
        {
            get { return "RptExceptions"; }
        }

        /// <summary>
        /// Other LiveDocument code needs a parameterless CTOR, so this is separate
        /// </summary>
        /// <param name="exceptions"></param>
        public RptExceptions(List<DirectoryExceptionToCheck> exceptions) 
        {
            // The given list is kept as it is, not copied, so later changes by the caller show in
            // the report.
            Exceptions = exceptions;
        }

        /// <summary>
        /// A list of directories that should be checked for SEP exceptions.
        /// </summary>
        public List<DirectoryExceptionToCheck> Exceptions
        {
            get;
            private set;
        }

        /// <summary>
        /// The title of the report as a localization string.
        /// </summary>
        public override string Title
        {
            get
            {
                // The first title entry whose status matches wins; if none matches, the base title
                // is used.
                foreach (RptTitle title in RptTitleList)
                {
                    if (this.Status == title.Status)
                    {
                        return title.Title;
                    }
                }
                return base.Title;
            }
        }

        /// <summary>
        /// The entry point where all the work is done to determine 
        /// whether a given folder is excluded by SEP.
        /// </summary>
        /// <returns></returns>
        public override SdCmdTbl.Status Run()
        {
            // don't bother analyzing folders or files if SEP isn't installed.
            if (SdProd.IsInstalled(Db, SdProd.ProductShortName.EPClient.ToString()))
            {
                // Entries with a null or empty value are skipped; each of the others adds its own
                // results to this report.
                foreach (ExceptionToCheck exception in Exceptions)
                {
                    if (!string.IsNullOrEmpty(exception.Value))
                    {
                        exception.IsSEPException(this);
                    }
                }
            }

            // always return OK to ensure other reports aren't affected
            return SdCmdTbl.Status.Ok;
        }
	}
}

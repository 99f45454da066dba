/*
 * Represents a support case by its number, optionally with a product family, built either from MFT
 * directory names or from a case-site record. Instances sort by CaseNumber using a
 * culture-sensitive comparison. Equals and GetHashCode use only CaseNumber with ordinal equality,
 * so ProductFamily never affects identity.
 */
using System;
using System.Text.RegularExpressions;
using System.Collections.Generic;

namespace Alvovio.Diag.Framework
{
    public class CaseNumberInfo : IComparable<CaseNumberInfo>, IComparable
    {
        /// <summary>
        /// Config is an alias with the same value as Ftp (2), so the two cannot be told apart at
        /// run time; AlvovioDiagnosticTool is pinned to 3 so it stays distinct after the alias.
        /// </summary>
        public enum SourceType { SyvenorMft, SyvenorSfdc, Ftp,
            // a case number the user typed for an upload to the FTP site (agent pickup)
            Config = Ftp,
            // a case this tool is creating on the case site (no number yet)
            AlvovioDiagnosticTool = 3 }

        public CaseNumberInfo(SourceType source, string caseNumber)
        {
            CaseNumber = caseNumber;

            // Only the SyvenorMft source gets a default family here; other sources leave
            // ProductFamily null unless a caller sets it.
            if(source == SourceType.SyvenorMft)
            {
                ProductFamily = "Core";
            }
        }

        /// <summary>
        /// Chains with SyvenorSfdc so the base constructor sets no family, then takes the family
        /// from the product record, falling back to Core when the case has no product.
        /// </summary>
        public CaseNumberInfo(SfdcCase sfdccase) : this(SourceType.SyvenorSfdc, sfdccase.Case.CaseNumber)
        {
            ProductFamily = sfdccase.Product == null ?
                            "Core" :
                            sfdccase.Product.Product_Family__c;
        }

        public int CompareTo(CaseNumberInfo other)
        {
            if (other == null)
            {
                return 1;
            }
            else
            {
                return String.Compare(this.CaseNumber, other.CaseNumber, StringComparison.CurrentCulture);
            }
        }

        internal static List<CaseNumberInfo> CreateFromMftDir(SourceType source, List<string> dirs)
        {
            List<CaseNumberInfo> caseList = new List<CaseNumberInfo>();

            if (dirs == null)
            {
                return caseList;
            }

            foreach (string dir in dirs)
            {
                // Keeps only names of exactly eight digits: 12345678 is kept, while 1234567 and
                // 1234567A are dropped. Null entries are skipped and duplicates are kept.
                if ((dir != null) && Regex.IsMatch(dir, "^[0-9]{8}$"))
                {
                    caseList.Add(new CaseNumberInfo(source, dir));
                }
            }

            return caseList;
        }
        
        #region Properties and private members

        public  string CaseNumber { get; set; }

        public string ProductFamily { get; set; }

        #endregion

        #region IComparable Members

        int IComparable.CompareTo(object o)
        {
            // An argument that is not a CaseNumberInfo becomes null here, so the comparison
            // returns 1.
            return this.CompareTo(o as CaseNumberInfo);
        }

        #endregion

        #region Object.Equals and Object.GetHashCode overrides

        public override int GetHashCode()
        {
            if (this.CaseNumber == null)
            {
                return 0;
            }
            else
            {
                return this.CaseNumber.GetHashCode();
            }
        }

        public override bool Equals(object obj)
        {
            CaseNumberInfo caseNumberInfo = obj as CaseNumberInfo;
            if (caseNumberInfo != null)
            {
                if (this.CaseNumber == null)
                {
                    return caseNumberInfo.CaseNumber == null;
                }
                else
                {
                    return this.CaseNumber.Equals(caseNumberInfo.CaseNumber);
                }
            }
            return false;
        }

        #endregion
    }
}

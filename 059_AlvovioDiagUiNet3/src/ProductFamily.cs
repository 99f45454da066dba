using Alvovio.Diag.Framework;
using Alvovio.Diag.Reporting;
using Alvovio.Help;
using Alvovio.Help.Pings;
using System;
using System.Collections.Generic;


namespace Alvovio.Diag.Ui.Net3
{
   /// <summary>
   /// Pairs a product family name with the company that owns it.
   /// </summary>
   public class ProductFamily
   {
      public enum CompanyType { Alvovio, Gardetec };
      public string Family { get; set; }
      public CompanyType Company { get; set; }

      public ProductFamily(string family, CompanyType company)
      {
         Family = family;
         Company = company;
      }

      // as of Dec 2019, there are only 2 CompanyTypes, so no need to have a base class or some other abstraction
      internal static bool GetIfGardetecFamily(SfdcCasesPageVM.CaseInfo caseInfo)
      {
         // A null case counts as not Gardetec, and no report is sent.
         if (caseInfo == null)
            return false;

         // The case's own ProductFamily wins. CaseNumberInfo's value is used only when that is
         // null or empty. Matching is exact and case-sensitive.
         var family = caseInfo.ProductFamily.IsNullOrEmpty() ? caseInfo.CaseNumberInfo.ProductFamily : caseInfo.ProductFamily;
         // Find returns the first match. Built-in entries come before those read from the
         // database, so for a family found in both, the built-in entry decides.
         var result = GetList().Find(p => p.Family == family);
         if (result == null)
            return HandleUnknownFamily(caseInfo);
         return result.Company == CompanyType.Gardetec;
      }

      // for monitoring/debugging
      private static bool HandleUnknownFamily(SfdcCasesPageVM.CaseInfo caseInfo)
      {
         // for unmatching productFamily, send error to the monitoring service
         var SendErrorMsg = new MonitorOnError
         {
            Source = ReportOnError.ErrorSource.DalreLin,
            Module = "UnknownProductFamily",
            Error = string.Format("Family: '{0}', Name: '{1}', Version: '{2}'", caseInfo.ProductFamily, caseInfo.ProductName, caseInfo.ProductVer)
         };
         JsonPing.Send(SendErrorMsg);
         // we don't know, so we will "hope" for the best and assume !IsGardetec
         return false;
      }

      #region Load in productFamily list
      // sample productFamilyList data saved to DB
      // Core|Alvovio,SCT|Alvovio

      private static bool _IsListUpdated = false;
      private static List<ProductFamily> _List;

      /// <summary>
      /// Reads the database only on the first call. After that it returns the cached list for the
      /// life of the process.
      /// </summary>
      private static List<ProductFamily> GetList()
      {
         if (_IsListUpdated)
            return _List;

         using (var db = Alvovio.Help.Globals.UserSdb.Current.OpenDb())
         {
            var listFromDb = DbVar.Get(db, "ProductFamilyList", string.Empty);
            // Entries are "Family|Company" separated by commas, and empty entries are skipped. Any
            // company text other than "Alvovio" maps to Gardetec, e.g. "BE|Other" gives BE →
            // Gardetec.
            var rawFamilies = listFromDb.Split(',');
            string[] rawFamily;
            foreach (var family in rawFamilies)
            {
               if (!family.IsNullOrEmpty())
               {
                  rawFamily = family.Split('|');
                  _List.Add(new ProductFamily(rawFamily[0], (CompanyType)(rawFamily[1] == "Alvovio" ? CompanyType.Alvovio : CompanyType.Gardetec)));
               }
            }
         }
         _IsListUpdated = true;
         return _List;
      }

      /// <summary>
      /// Seeds the built-in families. Database entries are appended to this list.
      /// </summary>
      static ProductFamily()
      {
         _List = new List<ProductFamily>
         {
            new ProductFamily("Core", CompanyType.Alvovio),
            new ProductFamily("SCT", CompanyType.Alvovio),
            new ProductFamily("SCT", CompanyType.Alvovio),
            new ProductFamily("BE", CompanyType.Gardetec),
            new ProductFamily("EV", CompanyType.Gardetec),
            new ProductFamily("SAMG", CompanyType.Gardetec)
         };
      }

      #endregion
   }
}

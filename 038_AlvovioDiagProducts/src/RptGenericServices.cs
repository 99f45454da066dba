/*
 * Adapts the service-status reporter to the product named by ForProduct, which serves as the short
 * name, the source and part of the reporting title. KB entries gathered in this class's own
 * RptKbList are copied into the base list through the prefixing AddKb, on the first Run only.
 */
using System;
using System.Collections.Generic;


using System.Windows.Markup;
using System.Diagnostics;


namespace Alvovio.Diag.Products
{
   using Alvovio.Diag.Framework;
   using Alvovio.Diag.Tables;
   using Alvovio.Diag;
   using Alvovio.Diag.Os;

   using Alvovio.Diag.Database.ProdScan;

   public class RptGenericServices : RptServices
   {
      #region ExternAPIs

      public override string ShortName
      {
         get { return base.ForProduct; }
      }

      public override string TitleForReporting
      {
         get { return "Verify status of services for " + this.ShortName; }
      }
      #endregion
      #region Class Variables
      public List<RptKb> RptKbList
      {
         get;
         private set;
      }

      /// <summary>
      /// Guards the copy in Run so that repeated runs do not add the same KB entries again.
      /// </summary>
      private bool has_copied_kbs = false;
      #endregion


      public RptGenericServices() : base() 
      {
         this.RptKbList = new List<RptKb>();
      }
      public override ObjectName Source
      {
         get
         {
            return new ObjectName(this, base.ForProduct);
         }
      }

      /// <summary>
      /// Overloaded to automatically prefix LT:ids _LT into a string containing a valid LT:id
      /// </summary>
      protected void AddKb(string title, int reportSubGuid, string purpose, string destUrl_ltid)
      {
         try
         {
            // A key ending in _LT is wrapped with the product prefix. With ForProduct Foo, Kb_LT
            // becomes "|? Foo_Kb_LT|Kb_LT". Other strings pass through unchanged, and purpose is
            // never rewritten.
            if (title.EndsWith("_LT"))
            {
               title = string.Format("|? {0}_{1}|{1}", base.ForProduct, title);
            }
            if (destUrl_ltid.EndsWith("_LT"))
            {
               destUrl_ltid = string.Format("|? {0}_{1}|{1}", base.ForProduct, destUrl_ltid);
            }
            base.RptKbList.Add(new RptKb(title, new ObjectName(this.DecoratedSource.Name, this.ShortName), reportSubGuid, purpose, destUrl_ltid));
         }
         catch (Exception ex)
         {
            // Any exception is shown in a message box with its stack trace, and the entry is not
            // added.
            SdMessageBox.Show(ex.StackTrace);
         }
      }

      public override SdCmdTbl.Status Run()
      {
         if (!has_copied_kbs)
         {
            // Reads this class's own list and writes each entry to base.RptKbList through AddKb.
            foreach (var kb in RptKbList)
            {
               AddKb(kb.Title, kb.ReportSubGuid, kb.Purpose, kb.DestUrl);
            }
            has_copied_kbs = true;
         }
         return base.Run();
      }
   }
}

/*
 * Downloads, unpacks and checks the Oracle client DLLs the tool needs. The step holds a single
 * page whose view model, once loaded, starts a background worker. The worker runs three stages in
 * order: it downloads the archive into the execution directory, extracts each listed DLL beside
 * it, then verifies each one, posting a status text before every stage. Cancellation is requested
 * through ConfirmCancel and checked between stages and chunks. When the worker ends,
 * DownloadCompleted closes the wizard after a cancel, or enables Next only if verification
 * succeeded.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Net;
using System.Threading;
using System.Windows;
using Alvovio.Help;
using Alvovio.Diag;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Framework.Language;
using Alvovio.Diag.Framework.Win;
using Alvovio.Diag.Ui;
using Alvovio.Diag.Ui.Net3;
using System.Windows.Controls;

namespace Alvovio.Diag.Products
{
   public class DownloadOracleClientStep : ScanStep
   {
      public DownloadOracleClientStep(ScanOverlayVM dialog)
         : base(dialog)
      {
         Title = "DownloadOracleClient_LT";
         AddPage(new DownloadOracleClientVM(this));
      }
   }

   [Localize]
   public class DownloadOracleClientVM : ScanStepPageVM<DownloadOracleClient>
   {
      #region public properties
      public override bool IsVisible { get { return true; } }
      public override bool IsBackAllowed { get { return false; } }
      public override bool IsNextEnabled { get { return _IsNextEnabled; } }

      public string StatusStr { get { return _StatusStr; }
         set { _StatusStr = value; OnPropertyChanged("StatusStr"); }
      }

      public bool IsDone { get; set; }

      #endregion

      #region private variables
      /// <summary>
      /// Read/write timeout handed to the web request.
      /// </summary>
      private const int Timeout = 5000;

      private const string DownloadLocation = "https://downloads.example/content/dam/Enterprise%20Support/BrileRo/";

      private const string OracleClient7Z = "oracleclient.7z";

      /// <summary>
      /// The five DLLs that are extracted and then verified, in this order, all in the execution
      /// directory.
      /// </summary>
      private readonly List<string> _OracleDlls = new List<string>{"oci.dll", "orannzsbb11.dll", "oraociicus11.dll", "OraOps11w.dll", "Oracle.DataAccess.dll"};
      #endregion

      private BackgroundWorker _Bw;
      private bool _IsCanceled;
      private bool _IsSucceeded;
      /// <summary>
      /// Set only by DownloadCompleted after a successful run; IsNextEnabled reads it, so Next
      /// stays disabled after a failure or cancel.
      /// </summary>
      private bool _IsNextEnabled;
      private string _StatusStr;

      public DownloadOracleClientVM(DownloadOracleClientStep step) : base(step)
      {

      }

      protected override void OnLoaded()
      {
         _Bw = SdBackgroundWorker.Do(
            Download,
            DownloadCompleted,
            DownloadProgress);
      }

      private void DownloadProgress(ProgressChangedEventArgs obj)
      {
         // UserState carries the status text passed by IsWorkStopped, either a stage name or a
         // stage's error text.
         StatusStr = obj.UserState.ToString();
      }

      private void DownloadCompleted()
      {
         IsDone = true;
         OnPropertyChanged("IsDone");
         if (_IsCanceled)
         {
            Step.Wizard.Close(this);
            return;
         }
         // After a failure the status line keeps the last error text reported by the worker, and
         // Next stays disabled.
         if (!_IsSucceeded)
         {
            return;
         }
         _IsNextEnabled = true;
         OnPropertyChanged("IsNextEnabled");

         StatusStr = "OracleClientCompleted_LT";
      }

      private void Download(BackgroundWorker bw)
      {
         // Each stage first posts its status; a pending cancel or a failed stage ends the run,
         // leaving _IsSucceeded false.
         if (IsWorkStopped("OracleClientDownloading_LT", bw)) return;
         if (!DownloadClient(bw)) return;

         if (IsWorkStopped("OracleClientExtracting_LT", bw)) return;
         if(!ExtractOracleClient(bw)) return;

         if (IsWorkStopped("OracleClientVerifying_LT", bw)) return;
         VerifyOracleClient(bw);
      }

      private bool DownloadClient(BackgroundWorker bw)
      {
         // Already present.  This probably won't happen, but if someone clicks similarly, they will get multiple downloads.  This is a quick fix for now
         string client = Path.Combine(Help.Globals.BrileRoProperties.Current.ExecutionDir, OracleClient7Z);
         if (File.Exists(client))
         {
            return true;
         }

         string url = string.Format("{0}{1}?", DownloadLocation, OracleClient7Z);
         using (SdWebResponse response = Help.SdWebRequest.GetHttpResponse(url, request =>
         {
            request.KeepAlive = false;
            request.ReadWriteTimeout = Timeout;
         }))
         {
            // A missing or non-200 response fails the download stage without writing anything.
            if (response == null || response.StatusCode != HttpStatusCode.OK)
            {
               return false;
            }

            // Lengths at or above int.MaxValue are refused, since WriteFile counts bytes in an
            // int.
            if (response.ContentLength >= int.MaxValue)
            {
               return false;
            }

            System.IO.Stream stream = response.GetResponseStream();

            return WriteFile(stream, bw);
         }

      }

      private bool WriteFile(System.IO.Stream stream, BackgroundWorker bw)
      {
         string client = Path.Combine(Help.Globals.BrileRoProperties.Current.ExecutionDir, OracleClient7Z);
         int bytesReceived = 0;
         const int chunkSize = 200000;
         // One extra byte past the chunk keeps buffer[nbyte] in range even when a read fills the
         // whole 200000-byte chunk.
         byte[] buffer = new byte[chunkSize + 1];
         bool complete = false;
         try
         {
         using (var fs = new FileStream(client, FileMode.Create))
         {

            while (true)
            {
               // Stopping for cancel returns false, so the finally block deletes the partial
               // archive.
               if (bw.CancellationPending)
               {
                  return false;
               }

               int nbyte = stream.Read(buffer, 0, chunkSize);
               buffer[nbyte] = 0;
               if (nbyte == 0)
               {
                  break; // EOF reached
               }
               fs.Write(buffer, 0, nbyte);

               bytesReceived += nbyte;
            }
         }

         // An empty stream counts as failure. For example, reads of 200000, 200000 and 50000 bytes
         // and then 0 give 450000, and the file is kept.
         complete = bytesReceived > 0;
         return complete;
         }
         finally
         {
            // Runs on success, cancel or exception. Anything short of a completed, non-empty write
            // removes the file, so a later run doesn't reuse it as already present.
            if (!complete)
            {
               File.Delete(client);
            }
         }
      }

      /// <summary>
      /// Deletes an existing file so it can be extracted fresh, returning false once it is gone. A
      /// file that still exists or can't be deleted counts as present, and extraction is skipped
      /// for it.
      /// </summary>
      private bool IsFilePresent(string file)
      {
         if (!File.Exists(file))
         {
            return false;
         }

         try
         {
            File.Delete(file);
            return File.Exists(file);
         }
         catch (Exception)
         {
            return true;
         }
      }

      /// <summary>
      /// Returns true when a cancel is pending, and only otherwise reports the status as progress;
      /// the stages also call it just to post an error text.
      /// </summary>
      private bool IsWorkStopped(string status, BackgroundWorker bw)
      {
         if (bw.CancellationPending)
         {
            return true;
         }

         bw.ReportProgress(0, status);
         return false;
      }

      /// <summary>
      /// Never lets the wizard close directly; while the download runs it only requests a cancel once.
      /// Repeated calls do nothing until DownloadCompleted closes the wizard; once done, it closes here.
      /// </summary>
      public override bool ConfirmCancel()
      {
         if (IsDone)
         {
            Step.Wizard.Close(this);
            return false;
         }

         if (_IsCanceled)
         {
            return false;
         }

         _IsCanceled = true;
         _Bw.CancelAsync();

         return false; 
      }

      private bool ExtractOracleClient(BackgroundWorker bw)
      {
         try
         {
            string client = Path.Combine(Help.Globals.BrileRoProperties.Current.ExecutionDir, OracleClient7Z);

            if (!File.Exists(client))
            {
               IsWorkStopped("OracleClientNotPresent_LT", bw);
               return false;
            }

            foreach (string dll in _OracleDlls)
            {
               // A cancel between DLLs stops extraction; DLLs already written stay in place.
               if (bw.CancellationPending) { return false; }
               if (!ExtractOracleClient(client, dll))
               {
                  IsWorkStopped("OracleClientFileExtractError_LT", bw);
                  return false;
               }
            }

            return true;
         }
         catch (Exception e)
         {
            e.ReportToAlvovio();
            IsWorkStopped("OracleClientExtractError_LT", bw);
            return false;
         }
      }

      private bool ExtractOracleClient(string z7File, string oracleDll)
      {
         var zip = new St7z(z7File);
         String outputFile = Path.Combine(Help.Globals.BrileRoProperties.Current.ExecutionDir, oracleDll);

         // Existing copies are deleted first, and zip.ExtractFile then writes the DLL; a copy that
         // can't be deleted is accepted as is.
         return IsFilePresent(outputFile) || zip.ExtractFile(oracleDll, outputFile, null);
      }


      /// <summary>
      /// _IsSucceeded is set only when every DLL exists and passes DllVerify.Verify; any miss,
      /// throw or cancel leaves it false.
      /// </summary>
      private void VerifyOracleClient(BackgroundWorker bw)
      {
         try
         {
            foreach (string dll in _OracleDlls)
            {
               if (bw.CancellationPending)
               {
                  return;
               }
               if (!VerifyOracleClient(dll))
               {
                  IsWorkStopped("OracleClientVerifyError_LT", bw);  
                  return;
               }
            }
            _IsSucceeded = true;
         }
         catch (Exception e)
         {
            e.ReportToAlvovio();
            IsWorkStopped("OracleClientVerifyError_LT", bw);  
         }
      }

      private bool VerifyOracleClient(string oracleDll)
      {
         String filePath = Path.Combine(Help.Globals.BrileRoProperties.Current.ExecutionDir, oracleDll);
         // A missing file or any exception from DllVerify.Verify counts as a failed check.
         if (!File.Exists(filePath))
         {
            return false;
         }

         try
         {
            DllVerify.Verify(filePath);
            return true;
         }
         catch (Exception)
         {
            return false;
         }
      }
   }
}

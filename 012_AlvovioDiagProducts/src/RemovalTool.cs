/*
 * Downloads the removal program to a given file on a background worker while a progress box with a
 * Cancel button is shown on the UI thread. Download clears any old copy, starts the worker and
 * shows the box. The owner learns the outcome through DownloadCompleted and Status, and choosing
 * Cancel in the box asks the worker to stop.
 */
using System;
using System.ComponentModel;
using System.IO;
using Alvovio.Help.Factory;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Framework.WinApi;
using Alvovio.Diag.Ui;
using Alvovio.Help;
using Alvovio.Help.Globals;

namespace Alvovio.Diag.Products
{
   internal class RemovalTool
   {
      private readonly string                   _DestFile;
      private          BackgroundWorker         _BackgroundWorker;
      private          TCustomMessageProgressBox _CustomMessageProgressBox;
      /// <summary>
      /// Raised when the worker finishes, and also directly from Download when the old file cannot
      /// be deleted.
      /// </summary>
      public           EventHandler             DownloadCompleted;
      private          string                   __Cancel;

      public WebDownload.Status Status
      {
         get;
         private set;
      }

      public bool IsProgressedDisplayed
      {
         get;
         private set;
      }

      /// <summary>
      /// Setting the box's answer to Cancel_LT asks the worker to stop through CancelAsync.
      /// </summary>
      private string _Cancel
      {
         get { return __Cancel; }
         set
         {
            __Cancel = value;

            if( __Cancel == "Cancel_LT" )
               _BackgroundWorker.CancelAsync();
         }
      }

      internal RemovalTool(
         string file )
      {
         _DestFile = file;
      }

      //*****************************************************
      internal void Download()
      {
         // A leftover file that cannot be deleted aborts with Status Failed and raises
         // DownloadCompleted at once. IsProgressedDisplayed stays false, so no box is closed.
         if( File.Exists( _DestFile) )
            try
            {
               File.Delete( _DestFile );
            }
            catch( Exception )
            {
               LtMessageBox.Show( LtString.Format( "AutofixUnableToDeleteSelsarexRemoval_LT", _DestFile ) );
               Status = WebDownload.Status.Failed;
               OnCompleted();
               return;
            }

         IsProgressedDisplayed = true;

         // The returned worker is kept so the _Cancel setter can cancel it, and DisplayMesg then
         // shows the box.
         _BackgroundWorker = SdBackgroundWorker.Do(
            Downloader,
            OnCompleted,
            ProgressChanged );
         DisplayMesg();
      }

      private void OnCompleted()
      {
         if( DownloadCompleted != null )
            DownloadCompleted( this, null );
      }

      private void Downloader( BackgroundWorker bw )
      {
         WebDownload webDownload =
            new WebDownload(
               "ftp://ftp.vendor.example/public/removal_tools/Removal_Tool.exe",
               _DestFile )
            {
               BackgroundWorker = bw
            };

         webDownload.Progress += Progress;
         // Status is taken from the download's return value.
         Status = webDownload.DownLoad();
      }

      private void Progress(
         object                    sender,
         WebDownloadProgress webDownloadProgress )
      {
         // Progress updates are marshalled to the UI thread, where the box was created.
         SdFactory.Return<IUiProperties>().InvokeUiThread( delegate
         {
            _CustomMessageProgressBox.ProgressChanged( webDownloadProgress.Percent );
         }, false );
      }

      private void DisplayMesg()
      {
         SdFactory.Return<IUiProperties>().InvokeUiThread( delegate 
         {
            _CustomMessageProgressBox = SdFactory.Create<TCustomMessageProgressBox>( TranslationContext.NotLocalized );

            _CustomMessageProgressBox.ShowProgressBar();
            // The box's answer goes through _Cancel, which cancels the worker when it is
            // Cancel_LT.
            _Cancel = _CustomMessageProgressBox.Show( "DownloadSelsarexRemoval_LT", UiNames.ThisApp, "Cancel_LT" );
         },false);
      }

      private void ProgressChanged(
         ProgressChangedEventArgs e )
      {
         SdFactory.Return<IUiProperties>().InvokeUiThread( delegate
         {
            _CustomMessageProgressBox.ProgressChanged( e.ProgressPercentage ); 
         }, false );
      }

      internal void Close()
      {
         SdFactory.Return<IUiProperties>().InvokeUiThread( delegate
         {
            _CustomMessageProgressBox.CloseWindow();
         }, false );
      }
   }
}

/*
 * A single shared instance appends tab-separated lines to a text file. Initialize sets the path
 * and the writing flag, deleting any existing file first when asked, then logs an entry. Until a
 * non-empty path is set and writing is on, every Write returns without output. The overloads
 * without a routine name take the calling method from the stack and pass "Type.Method" to the
 * three-argument Write, which formats the line and appends it under a shared lock, ignoring any
 * exception.
 */
using System;
using System.Text;
using System.Diagnostics;
using System.IO;
using System.Reflection;

namespace Alvovio.Diag.Framework
{
   public class DebugLog
   {
      #region Constructor

      /// <summary>
      /// Built once during type initialization; Current hands out this same object.
      /// </summary>
      private static readonly DebugLog _Instance = new DebugLog();

      /// <summary>
      /// One lock guards both the file deletion in Initialize and every append, so these never
      /// overlap.
      /// </summary>
      static readonly object padlock = new object();

      public static DebugLog Current
      {
         get
         {
            return _Instance;
         }
      }

      #endregion Constructor

      #region Properties

      private string myFileName;
      public string FileName
      {
         get { return myFileName; }
         private set { myFileName = value; }
      }

      private bool myIsWriting = false;
      public bool IsWriting
      {
         get { return myIsWriting; }
         set { myIsWriting = value; }
      }

      public enum LogStatus
      {
         NoFile,
         Writing,
         NotWriting
      }

      public LogStatus Status
      {
         get
         {
            // Without a file name the status is NoFile whatever IsWriting says.
            LogStatus returnStatus = LogStatus.NoFile;
            if (!string.IsNullOrEmpty( FileName ))
            {
               returnStatus = IsWriting ? LogStatus.Writing : LogStatus.NotWriting;
            }

            return returnStatus;
         }
      }

      #endregion Properties

      #region Methods

      public enum EntryType
      {
         Error,
         Exception,
         Info,
         Enter,
         Exit,
         // the kinds the callers write; each is logged by its own name
         Message, Warning, SevereError, ExceptionError, Information, Normal, Heartbeat, Diag, UI,
         Debug, debug, Dbg, Debugging, DebugLow, DbDetail, Verbose
      }

      public void Initialize(string fileName, bool isWriting, bool isNewFile)
      {
         // When isNewFile is false, entries are appended to whatever the file already holds.
         if (isNewFile)
         {
            lock (padlock)
            {
               if (File.Exists( fileName ))
               {
                  File.Delete( fileName );
               }
            }
         }

         FileName = fileName;
         IsWriting = isWriting;
         // This entry is written only if isWriting is true.
         Write( "Db.DebugLog", EntryType.Info, "New log created" );
      }

      public void Write(EntryType type)
      {
         // Frame 1 is the method that called this overload, so a call from N.Foo.Bar logs
         // "N.Foo.Bar".
         MethodBase method = new StackFrame( 1 ).GetMethod();
         Write( string.Format( "{0}.{1}", method.ReflectedType.FullName, method.Name ), type, string.Empty );
      }

      public void Write(EntryType type, string error)
      {
         MethodBase method = new StackFrame( 1 ).GetMethod();
         Write( string.Format( "{0}.{1}", method.ReflectedType.FullName, method.Name ), type, error );
      }

      public void WriteAlways(EntryType type, string error)
      {
         MethodBase method = new StackFrame( 1 ).GetMethod();

         // Forces writing on for this one entry and then restores the earlier flag; nothing is
         // written if FileName is still empty.
         var temp = Current.IsWriting;
         Current.IsWriting = true;
         Write( string.Format( "{0}.{1}", method.ReflectedType.FullName, method.Name ), type, error );
         Current.IsWriting = temp;
      }

      public void Write(string routine, EntryType type, string error)
      {
         if (String.IsNullOrEmpty( FileName ) || !IsWriting)
         {
            return;
         }

         lock (padlock)
         {
            StringBuilder stringBuilder = new StringBuilder();
            // Gives "date time<TAB>routine<TAB>type name<TAB>text", with the date and time in the
            // current culture's format.
            stringBuilder.AppendFormat( "{0} {1}\t{2}\t{3}\t{4}", DateTime.Now.ToShortDateString(), DateTime.Now.ToLongTimeString(), routine, type.ToString(), error );

            try
            {
               // The file is opened and closed for each entry, so every line is flushed before the
               // lock is released; AppendText creates the file if it is missing.
               var file = TextWriter.Synchronized( File.AppendText( FileName ) );
               file.WriteLine( stringBuilder.ToString() );
               file.Flush();
               file.Close();
            }
            catch (Exception)
            {
               // We do not want to crash anything in the field because
               // this used in debugging only 
            }
         }
      }

      #endregion Methods
   }
}

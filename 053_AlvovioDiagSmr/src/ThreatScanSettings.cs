using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Framework.Win.SMR;
using Alvovio.Diag.Framework.WinApi;
using Alvovio.Help;
using Alvovio.Help.Globals;

namespace Alvovio.Diag.Smr
{
   /// <summary>
   /// There is only one (apart the person option)
   /// SMR that takes place in the .EXE
   /// And it is associated with the 'Virus Scan'
   /// TAB of the SMR page.
   /// </summary>
   public class ThreatScanSettings
   {
      /// <summary>
      /// Set when the settings were read from the database.
      ///</summary>
      private bool IsReadFromDb;

      /// <summary>
      /// Starts with constructor defaults, so Current is never null even when Read finds nothing or
      /// fails.
      /// </summary>
      private static ThreatScanSettings _Instance = new ThreatScanSettings();

      /// <summary>
      /// ctor for static _Instance
      /// </summary>
      static ThreatScanSettings()
      {
         // Hook back to Framework.App to get
         // the state about Ratscan.
         App.HasThreatScanRun = HasThreatScanRun;
      }

      /// <summary>
      ///  Returns TRUE if Ratscan was started during the application lifetime
      /// </summary>
      private static bool HasThreatScanRun(out bool bScannedSystemFiles)
      {
         // Only a finished scan with system files selected counts; a state of Selected alone
         // reports false.
         bScannedSystemFiles = (ThreatScanSettings.Current.ScanSystemFiles 
            == ThreatScanSettings.State.Completed);

         // Answers whether a scan finished rather than whether one was started, since only
         // OnScanCompleted sets this flag.
         return ThreatScanSettings.Current.ScanLPCompleted;
      }

      /// <summary>
      /// Default ctor is defined to initialize
      /// stuff that do not have any defaults.
      /// </summary>
      public ThreatScanSettings()
      {
         // Lists and proxy start non-null so ToSmrConfiguration, OnScanCompleted and Clear can use
         // them without null checks.
         UserTokens = new List<SmrUserToken>();
         CustomFiles = new List<CustomItem>();
         Proxy = new SmrProxySettings();
         // Availability flags start true because OnScanCompleted only ANDs them down; starting
         // false would keep them false forever.
         WasRepDbAvailable = true;
         WasRepDbAvailableDuringScan = true;
         WasSmrAvailable = true;

         // these boolean defaults are so that by default the
         // probe does an 'everything' scan. its requested by PM.
         ScanSystemFiles = State.Selected;
         CollectProductData = State.Selected;
         ScanUserProfiles = true;

         // Disable repdb for regenerating reputation database.
         DisableRepDbCheck = false;
      }

      /// <summary>
      /// Disable repdb to collect files for regenerate reputation database.
      /// </summary>
      public bool DisableRepDbCheck { get; set; }

      /// <summary>
      /// Clone ctor.
      /// </summary>
      private ThreatScanSettings(ThreatScanSettings that)
      {
         CollectProductData = that.CollectProductData;
         // The lists and the proxy are shared by reference, so changing them through the clone
         // also changes the source; DisableRepDbCheck is not copied and stays false.
         CustomFiles = that.CustomFiles;
         Proxy = that.Proxy;
         ScanCustomFiles = that.ScanCustomFiles;
         ScanForRootkits = that.ScanForRootkits;
         ScanLPCompleted = that.ScanLPCompleted;
         ScanProgramFiles = that.ScanProgramFiles;
         ScanSystemFiles = that.ScanSystemFiles;
         ScanUserProfiles = that.ScanUserProfiles;
         UseRootkitResults = that.UseRootkitResults;
         UserTokens = that.UserTokens;
         WasRepDbAvailable = that.WasRepDbAvailable;
         WasRepDbAvailableDuringScan = that.WasRepDbAvailableDuringScan;
         WasSmrAvailable = that.WasSmrAvailable;
         BootLogUID = that.BootLogUID;
      }

      /// <summary>
      /// Make a cloned copy WITHOUT rootkit scan.
      /// </summary>
      internal ThreatScanSettings CloneNoReboot()
      {
         // Only the clone loses the rootkit scan; the singleton keeps ScanForRootkits, so
         // WillReboot on Current is unchanged.
         return new ThreatScanSettings(this)
         {
            // turn off the rootkit scan for this instance only
            ScanForRootkits = false
         };
      }

      /// <summary>
      /// Singleton instance
      /// </summary>
      public static ThreatScanSettings Current
      {
         get
         {
            return _Instance;
         }
      }

      /// <summary>
      /// Read settings from db.
      /// </summary>
      public static void Read(Framework.Db db)
      {
         // Any failure, including missing stored settings, is swallowed and leaves the previous
         // instance and defaults in place.
         try
         {
            // note this may throw if they don't exist
            DbThreatScanSettings dts = DbThreatScanSettings.Lookup(
               db, BrileRoProperties.Current.ExecutionDir);

            // Keep current proxy settings if in SDB mode.
            if (!String.IsNullOrEmpty(App.Current.Sdb.FileNameOriginal))
            {
               // With a Sdb file name set, the stored proxy is replaced by the one already in
               // memory, so a stored proxy never overrides it in that mode.
               if (_Instance != null)
               {
                  // Keep proxy settings from person or options.
                  dts.Settings.Proxy = _Instance.Proxy;
               }
               else
               {
                  // Default proxy settings
                  dts.Settings.Proxy = new SmrProxySettings();
               }
            }

            // Set loaded values.
            _Instance = dts.Settings;
            // Set only after a successful load; ConfigureFromCmdLine then leaves the loaded
            // system-file choices alone.
            _Instance.IsReadFromDb = true;
         }
         catch
         {
         }
      }

      /// <summary>
      /// Write settings to db.
      /// </summary>
      public static void Write(Framework.Db db)
      {
         // Stores the live singleton, not a copy, under the execution directory that Read looks
         // up.
         DbThreatScanSettings dts = new DbThreatScanSettings()
         { 
            Settings = Current 
         };

         dts.Set(db, BrileRoProperties.Current.ExecutionDir);
      }

      /// <summary>
      /// The scan is complete. This is executed when the RatScan
      /// engine finishes.
      /// </summary>
      public bool ScanLPCompleted { get; set; }

      /// <summary>
      /// Repdb was available during the scan. It is ANDed with
      /// prior result, too. When this is FALSE, reputation
      /// queries cannot happen.
      /// </summary>
      public bool WasRepDbAvailable { get; set; }

      /// <summary>
      /// Repdb was available at all times during the scan. This
      /// is ANDed after each reboot.
      /// </summary>
      public bool WasRepDbAvailableDuringScan { get; set; }

      /// <summary>
      /// SMR was avaialable during the scan.
      /// </summary>
      public bool WasSmrAvailable { get; set; }

      /// <summary>
      /// User wants to scan for rootkits, or rather has
      /// checked the checkbox on person or somewhere
      /// where '/rootkit' cmd line option exists.
      /// </summary>
      public bool ScanForRootkits { get; set; }

      /// <summary>
      /// Signals the use of the Rootkit table! Yes, even after
      /// we reboot and don't have /rootkit any longer.
      /// </summary>
      public bool UseRootkitResults { get; set; }

      /// <summary>
      /// Scan user profiles.
      /// </summary>
      public bool ScanUserProfiles { get; set; }

      /// <summary>
      /// Tokens of the users to scan as.
      /// </summary>
      public List<SmrUserToken> UserTokens { get; set; }

      /// <summary>
      /// This specifies if it system files are to be scanned,
      /// is not selected at all, or it is selected and has been
      /// actually scanned.
      /// </summary>
      public State ScanSystemFiles { get; set; }

      /// <summary>
      /// This specifies if it system files are submitted to
      /// the data collection server.
      /// </summary>
      public State CollectProductData { get; set; }

      /// <summary>
      /// This specifies if it program files are scanned,
      /// is not selected at all, or it is selected and has been
      /// actually scanned.
      /// </summary>
      public State ScanProgramFiles { get; set; }

      /// <summary>
      /// Scan custom files for this run
      /// </summary>
      public bool ScanCustomFiles { get; set; }

      /// <summary>
      /// Custom files and directories to scan.
      /// </summary>
      public List<CustomItem> CustomFiles { get; set; }

      /// <summary>
      /// Proxy reference.
      /// </summary>
      public SmrProxySettings Proxy { get; set; }

      /// <summary>
      /// Represents boot log on completion
      /// </summary>
      public long BootLogUID { get; set; }

      /// <summary>
      /// Compute whether or not a reboot will take place
      /// if an smr were to be launched at this moment.
      /// </summary>
      public bool WillReboot
      {
         get
         {
            // A reboot is needed only for a first rootkit pass: no scan finished yet and no
            // rootkit results to reuse.
            return
               ScanLPCompleted == false &&
               ScanForRootkits == true &&
               UseRootkitResults == false;
         }
      }

      /// <summary>
      /// Builds the smr configuration the service uses
      /// to perform an smr.
      /// It takes a machine-id because it is 'stale' at the
      /// time the post-boot does the assignment, and the Id
      /// is being passed in corrected state.
      /// </summary>
      public SmrConfiguration ToSmrConfiguration(string machine_id)
      {
         SmrConfiguration ret = new SmrConfiguration(machine_id);

         // class 3 signed files are not excluded.
         ret.ExcludeClass3Signed = false;

         // With tokens, the process's own token goes first, followed by each listed user;
         // ScanAllUsers is then left unset even if ScanUserProfiles is true.
         if (this.UserTokens.Count > 0)
         {
            SmrUser user;

            // Get own token instead of sending handle.
            using (Process.ProcessToken pckng = Process.OpenTokenForImpersonation())
            {
               user = new SmrUser();
               user.SetUser(pckng.Handle);
               ret.ScanAsUsers.Add(user);
            }

            // Write the tokens in the SMR configuration.
            foreach (SmrUserToken x in this.UserTokens)
            {
               try
               {
                  user = new SmrUser();
                  user.SetUser(x.Token);
                  ret.ScanAsUsers.Add(user);
               } 
               catch (Exception ex)
               {
                  // Names the failing user so the error can be traced; the calling user is already
                  // in ScanAsUsers when this throws.
                  throw new Exception(
                     "Error adding user " + x.Username, ex);
               }
            }
         }
         else if(this.ScanUserProfiles)
         {
            // if there are no user tokens and it
            // is user profiles, just make it so
            ret.ScanAllUsers = true;
         }

         // Reusing results takes precedence over a fresh rootkit scan when both flags are set.
         if (this.UseRootkitResults)
         {
            // rootkit detection by second reboot mode
            ret.RootkitDetectionMode =
               RootkitDetectionMode.UseRootkitResults;
         }
         else if (this.ScanForRootkits)
         {
            // rootkit detection by first reboot mode
            ret.RootkitDetectionMode =
               RootkitDetectionMode.Enabled;
         }

         // set proxy
         if (this.Proxy.UseAuthentication)
         {
            // Credentials are passed for every proxy type, including auto-detect and auto-config.
            ret.ProxyAuthorizationPassword = Proxy.Password;
            ret.ProxyAuthorizationUsername = Proxy.UserName;
         }

         // An explicit proxy ignores the auto-config URL and auto-detect; the address and port
         // become "host:8080", and a zero port gives just the address.
         if (this.Proxy.Type == SmrProxySettings.ProxyType.Explicit)
         {
            StringBuilder sbAddress = new StringBuilder(Proxy.Address);
            if (Proxy.Port != 0)
            {
               sbAddress.Append(
                  ":" + Proxy.Port.ToString()); 
            }           
            ret.ProxyServer = sbAddress.ToString();
         }
         else
         {
            if (this.Proxy.UseAutoconfigUrl)
            {
               ret.ProxyAutoConfigureURL = Proxy.AutoconfigUrl;
            }

            if (this.Proxy.Type == SmrProxySettings.ProxyType.AutoDetect)
            {
               ret.ProxyAutoDetect = true;
            }
         }

         return ret;
      }

      /// <summary>
      /// Does the bookkeeping for complete and off
      /// states. This is what is executed when the
      /// native smr engine has completed an lp run.
      /// </summary>
      internal void OnScanCompleted()
      {
         ScanLPCompleted = true;
         // ANDed with the prior value, so one run without the reputation database leaves this
         // false until Clear or a fresh instance.
         WasRepDbAvailable &= SmrScanBase.IsRepDbAvailable;
         WasRepDbAvailableDuringScan &= WasRepDbAvailable;

         // Only Selected moves to Completed; NotSelected stays as is, so a completed state shows
         // what was really scanned.
         if (ScanSystemFiles == State.Selected)
            ScanSystemFiles = State.Completed;

         if (CollectProductData == State.Selected)
            CollectProductData = State.Completed;

         if (ScanProgramFiles == State.Selected)
            ScanProgramFiles = State.Completed;

         // Every custom item is marked scanned, whether or not ScanCustomFiles was set.
         if (CustomFiles != null)
            foreach (CustomItem ci in CustomFiles)
               ci.Scanned = true;
      }      

      /// <summary>
      /// There are command line options that 'preset' this this state.
      /// /virusscan turns off system file scan - important for tools
      /// /scansystemfiles
      /// /nosystemscan
      /// 
      /// Only applies when no scan has completed and the settings
      /// were not read from the database.
      /// </summary>
      public void ConfigureFromCmdLine()
      {
         // Switches apply only to a fresh run: once a scan finished or values came from the
         // database, those states are kept.
         if (ScanLPCompleted == false)
         {
            if (!IsReadFromDb)
            {
               bool bUnselectSysFiles = 
                  App.Current.CmdLine.IsCmdLineOption(
                     CmdLineOption.RatScanAndUi);

               bool bVirusScanOption =
                  App.Current.CmdLine.IsCmdLineOption(
                     CmdLineOption.RtsVirusScanOption);

               bool bRatscanOption =
                  App.Current.CmdLine.IsCmdLineOption(
                     CmdLineOption.RtsLnchRatscanOption);

               bool bNoSystemFilesOption =
                  App.Current.CmdLine.IsCmdLineOption(
                     CmdLineOption.NoSystemFiles);

               // Without one of these three switches, the no-system-files switch alone changes
               // nothing.
               if (bRatscanOption || bVirusScanOption || bUnselectSysFiles)
               {
                  // check on new option that negates virus scan option.
                  if (bVirusScanOption && !bUnselectSysFiles && !bRatscanOption)
                  {
                     // /virus without /ratscan negates virus scan opt always.
                     bNoSystemFilesOption = true;
                  }

                  // set type of state based on options given.
                  State state = bNoSystemFilesOption ? State.NotSelected : State.Selected;

                  // Product data collection always follows the system files choice here.
                  this.CollectProductData = state;
                  this.ScanSystemFiles = state;
               }
            }
         }
      }

      /// <summary>
      /// Clears internal state of it.
      /// </summary>
      public void Clear()
      {
         CollectProductData = State.NotSelected;
         // Empties the existing lists in place, so any clone that shares them is cleared as well.
         CustomFiles.Clear();
         DisableRepDbCheck = false;
         ScanCustomFiles = false;
         ScanForRootkits = false;
         ScanLPCompleted = false;
         ScanProgramFiles = State.NotSelected;
         ScanSystemFiles = State.NotSelected;
         ScanUserProfiles = false;
         UseRootkitResults = false;
         UserTokens.Clear();
         // As in the constructor, the reputation database flags return to true because
         // OnScanCompleted only ANDs them down; WasSmrAvailable drops to false.
         WasRepDbAvailable = true;
         WasRepDbAvailableDuringScan = true;
         WasSmrAvailable = false;
         BootLogUID = 0;
      }

      /// <summary>
      /// Represent one item to scan in any way necessary.
      /// </summary>
      [Serializable]
      public class CustomItem
      {
         public enum ItemType
         {
            /// <summary>
            /// A single file.
            /// </summary>
            File,

            /// <summary>
            /// A directory.
            /// </summary>
            Directory,
            // the name the threat analysis scan options page uses
            Folder = Directory,
         }

         /// <summary>
         /// Absolute, full path.
         /// </summary>
         public string NativePath { get; set; }

         public bool IncludeSubfolders { get; set; }

         public bool Scanned { get; set; }

         /// <summary>
         /// Example: directory "C:\d" with subfolders gives "C:\d\**\*"; file "C:\d\a.exe" with
         /// subfolders gives "C:\d\**\a.exe".
         /// </summary>
         public string WildcardedPath
         {
            get
            {
               string s = NativePath;

               if (Type == CustomItem.ItemType.Directory)
               {
                  s = Path.Combine(s, "*");
               }

               if (IncludeSubfolders)
               {
                  // Splits off the last segment so "**" is inserted between the folder and the
                  // file name or pattern.
                  string folder = Path.GetDirectoryName(s);
                  string fName = Path.GetFileName(s);

                  // could be "**" or possibly "*.exe" which is handled
                  // by the smr service.
                  return Path.Combine(Path.Combine(folder, "**"), fName);
               }

               return s;
            }
         }

         public string DisplayPath
         {
            get
            {
               return NativePath;
            }
         }

         public ItemType Type { get; set; }

         public string IconPath { get; set; }
      }

      /// <summary>
      /// Order matters to OnScanCompleted, which moves only Selected to Completed.
      /// </summary>
      public enum State
      {
         /// <summary>
         /// Not selected for scanning.
         /// </summary>
         NotSelected,

         /// <summary>
         /// Selected for scanning.
         /// </summary>
         Selected,

         /// <summary>
         /// Ratscan was executed for this selection.
         /// </summary>
         Completed,

         /// <summary>
         /// Selected and cannot be turned off.
         /// </summary>
         Required,

         // Names ThreatScan and the option pages use for the three states above.
         Unselected = NotSelected,
         Disabled = NotSelected,
         Off = NotSelected,
         On = Selected,
         Yes = Selected,
         Unscanned = Selected,
         Scanned = Completed
      }
   }

   public enum SmrType
   {
      Spe,
      Lpa
   }
}

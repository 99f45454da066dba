using Alvovio.Diag.Framework;
using Alvovio.Diag.Tables;

namespace Alvovio.Diag.Smr
{
   /// <summary>
   /// Settings for threat scan come from SMR/Virus tab,
   /// not from command line.
   /// 
   /// Note: this is assigned the following type to use to read
   /// from the database and then the configurations are assigned
   /// into the out-of-the-box constructed ThreatScanSettings.
   /// </summary>
   public class DbThreatScanSettings : DbVarClass<DbThreatScanSettings>
   {
      /// <summary>
      /// Holds the whole settings object so it can be looked up and stored by execution directory;
      /// Read replaces the singleton with this value.
      /// </summary>
      public ThreatScanSettings Settings { get; set; }
   }
}

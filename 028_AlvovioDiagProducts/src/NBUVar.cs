/*
 * Shared NBU variable keys; MasterServer's status check fills in DBDataPath.
 */
namespace Alvovio.Diag.Products { 
   public static class NBUVar
    {
        public const string InstallPath = "NBU.InstallPath";
        public static string DBDataPath;
        public static string DebuLogsPath = "NBUDEBUGLOGS";
    }
}

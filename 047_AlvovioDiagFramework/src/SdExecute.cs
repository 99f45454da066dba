namespace Alvovio.Diag.Framework
{
    /// <summary>
    /// Run levels of a product's script files (SdProdScriptFile.Level): the engine runs Normal and
    /// above in a scan and keeps the levels below it for after a reboot; the product lists give 0.
    /// </summary>
    public static class SdExecute
    {
        public enum ExecLevel
        {
            Normal = 0
        }
    }
}

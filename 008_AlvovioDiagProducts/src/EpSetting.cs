using System;

namespace Alvovio.Diag.Products
{
    /// <summary>
    /// One registry setting that EpSettings checks: the key below the AV root, the value name,
    /// the DWORD it must hold and the texts for a correct and an incorrect value.
    /// </summary>
    class EpSetting
    {
        public String Path { get; set; }
        public String ValueName { get; set; }
        public uint Dword { get; set; }
        public String ErrorStr { get; set; }
        public String OkStr { get; set; }
    }
}

/*
 * Two collectors switch the endpoint product's DebugLogging registry key: enabling writes
 * Enabled=1 together with duration, file size and file count limits, and disabling writes
 * Enabled=0 only. Each Run turns its helper's boolean result into Ok or Error.
 */
using System;

using Alvovio.Diag.Framework;
using Alvovio.Diag.Tables;
using Alvovio.Diag.Framework.Win;

namespace Alvovio.Diag.Products
{
    public class ScEnableSepAutoWpp : Collector
    {
        /// <summary>
        /// Settable limits written to the registry by Enable; they must be set before Run.
        /// </summary>
        public UInt32 DurationMS { get; set; }
        public UInt32 MaxFileSizeMB { get; set; }
        public UInt32 MaxFiles { get; set; }

        public ScEnableSepAutoWpp()
            : base()
        {
            // 600000 ms is ten minutes.
            this.DurationMS = 600000;
            this.MaxFileSizeMB = 50;
            this.MaxFiles = 10;
        }

        public override SdCmdTbl.Status Run()
        {
            if (Enable() == false)
            {
                return SdCmdTbl.Status.Error;
            }

            return SdCmdTbl.Status.Ok;
        }

        /// <summary>
        /// Returns false if the key cannot be opened or if any write throws. Values already written
        /// before a failure remain in place.
        /// </summary>
        public bool Enable()
        {
            try
            {
                // Open up the DebugLogging registry key
                using (WritableRegKey key = WritableRegKey.Open("HKLM\\SOFTWARE\\Alvovio\\Alvovio Endpoint Protection\\DebugLogging",
                    SystemView.Override_32bitand64bit, WritableRegKey.DesiredAccess.Write_and_EnumKeySubKeys, true))
                {
                    // If the key is null, it could not be opened
                    if (key == null)
                    {
                        return false;
                    }

                    // These are always global registry settings!
                    key.SetValue("Enabled", (UInt32)1);
                    // The registry value name MaxFilesizeMB below is spelled differently from the
                    // property; the registry name is the one that gets written.
                    key.SetValue("DurationMS", DurationMS);
                    key.SetValue("MaxFilesizeMB", MaxFileSizeMB);
                    key.SetValue("MaxFiles", MaxFiles);
                }
            }
            catch (Exception)
            {
                return false;
            }

            return true;
        }
    }

    /// <summary>
    /// Writes only Enabled=0, so the duration and size values from Enable stay in the key.
    /// </summary>
    public class ScDisableSepAutoWpp : Collector
    {
        public override SdCmdTbl.Status Run()
        {
            if (Disable() == false)
            {
                return SdCmdTbl.Status.Error;
            }

            return SdCmdTbl.Status.Ok;
        }

        /// <summary>
        /// Success depends entirely on the bool returned by TrySetValue.
        /// </summary>
        public bool Disable()
        {
            // Enabled = 0 Disables the setting
            return WritableRegKey.TrySetValue(
                "HKLM\\SOFTWARE\\Alvovio\\Alvovio Endpoint Protection\\DebugLogging",
                new RegDword("Enabled", 0),
                SystemView.Override_32bitand64bit);
        }

    }
}

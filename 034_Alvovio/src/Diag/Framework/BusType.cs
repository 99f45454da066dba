namespace Alvovio.Diag.Framework
{

    public enum BusType
    {
        /// <summary>
        /// Numbers follow declaration order from Unknown = 0 (USB is 7, Spaces 16). Inserting or
        /// moving a member renumbers every later one.
        /// </summary>
        Unknown = 0x00, // Unknown bus type.
        SCSI,           // SCSI bus. REQUIRED
        ATAPI,          // ATAPI bus. OBSOLETE
        ATA,            // ATA bus. OBSOLETE
        IEEE1394,       // IEEE-1394 bus.
        SSA,            // SSA bus. REQUIRED
        Fibre,          // Fibre Channel bus. REQUIRED
        USB,            // USB bus.  REQUIRED
        RAID,           // RAID bus.
        iSCSI,          // iSCSI bus. REQUIRED
        SAS,            // Serial Attached SCSI(SAS) bus. REQUIRED
        SATA,           // Serial ATA(SATA) bus. REQUIRED
        SD,             // SD(Secure Digital) bus. REQUIRED
        MMC,            // MMC(MultiMediaCard/eMMC) bus. REQUIRED
        Virtual,        // Microsoft Virtual Disk bus. WS08 (Windows Server 2008)
        FileBackedVirtual,// Virtual File-Backed Disk. WS08R2 (Windows Server 2008 R2)
        Spaces,            // Storage Space Disk. W2012 (Windows Server 2012)
        /// <summary>
        /// Same value as USB (7), differing only in case.
        /// </summary>
        Usb = USB,
    }
}

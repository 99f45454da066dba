namespace Alvovio.Diag.Tables
{
    /// <summary>
    /// Names that 037's RBP_BackupRights aliases (TblTest, TblReg); no caller uses a member of them.
    /// </summary>
    public static class SdRptTestTbl
    {
    }

    public static class SdRegInfoTbl
    {
    }
}

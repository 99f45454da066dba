namespace Alvovio.Diag.Os
{
    using Alvovio.Help;
    using Alvovio.Diag.Framework;
    using System;
    using System.IO;
    using System.Runtime.InteropServices;
    using System.Security;
    using System.Text;

    /// <summary>
    /// 讀寫 boot.ini 中的安全模式開機選項
    /// </summary>
    internal class BootINIHelper
    {
        #region Native API
        //// Registry  
        //// kernel32.dll WriteProfileSection, GetProfileSection, WriteProfileString, GetPrivateProfileString 
        //// http://msdn.microsoft.com/en-us/library/ms724353(VS.85).aspx
        //// http://www.codeproject.com/KB/cs/regkit.aspx
        //// http://www.planetsourcecode.com/vb/scripts/ShowCode.asp?txtCodeId=2616&lngWId=-1
        //// http://www.pinvoke.net/default.aspx/kernel32.getprivateprofilesection
        ////
        //// GetPrivateProfileString 命令，其格式如下：
        //// GetPrivateProfileString( lpApplicationName, lpKeyName, lpDefault, lpReturnedString, nSize, lpFileName )
        //// 各個參數的指定如下：
        //// lpApplicationName:  需要取得的資料所屬的組名
        //// lpKeyName: 應有欲取得其值的項目名稱
        //// lpDefault: 而當該項目無值時傳回值。
        //// lpReturnedString: 傳回的值
        //// nSize: 讀取資料長度
        //// lpFileName: 要讀取的 Ini 檔名。 若該檔不存在於 Windows 目錄之中時，其全路徑需明確指出。

        /// <summary>
        /// 回傳指定區段中所有項目與資料
        /// </summary>
        /// <param name="lpAppName">區段名稱，不區分大小寫;如果參數為NULL指針則返回INI文件中的全部區段名稱數組</param>
        /// <param name="lpReturnedBuffer">指定的指針</param>
        /// <param name="nSize">所復制的字符串的長度</param>
        /// <param name="lpFileName">INI文件名，注意：此參數如果為NULL則指定獲取一個INI文件中的數據，鍵值是告訴系統查Win.ini文件中的某個區段，作為指示系統目錄的標準，增加了靈活性，使程序更具可移植性。</param>
        /// <returns>實際復制的字符個數（不包括
        /// 結束符）假如不出錯的話，返回值是獲得的字符串的長度，
        /// 出錯則返回0</returns>
        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern int GetPrivateProfileSection(string lpAppName, IntPtr lpReturnedBuffer, uint nSize, string lpFileName);

        /// <summary>
        /// 回傳指定區段中的項目值
        /// </summary>
        /// <param name="lpApplicationName">欲取得檔名存於何區段</param>
        /// <param name="lpKeyName">欲取出檔名的項目</param>
        /// <param name="lpDefault">假如該項目為空時，給定之預設值</param>
        /// <param name="lpReturnedString">實際取出該項目檔名的緩衝區</param>
        /// <param name="nSize">緩衝區的長度指定</param>
        /// <param name="lpFileName">完整路徑的 INI 檔名</param>
        /// <returns>成功時傳回所取出檔名緩衝區的長度，失敗則傳回零。</returns>
        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern uint GetPrivateProfileString(
            string lpApplicationName,
            string lpKeyName,
            string lpDefault,
            StringBuilder lpReturnedString,
            uint nSize,
            string lpFileName
            );

        /// <summary>
        /// 依據所指定的 Application 區段及其 Key 項目來寫入值
        /// </summary>
        /// <param name="lpAppName">欲寫入檔名的區段名</param>
        /// <param name="lpKeyName">欲寫入檔名的項目名</param>
        /// <param name="lpString">欲寫入檔名的值</param>
        /// <param name="lpFileName">寫入的 INI 檔案完整路徑。如該檔不存在系統會自動產生此檔案。</param>
        /// <returns>成功傳回非零值，不成功則傳回零。</returns>
        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool WritePrivateProfileString(
            string lpAppName,
            string lpKeyName,
            string lpString,
            string lpFileName);

        #endregion

        internal static readonly string S_BOOTINTI_PATH_FORMAT = "{0}\\boot.ini";
        internal static readonly string S_APP_NAME = "operating systems";
        internal static readonly string S_SAFE_BOOT_NETWORK = "/safeboot:network";

        // boot.ini 的設定
        //// [operating systems]
        //// multi (0)disk (0)rdisk (0)partition (1)\WINDOWS="Microsoft Windows XP Professional D" /fastdetect /PRIVILEGED
        //// multi (0)disk (0)rdisk (0)partition (1)\WINDOWS="Microsoft Windows XP Professional C" /fastdetect /NoExecute=Optin /safeboot:minimal /PRIVILEGED
        //// multi (0)disk (0)rdisk (0)partition (1)\WINDOWS="Microsoft Windows XP Professional B" /fastdetect /NoExecute=Optin /PRIVILEGED
        //// multi (0)disk (0)rdisk (0)partition (1)\WINDOWS="Microsoft Windows XP Professional A" /fastdetect /PRIVILEGED
        private string _BootINIPath;

        /// <summary>
        /// Constructor of the BootINIHelper class
        /// </summary>
        public BootINIHelper()
        {
            // boot.ini is looked for at the root of the drive that holds the Windows folder.
            // Path.GetPathRoot returns something like "C:\", so the formatted path contains a
            // doubled backslash.
            string osDrive = Path.GetPathRoot(Environment.GetFolderPath(Environment.SpecialFolder.Windows));
            string filePath = string.Format(S_BOOTINTI_PATH_FORMAT, osDrive);
            // When the file is missing, _BootINIPath stays null and FindKeyName returns null, so
            // both public methods return false.
            if (File.Exists(filePath))
            {
                this._BootINIPath = filePath;
            }
        }

        #region PublicMethod

        /// <summary>
        /// Enables the safe mode boot with networking.
        /// </summary>
        /// <returns>True if successful, otherwise false</returns>
        public bool EnableSafeModeBootWithNetworking()
        {
            string key = this.FindKeyName();
            if (string.IsNullOrEmpty(key))
            {
                return false;
            }

            // No check for an existing entry: enabling twice appends "/safeboot:network" a second
            // time.
            return this.WriteChanges(key, S_SAFE_BOOT_NETWORK, false);
        }

        /// <summary>
        /// Disables the safe mode boot with networking.
        /// </summary>
        /// <returns>True if successful, otherwise false</returns>
        public bool DisableSafeModeBootWithNetworking()
        {
            string key = this.FindKeyName();
            if (string.IsNullOrEmpty(key))
            {
                return false;
            }

            // Returns false when the entry does not contain the option, not only when a write
            // fails.
            return this.WriteChanges(key, S_SAFE_BOOT_NETWORK, true);
        }

        #endregion

        #region PrivateMethod
        /// <summary>
        /// Writes the changes.
        /// </summary>
        /// <param name="key">value: pass the key return by the FindKeyName() Method </param>
        /// <param name="sSafeBootOption">The safe boot option to add or remove</param>
        /// <param name="bRemove">True to remove the safemode option, false to add</param>
        /// <returns>True if successful, otherwise false</returns>
        private bool WriteChanges(string key, string sSafeBootOption, bool bRemove)
        {
            string value = this.ReadKeyValue(key);
            // An empty value means the key is missing or the read failed; nothing is written then.
            if (string.IsNullOrEmpty(value))
            {
                return false;
            }

            if (bRemove)
            {
                if (value.Contains(sSafeBootOption))
                {
                    // Replace removes every occurrence but leaves the space that came before it in
                    // place.
                    value = value.Replace(sSafeBootOption, string.Empty);
                    return WritePrivateProfileString(S_APP_NAME, key, value, this._BootINIPath);
                }
                else
                {
                    return false;
                }
            }
            else
            {
                // The option is appended after a single space at the end of the existing value.
                value = string.Format("{0} {1}", value, sSafeBootOption);
                return WritePrivateProfileString(S_APP_NAME, key, value, this._BootINIPath);
            }
        }

        /// <summary>
        /// Reads the key value.
        /// </summary>
        /// <param name="key">The key.</param>
        /// <returns>The value for the key.</returns>
        private string ReadKeyValue(string key)
        {
            // The 2048 passed as nSize matches this capacity; values longer than that are cut off
            // by GetPrivateProfileString.
            StringBuilder myKeyValue = new StringBuilder(2048);

            //// Retrieve the string for the default login item
            GetPrivateProfileString(S_APP_NAME, key, string.Empty, myKeyValue, 2048, this._BootINIPath);

            return myKeyValue.ToString();
        }

        /// <summary>
        /// Finds the name of the key return by the function is used to pass to the GetPrivateProfileString so it knows which value to read or to edit for that section.
        /// </summary>
        /// <returns>
        /// 使用範例:
        /// 傳回 multi (0)disk (0)rdisk (0)partition (2)\WINDOWS 範例
        /// lpAppName = "operating systems";
        /// lpKeyName = "multi (0)disk (0)rdisk (0)partition (2)\\WINDOWS";
        /// </returns>
        private string FindKeyName()
        {
            string key = null;

            if (string.IsNullOrEmpty(this._BootINIPath))
            {
                return key;
            }

            // 32767 characters, with 2 bytes allocated per character. The ANSI read below only
            // uses the first part of the buffer.
            uint max = 32767;
            IntPtr pReturnedString = Marshal.AllocCoTaskMem((int)(max * 2));
            int bytesReturned = GetPrivateProfileSection(S_APP_NAME, pReturnedString, max, this._BootINIPath);

            // A return of nSize - 2 means the section did not fit in the buffer, so a cut-off
            // result is discarded rather than parsed.
            if (bytesReturned == 0 || bytesReturned == max - 2)
            {
                Marshal.FreeCoTaskMem(pReturnedString);
                return key;
            }

            // The section comes back as key=value entries separated by NUL characters. Dropping
            // the last character strips one terminator before the split.
            string value = Marshal.PtrToStringAnsi(pReturnedString, bytesReturned - 1);

            foreach (string content in value.Split('\0'))
            {
                // Only the first entry that starts with "multi" and contains "partition" is used,
                // and the key is the text before its "=".
                if (content.StartsWith("multi") && content.Contains("partition"))
                {
                    // IndexOf returns -1 when an entry has no "=", and Substring then throws.
                    int length = content.IndexOf("=");
                    key = content.Substring(0, length);
                    break;
                }
            }

            Marshal.FreeCoTaskMem(pReturnedString);
            return key;
        }
        #endregion
    }
}

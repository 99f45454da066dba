namespace Alvovio.Diag.Os
{
    using System.Collections.Generic;
    using Alvovio.Diag.Framework;
    using System;

    /// <summary>
    /// Class SdSystemIdentify. <see cref="Alvovio.Diag.Framework.SdOs.ReadName(string,Alvovio.Diag.Framework.SdOs.OsPlatformType)"/>
    /// </summary>
    public class SdSystemIdentify
    {
        /// <summary>
        /// Gets or sets the type of the platform.
        /// </summary>
        /// <value>The type of the platform.</value>
        public SdOs.OsPlatformType PlatformType { get; set; }

        /// <summary>
        /// Gets or sets the type of the os.
        /// </summary>
        /// <value>The type of the os.</value>
        public SdOs.OsType OsType { get; set; }

        /// <summary>
        /// Gets or sets the name.
        /// <code>
        /// 名稱不屬於語系檔，因為來自 Selsarex 官方的設定檔，官方設定中並無語系檔的機制
        /// Name (English, no "LTS"), e.g. Win8
        /// </code>
        /// </summary>
        /// <value>The name.</value>
        public string Name { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="SdSystemIdentify"/> class.
        /// </summary>
        /// <param name="platformType">Type of the platform.</param>
        /// <param name="osType">Type of the os.</param>
        /// <param name="name">The name. 來自 Selsarex 官方的設定檔，官方設定中並無語系檔的機制</param>
        public SdSystemIdentify(SdOs.OsPlatformType platformType, SdOs.OsType osType, string name)
        {
            this.PlatformType = platformType;
            this.OsType = osType;
            this.Name = name;
        }

        /// <summary>
        /// Finds the specified id STR.
        /// </summary>
        /// <param name="idStr">The id STR.</param>
        /// <param name="platformType">Type of the platform.</param>
        /// <returns>SdSystemIdentify.</returns>
        public static SdSystemIdentify Find(string idStr, SdOs.OsPlatformType platformType)
        {
            // Convert.ToInt32 throws a FormatException on non-numeric text and an
            // OverflowException on values out of range. A null string converts to 0, which has no
            // entry and so returns null.
            int id = Convert.ToInt32(idStr);
            List<SdSystemIdentify> find;
            if (_Dictionary.TryGetValue(id, out find))
            {
                // Each version key holds one Server and one Client entry. The result is null when
                // no entry matches the requested platform type.
                return find.Find(p => p.PlatformType == platformType);
            }
            return null;
        }

        /// <summary>
        /// Keys are major*10 + minor. For example, 6.1 gives 61 and 10.0 gives 100.
        /// </summary>
        private static readonly Dictionary<int, List<SdSystemIdentify>> _Dictionary = new Dictionary<int, List<SdSystemIdentify>>
        {
            // 了解更多: http://msdn.microsoft.com/zh-tw/library/windows/desktop/ms724833(v=vs.85).aspx
            { 60, new List<SdSystemIdentify>()
            {
            { new SdSystemIdentify(SdOs.OsPlatformType.Server, SdOs.OsType.Server2008, "2008") },
            { new SdSystemIdentify(SdOs.OsPlatformType.Client, SdOs.OsType.WindowsVista, "Vista") },
            } },
            { 61, new List<SdSystemIdentify>()
            {
            { new SdSystemIdentify(SdOs.OsPlatformType.Server, SdOs.OsType.Server2008R2, "2008 R2") },
            { new SdSystemIdentify(SdOs.OsPlatformType.Client, SdOs.OsType.Windows7, "7") },
            } },
            { 62, new List<SdSystemIdentify>()
            {
            { new SdSystemIdentify(SdOs.OsPlatformType.Server, SdOs.OsType.Server2012, "Server 2012") },
            { new SdSystemIdentify(SdOs.OsPlatformType.Client, SdOs.OsType.Windows8, "8") }
            } },
            { 63, new List<SdSystemIdentify>()
            {
            { new SdSystemIdentify(SdOs.OsPlatformType.Server, SdOs.OsType.Server2012R2, "2012 R2") },
            { new SdSystemIdentify(SdOs.OsPlatformType.Client, SdOs.OsType.Windows81, "8.1") }
            } },
            { 100, new List<SdSystemIdentify>()
            {
            { new SdSystemIdentify(SdOs.OsPlatformType.Server, SdOs.OsType.Server2016, "Server 2016") },
            { new SdSystemIdentify(SdOs.OsPlatformType.Client, SdOs.OsType.Windows10, "10") },
            } }
        };
    }
}

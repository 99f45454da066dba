/*
 * Holds install info for the product, such as ProductPath, that is stored in Db and read back
 * through the DbVarClass base.
 */
using Alvovio.Diag;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Framework.Win;
using Alvovio.Diag.Tables;


namespace Alvovio.Diag.Products
{
    #region VipAccessCommonInfo

    public class VipAccessCommonInfo : DbVarClass<VipAccessCommonInfo>
    {
        public enum MapNames
        {
            RegProductPath
        };
        protected override string Dll { get { return "VipAccess.dll"; } }
        /// <summary>
        /// For example, RegProductPath gives "VipAccessDesktop.RegProductPath".
        /// </summary>
        public static string GetMapStringName(MapNames mapName)
        {
            return VipAccess.ProductShortName + "." + mapName.ToString();
        }
        public string ProductPath { get; set; }
    }
    #endregion
}

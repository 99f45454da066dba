namespace Alvovio.Diag.Products
{
    using System.Xml.XPath;
    using Alvovio.Diag.Database;
    using Alvovio.Diag.Database.ProdScan;
    using Alvovio.Diag.Framework;
    using Alvovio.Diag.Framework.Grid;
    using Alvovio.Diag.Tables;

    /// <summary>Class to handle storage of transport agent property information</summary>
    public class TransPortAgentClass : Framework.ScriptItem
    {
        /// <summary>
        /// Name of the transport agent whose properties this item stores.
        /// </summary>
        public string AgentName { get; set; }
    }
}

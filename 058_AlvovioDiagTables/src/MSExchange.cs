namespace Alvovio.Diag.Tables
{
    /// <summary>
    /// This class will have MicroSoft Exchange server details
    /// </summary>
    public class MSExchange : Framework.TableRow<MSExchange, MSExchangeTbl>
    {
        /// <summary>
        /// key in Exchange DB
        /// </summary>
        [Framework.FieldProperty(typeof(MSExchangeTbl), MSExchangeTbl.Fields.sKey_LTH)]
        public string sKey { get; set; }

        /// <summary>
        /// Value of Key in Exchange DB
        /// </summary>
        [Framework.FieldProperty(typeof(MSExchangeTbl), MSExchangeTbl.Fields.sValue_LTH)]
        public string sValue { get; set; }

        /// <summary>
        /// Node number on which these key/values occured
        /// </summary>
        [Framework.FieldProperty(typeof(MSExchangeTbl), MSExchangeTbl.Fields.iNodeNumber_LTH)]
        public int iNodeNumber { get; set; }

        /// <summary>
        /// Command name with which these key/values called
        /// </summary>
        [Framework.FieldProperty(typeof(MSExchangeTbl), MSExchangeTbl.Fields.sCmdName_LTH)]
        public string sCmdName { get; set; }

        /// <summary>
        /// Leaves strings null and the node number zero until they are filled.
        /// </summary>
        public MSExchange() { }
    };
}

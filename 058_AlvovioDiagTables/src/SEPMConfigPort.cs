/*
 * Maps rows of the SEPMConfigPortsTbl table to SEPMConfigPort objects and looks up the ports
 * configured for a product. SEPMConfigPortsTbl supplies the table name, the Field objects and the
 * typed column enum that the row class's attributes and queries refer to. The two list lookups
 * build the same Sql, filtered on one product and selecting the AllColumns list. One returns every
 * matching row, or null on error. The other keeps only the first row for each port number, or
 * returns an empty list on error. LookupConfigPort narrows the filter to one product and one port
 * name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Alvovio.Diag.Framework;

namespace Alvovio.Diag.Tables
{
    /// <summary>
    /// Each property's FieldProperty attribute ties it to a column of SEPMConfigPortsTbl through
    /// that column's Fields enum value.
    /// </summary>
    public class SEPMConfigPort : TableRow<SEPMConfigPort, SEPMConfigPortsTbl>
    {
        [FieldProperty(typeof(SEPMConfigPortsTbl), SEPMConfigPortsTbl.Fields.Port_LTH)]
        public int Port { get; set; }

        [FieldProperty(typeof(SEPMConfigPortsTbl), SEPMConfigPortsTbl.Fields.Product_LTH)]
        public string Product { get; set; }

        [FieldProperty(typeof(SEPMConfigPortsTbl), SEPMConfigPortsTbl.Fields.Source_LTH)]
        public string Source { get; set; }

        [FieldProperty(typeof(SEPMConfigPortsTbl), SEPMConfigPortsTbl.Fields.PortName_LTHD)]
        public string PortName { get; set; }

        [FieldProperty(typeof(SEPMConfigPortsTbl), SEPMConfigPortsTbl.Fields.PortType_LTH)]
        public string PortType { get; set; }

        [FieldProperty(typeof(SEPMConfigPortsTbl), SEPMConfigPortsTbl.Fields.PortSide_LTHD)]
        public string PortSide { get; set; }

        [FieldProperty(typeof(SEPMConfigPortsTbl), SEPMConfigPortsTbl.Fields.PortState_LTHD)]
        public string PortState { get; set; }

        [FieldProperty(typeof(SEPMConfigPortsTbl), SEPMConfigPortsTbl.Fields.PortStateTally_LTHD)]
        public string PortStateTally { get; set; }

        [FieldProperty(typeof(SEPMConfigPortsTbl), SEPMConfigPortsTbl.Fields.OwningExe_LTH)]
        public string OwningExe { get; set; }

        /// <summary>
        /// This attribute names two columns, the Int32 UseTypeI and the string UseType_LTHD, for
        /// the one enum property.
        /// </summary>
        [FieldProperty(typeof(SEPMConfigPortsTbl), SEPMConfigPortsTbl.Fields.UseTypeI, SEPMConfigPortsTbl.Fields.UseType_LTHD)]
        public SEPMConfigPortsTbl.UseType UseType { get; set; }

        public SEPMConfigPort() { }

        /// <summary>
        /// Get the configured ports for a product, keeping only the first row for each port number.
        /// An empty list is returned if the lookup fails.
        /// </summary>
        /// <param name="ProductName"></param>
        public static List<SEPMConfigPort> LookupProductConfigPorts(Db db, string ProductName)
        {
            // Rows are collected in query order, and a port number enters this list only once.
            List<SEPMConfigPort> RetPorts = new List<SEPMConfigPort>();
            try
            {
                Sql Sql = new Sql(db, SEPMConfigPortsTbl.ToString());
                Sql.Where.And<string>(SEPMConfigPortsTbl.Product_LTH, SqlWhere.Operator.Equal, ProductName);
                Sql.AddFields(AllColumns);

                // Duplicates are dropped here rather than in SQL: for rows with ports 80, 443, 80,
                // the second 80 row is skipped, leaving the 80 and 443 rows in that order.
                ICollection<SEPMConfigPort> Ports = SEPMConfigPort.LookupList(Sql);
                foreach (SEPMConfigPort port in Ports)
                {
                    bool found = RetPorts.Exists(TestPort(port.Port));
                    if (!found)
                    {
                        RetPorts.Add(port);
                    }
                }
                return RetPorts;
            }
            catch (System.Exception)
            {
                // Any exception from building or running the query yields an empty list, so a
                // failure looks the same as a product with no configured ports.
                return new List<SEPMConfigPort>();
            }
        }
        /// <summary>
        /// Get all the configured ports for a product. It is normal to configure multiple ports for the same product.
        /// Null is returned if the lookup fails.
        /// </summary>
        public static ICollection<SEPMConfigPort> LookupAllProductConfigPorts(Db db, string ProductName)
        {
            // This stays null if LookupList throws, because the empty catch below leaves it unset.
            ICollection<SEPMConfigPort> RetPorts = null;
            try
            {
                Sql Sql = new Sql(db, SEPMConfigPortsTbl.ToString());
                Sql.Where.And<string>(SEPMConfigPortsTbl.Product_LTH, SqlWhere.Operator.Equal, ProductName);
                Sql.AddFields(AllColumns);

                RetPorts = SEPMConfigPort.LookupList(Sql);
            }
            catch (System.Exception)
            {
            }
            return RetPorts;
        }

        /// <summary>
        /// Builds a predicate that captures the port number, so that List.Exists can test each row
        /// already collected against it.
        /// </summary>
        private static Predicate<SEPMConfigPort> TestPort(int port)
        {
            return delegate(SEPMConfigPort SEPMPort)
            {
                return SEPMPort.Port == port;
            };
        }

        /// <summary>
        /// Matches on product and port name together. Unlike the list lookups, this method catches
        /// no exception, so whatever the base Lookup throws reaches the caller.
        /// </summary>
        public static SEPMConfigPort LookupConfigPort(Db db, string ProductName, string PortName)
        {
            SqlWhere sw = new SqlWhere();
            sw.And<string>(SEPMConfigPortsTbl.Product_LTH, SqlWhere.Operator.Equal, ProductName);
            sw.And<string>(SEPMConfigPortsTbl.PortName_LTHD, SqlWhere.Operator.Equal, PortName);
            return Lookup(db, sw);
        }

        /// <summary>
        /// Columns selected by both list lookups; UseType is fetched through both its integer
        /// column and its string column.
        /// </summary>
        static private Field[] AllColumns = new Field[] { SEPMConfigPortsTbl.Port_LTH, SEPMConfigPortsTbl.Product_LTH, SEPMConfigPortsTbl.Source_LTH, SEPMConfigPortsTbl.PortName_LTHD, SEPMConfigPortsTbl.PortType_LTH, SEPMConfigPortsTbl.PortSide_LTHD, SEPMConfigPortsTbl.PortState_LTHD, SEPMConfigPortsTbl.OwningExe_LTH, SEPMConfigPortsTbl.UseTypeI, SEPMConfigPortsTbl.UseType_LTHD };
    }

    public class SEPMConfigPortsTbl : Table
    {
        private const string _tableName = "SEPMConfigPortsTbl";
        /// <summary>
        /// Hides object.ToString with a static method, so callers can pass the table name to Sql
        /// without an instance.
        /// </summary>
        public static new string ToString() { return _tableName; }
        public Fields Columns { get; private set; }

        /// <summary>
        /// Each accessor builds a new Field that pairs the table name with a column enum value, for
        /// use in Sql and SqlWhere.
        /// </summary>
        public static Field Port_LTH { get { return new Field(_tableName, Fields.Port_LTH); } }
        public static Field Product_LTH { get { return new Field(_tableName, Fields.Product_LTH); } }
        public static Field Source_LTH { get { return new Field(_tableName, Fields.Source_LTH); } }
        public static Field PortName_LTHD { get { return new Field(_tableName, Fields.PortName_LTHD); } }
        public static Field PortType_LTH { get { return new Field(_tableName, Fields.PortType_LTH); } }
        public static Field PortSide_LTHD { get { return new Field(_tableName, Fields.PortSide_LTHD); } }
        public static Field PortState_LTHD { get { return new Field(_tableName, Fields.PortState_LTHD); } }
        public static Field PortStateTally_LTHD { get { return new Field(_tableName, Fields.PortStateTally_LTHD); } }
        public static Field OwningExe_LTH { get { return new Field(_tableName, Fields.OwningExe_LTH); } }
        public static Field UseTypeI { get { return new Field(_tableName, Fields.UseTypeI); } }
        public static Field UseType_LTHD { get { return new Field(_tableName, Fields.UseType_LTHD); } }

        /// <summary>
        /// NotUsed and Used are aliases: NotUsed equals Optional (0) and Used equals Required (1),
        /// so each pair names the same stored number.
        /// </summary>
        public enum UseType { Optional, Required,
            NotUsed = Optional, Used = Required } // EPConsole's port lists

        /// <summary>
        /// Storage type of each column: Port_LTH and UseTypeI are Int32, and all the others are
        /// strings.
        /// </summary>
        public enum Fields
        {
            [FieldEnum(FieldType.Int32)]    Port_LTH,
            [FieldEnum(FieldType.String)]   Product_LTH,
            [FieldEnum(FieldType.String)]   Source_LTH,
            [FieldEnum(FieldType.String)]   PortName_LTHD,
            [FieldEnum(FieldType.String)]   PortType_LTH,
            [FieldEnum(FieldType.String)]   PortSide_LTHD,
            [FieldEnum(FieldType.String)]   PortState_LTHD,
            [FieldEnum(FieldType.String)]   PortStateTally_LTHD,
            [FieldEnum(FieldType.String)]   OwningExe_LTH,
            [FieldEnum(FieldType.Int32)]    UseTypeI,
            [FieldEnum(FieldType.String)]   UseType_LTHD
        }
    }

}

/*
 * Flattens selected attributes of a site XML document into SemSite as name/value rows. Each _Items
 * entry names an element path and its attributes. Insert writes one row per attribute, or, for
 * paths with an ArrayKeyAttribute, one row per matching element. Each row holds the stored name,
 * the site name and Id, the attribute name, the value, and the XPath it came from.
 */
using System;
using System.Collections.Generic;
using Alvovio.Diag.Framework;
using System.Xml;

namespace Alvovio.Diag.Products
{
    internal class TableSemSite : TableFromXml
    {
        /// <summary>
        /// Order matters: InsertRow fills these columns by index 0 to 5.
        /// </summary>
        static readonly List<string> _ColumnNames = new List<string> { "SepPasName", "Name", "ID", "Attribute_Name", "Attribute_Value", "XML_FullPath" };

        /// <summary>
        /// In each entry, PasName is the name stored in column 0 and Default is the value used when
        /// the attribute is missing. The LogSettingEntity entry sets ArrayKeyAttribute, so each
        /// matching element adds rows named like "MaxLogSize.X", where X is its LogType attribute.
        /// </summary>
        static readonly List<DbXmlPath> _Items = new List<DbXmlPath>
        {
            new DbXmlPath
            {
                // Paths are absolute XPath expressions from the document root; GetPath appends
                // "/@" and the attribute name.
                XmlPath="/SemSite",
                Attributes = new List<DbXmlAttribute>
                {
                    new DbXmlAttribute("Suspended") { PasName="Suspended", Default="0" }
                }
            },
            new DbXmlPath
            {
                XmlPath="/SemSite/AppLearning",
                Attributes = new List<DbXmlAttribute>
                {
                    new DbXmlAttribute("Enable") { PasName="EnableAppLearning", Default="0" }
                }
            },
            new DbXmlPath
            {
                XmlPath="/SemSite/Backup",
                Attributes = new List<DbXmlAttribute>
                {
                    new DbXmlAttribute("BackupMasterServer"),
                    new DbXmlAttribute("MaxBackupHistory")
                }
            },
            new DbXmlPath
            {
                XmlPath="/SemSite/Backup/BackupContent",
                Attributes = new List<DbXmlAttribute>
                {
                    new DbXmlAttribute("Content")
                }
            },
            new DbXmlPath
            {
                XmlPath="/SemSite/Backup/Schedule",
                Attributes = new List<DbXmlAttribute>
                {
                    new DbXmlAttribute("Enable") { PasName="ScheduleEnable" },
                    new DbXmlAttribute("SimpleFrequency"),
                    new DbXmlAttribute("StartDayOfWeek"),
                    new DbXmlAttribute("StartHour"),
                    new DbXmlAttribute("StartMinute")
                }
            },
            new DbXmlPath
            {
                XmlPath="/SemSite/LogStorage/LogSettingEntity",
                ArrayKeyAttribute = "LogType",
                Attributes = new List<DbXmlAttribute>
                {
                    new DbXmlAttribute("MaxLogSize"),
                    new DbXmlAttribute("MaxLogDays")
                }
            },
            new DbXmlPath
            {
                XmlPath="/SemSite/LuConfig",
                Attributes = new List<DbXmlAttribute>
                {
                    new DbXmlAttribute("NumberOfRevisions") { Default="0" },
                    new DbXmlAttribute("ExtractFullPackage")
                }
            },
            new DbXmlPath
            {
                XmlPath="/SemSite/LuConfig/LuDownloadSchedule",
                Attributes = new List<DbXmlAttribute>
                {
                    new DbXmlAttribute("Frequency") { PasName="Frequency", Default="HOURLY" },
                    new DbXmlAttribute("FrequencyInterval") { PasName="FrequencyInterval", Default="240" },
                    new DbXmlAttribute("SpecifyTimeRange"),
                    new DbXmlAttribute("DayOfWeek"),
                    new DbXmlAttribute("StartTime"),
                    new DbXmlAttribute("EndTime"),
                    new DbXmlAttribute("AllowRetry"),
                    new DbXmlAttribute("RetryWindow"),
                    new DbXmlAttribute("RetryInterval")
                }
            },
            new DbXmlPath
            {
                XmlPath="/SemSite/LuConfig/LuContentSourceInfo",
                Attributes = new List<DbXmlAttribute>
                {
                    new DbXmlAttribute("LiveUpdateServerType") { PasName="LiveUpdateServerType", Default="ALVOVIO" },
                }
            },
            new DbXmlPath
            {
                XmlPath="/SemSite/SiteDBMaintenance/TransactionLogTaskSettings",
                Attributes = new List<DbXmlAttribute>
                {
                   new DbXmlAttribute("Enable") { PasName="DBTransEnable" }
                }
            },
            new DbXmlPath
            {
                XmlPath="/SemSite/SiteDBMaintenance/TransactionLogTaskSettings/Schedule",
                Attributes = new List<DbXmlAttribute>
                {
                    new DbXmlAttribute("Enable") { PasName="DBTransSchedEnable" },
                    new DbXmlAttribute("SimpleFrequency") { PasName="DBTransSchedSimpleFrequency" },
                    new DbXmlAttribute("FrequencyInterval") { PasName="DBTransSchedFrequencyInterval" },
                    new DbXmlAttribute("StartDayOfWeek") { PasName="DBTransSchedStartDayOfWeek" },
                    new DbXmlAttribute("StartHour") { PasName="DBTransSchedStartHour" },
                    new DbXmlAttribute("StartMinute") { PasName="DBTransSchedStartMinute" },
                }
            },
        };

        internal TableSemSite(XmlDocument xmlDoc, SemSite semSite)
            : base(xmlDoc, semSite, "SemSite", _ColumnNames)
        {
        }

        /// <summary>
        /// Called to insert the data from the XML into a database.
        /// </summary>
        internal override void Insert(Db db)
        {
            foreach (var xmlPath in _Items)
                foreach (var attribute in xmlPath.Attributes)
                    InsertRow(xmlPath, attribute);

            DataTable.Insert(db);
        }

        /// <summary>
        /// The path column stores the attribute XPath without any key. All elements of an array
        /// therefore share one path, and only the column-0 name tells them apart.
        /// </summary>
        private void InsertRow(DbXmlPath xmlPath, DbXmlAttribute attribute)
        {
            if (string.IsNullOrEmpty(xmlPath.ArrayKeyAttribute))
            {
                var path = GetPath(xmlPath.XmlPath, attribute);
                InsertRow(attribute, GetValue(xmlPath.XmlPath, attribute), path);
            }
            else
            {
                // Insert a row for each element found in the array.
                var path = GetPath(xmlPath.XmlPath, attribute);
                foreach (var pair in GetArrayValues(xmlPath.XmlPath, attribute, xmlPath.ArrayKeyAttribute))
                    InsertRow(attribute, pair.Value, path, (attribute.PasName ?? attribute.Attribute) + "." + pair.Key);
            }
        }

        /// <summary>
        /// An explicit pasname, used for array rows, overrides attribute.PasName in column 0.
        /// </summary>
        private void InsertRow(DbXmlAttribute attribute, string value, string path, string pasname = null)
        {
            var row = DataTable.NewRow();
            row[0] = (pasname ?? attribute.PasName);
            row[1] = SemSite.Name;
            row[2] = SemSite.Id;
            row[3] = attribute.Attribute;
            row[4] = value;
            row[5] = path;
            DataTable.Rows.Add(row);
        }
    }
}

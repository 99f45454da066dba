/*
 * Copies Windows Firewall (V2 COM API) products, profiles and rules into database tables and
 * rebuilds them from those tables. Each class has an internal constructor that reads a live COM
 * object, a private constructor that reads a DataRow, a Store method that inserts one row, and
 * static lookups that select the class's columns array and rebuild one object per returned row.
 * List-valued properties are written with Utilities.BuildString using ',' and read back by
 * splitting on ',' with empty entries dropped. Product and rule Store calls Utilities.CollectFile
 * on the executable path and keeps the returned id as FileUID.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

using Alvovio.Diag.Framework;
using Alvovio.Diag.Framework.WinApi;
using Alvovio.Diag.Framework.WinApi.WindowsFirewall;
using Alvovio.Diag.Tables;
using WindowsFirewall = Alvovio.Diag.Framework.WinApi.WindowsFirewall;

#region V2 framework

namespace Alvovio.Diag.Os
{
    public class Fw2Product
    {
        /// <summary>
        /// Order matters: the DataRow constructor reads these by position (0 name, 1 path, 2
        /// categories, 3 file id), so reordering or inserting a column shifts every value it
        /// parses.
        /// </summary>
        static Field[] columns = new Field[]
        {
            WinFw2Products.Name_LTH,
            WinFw2Products.Path_LTH,
            WinFw2Products.RuleCategories_LTH,
            WinFw2Products.FileUID_LTH
        };

        /// <summary>
        /// Builds from the live firewall object; FileUID stays 0 until Store collects the product
        /// executable.
        /// </summary>
        internal Fw2Product(WindowsFirewall.V2.INetFwProduct product)
        {
            DisplayName = product.DisplayName;
            PathToSignedProductExe = product.PathToSignedProductExe;
            RuleCategories = Utilities.BuildArray<NetFwRuleCategory>(product.RuleCategories);
            FileUID = 0;
        }

        Fw2Product(System.Data.DataRow row)
        {
            DisplayName = row[0].ToString();
            PathToSignedProductExe = row[1].ToString();

            // RemoveEmptyEntries makes an empty column yield a zero-length array rather than one
            // empty piece; a stored "1,2" becomes two pieces, "1" and "2".
            string[] categories = row[2].ToString().Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
            RuleCategories = new NetFwRuleCategory[categories.Length];
            for (int i = 0; i < categories.Length; ++i)
            {
                // Each piece goes through SdConvert.ChangeType<int> with 0 as its second argument,
                // then is cast to the enum; the cast accepts any int, defined member or not.
                RuleCategories[i] = (NetFwRuleCategory)SdConvert.ChangeType<int>(categories[i], 0);
            }

            FileUID = SdConvert.ChangeType<int>(row[3], 0);
        }

        public String DisplayName
        {
            get;
            private set;
        }

        public String PathToSignedProductExe
        {
            get;
            private set;
        }

        public NetFwRuleCategory[] RuleCategories
        {
            get;
            private set;
        }

        public Int64 FileUID
        {
            get;
            private set;
        }

        /// <summary>
        /// CollectFile runs before Insert so the row carries the file id; it also overwrites
        /// FileUID on this object, so a product built from COM gets its id only after this call.
        /// </summary>
        public void Store(Db db)
        {
            Sql<WinFw2Products> add_product = new Sql<WinFw2Products>(db);
            add_product.AddField(WinFw2Products.Name_LTH, DisplayName);
            add_product.AddField(WinFw2Products.Path_LTH, PathToSignedProductExe);

            FileUID = Utilities.CollectFile(db, PathToSignedProductExe);
            add_product.AddField(WinFw2Products.FileUID_LTH, FileUID);

            add_product.AddField(WinFw2Products.RuleCategories_LTH, Utilities.BuildString(RuleCategories, ','));

            add_product.Insert();
        }

        /// <summary>
        /// Selects with no filter, so every stored product row comes back, in whatever order the
        /// query returns them.
        /// </summary>
        public static List<Fw2Product> LookupAll(Db db)
        {
            var result = new List<Fw2Product>();

            Sql<WinFw2Products> lookup = new Sql<WinFw2Products>(db);
            lookup.AddFields(columns);
            System.Data.DataTable r = lookup.ExecuteRows();
            foreach (System.Data.DataRow row in r.Rows)
            {
                result.Add(new Fw2Product(row));
            }

            return result;
        }
    }

    /// <summary>
    /// Corresponds with either Domain, Private, or Public, as advised by the OS
    /// </summary>
    public class Fw2Profile
    {
        /// <summary>
        /// Positional like the product columns: the DataRow constructor reads type at 0, inbound at
        /// 1, outbound at 2, excluded interfaces at 3 and flags at 4.
        /// </summary>
        static Field[] columns = new Field[]
        {
            WinFw2Profiles.Type_LTHD,
            WinFw2Profiles.DefaultInboundAction_LTHD,
            WinFw2Profiles.DefaultOutboundAction_LTHD,
            WinFw2Profiles.ExcludedInterfaces_LTH,
            WinFw2Profiles.Flags_LTH
        };

        /// <summary>
        /// Packs the four boolean settings into one int stored in the Flags column; a profile that
        /// is enabled and blocks all inbound traffic stores 0x0001 | 0x8000 = 0x8001.
        /// </summary>
        private enum Flags
        {
            None = 0x0000,
            FirewallEnabled = 0x0001,
            NotificationsDisabled = 0x0002,
            UnicastResponsesToMulticastBroadcastDisabled = 0x0004,
            BlockAllInboundTraffic = 0x8000,
        }

        /// <summary>
        /// Single backing store for the four boolean properties; it starts at None, so every flag
        /// reads false until set.
        /// </summary>
        Flags m_flags;

        /// <summary>
        /// Queries each setting for one profile type; the four boolean assignments go through
        /// SetFlag and accumulate in m_flags, which starts at None.
        /// </summary>
        internal Fw2Profile(WindowsFirewall.V2.INetFwPolicy2 policy, NetFwProfileType2 type)
        {
            ProfileType = type;

            FirewallEnabled = policy.get_FirewallEnabled(type);
            BlockAllInboundTraffic = policy.get_BlockAllInboundTraffic(type);
            NotificationsDisabled = policy.get_NotificationsDisabled(type);
            UnicastResponsesToMulticastBroadcastDisabled = policy.get_UnicastResponsesToMulticastBroadcastDisabled(type);
            DefaultInboundAction = policy.get_DefaultInboundAction(type);
            DefaultOutboundAction = policy.get_DefaultOutboundAction(type);
            ExcludedInterfaces = Utilities.BuildArray<String>(policy.get_ExcludedInterfaces(type));
            WindowsFirewallWithAdvancedSecurity.FixInterfaceArrayBugWin7x64(ExcludedInterfaces);
        }

        /// <summary>
        /// Assigns m_flags straight from the stored int instead of using the boolean setters, so
        /// all four flags are restored in one step, including any extra bits the stored value
        /// holds.
        /// </summary>
        Fw2Profile(System.Data.DataRow row)
        {
            ProfileType = (NetFwProfileType2)SdConvert.ChangeType<int>(row[0], 0);
            DefaultInboundAction = (NetFwAction)SdConvert.ChangeType<int>(row[1], 0);
            DefaultOutboundAction = (NetFwAction)SdConvert.ChangeType<int>(row[2], 0);
            ExcludedInterfaces = row[3].ToString().Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
            m_flags = (Flags)SdConvert.ChangeType<int>(row[4], 0);
        }

        public NetFwProfileType2 ProfileType
        {
            get;
            private set;
        }

        public bool BlockAllInboundTraffic
        {
            // Masks out one bit; any other bits in m_flags do not affect the result.
            get { return ((m_flags & Flags.BlockAllInboundTraffic) != Flags.None); }
            set { SetFlag(Flags.BlockAllInboundTraffic, value); }
        }

        public bool FirewallEnabled
        {
            get { return ((m_flags & Flags.FirewallEnabled) != Flags.None); }
            set { SetFlag(Flags.FirewallEnabled, value); }
        }

        public bool NotificationsDisabled
        {
            get { return ((m_flags & Flags.NotificationsDisabled) != Flags.None); }
            set { SetFlag(Flags.NotificationsDisabled, value); }
        }

        public bool UnicastResponsesToMulticastBroadcastDisabled
        {
            get { return ((m_flags & Flags.UnicastResponsesToMulticastBroadcastDisabled) != Flags.None); }
            set { SetFlag(Flags.UnicastResponsesToMulticastBroadcastDisabled, value); }
        }

        public NetFwAction DefaultInboundAction
        {
            get;
            private set;
        }

        public NetFwAction DefaultOutboundAction
        {
            get;
            private set;
        }

        public String[] ExcludedInterfaces
        {
            get;
            private set;
        }

        /// <summary>
        /// Enum values are written as ints, and m_flags as one int carries all four booleans, so
        /// the DataRow constructor can cast them back.
        /// </summary>
        public void Store(Db db)
        {
            Sql<WinFw2Profiles> add_profile = new Sql<WinFw2Profiles>(db);
            add_profile.AddField(WinFw2Profiles.Type_LTHD, (int)ProfileType);
            add_profile.AddField(WinFw2Profiles.DefaultInboundAction_LTHD, (int)DefaultInboundAction);
            add_profile.AddField(WinFw2Profiles.DefaultOutboundAction_LTHD, (int)DefaultOutboundAction);
            add_profile.AddField(WinFw2Profiles.ExcludedInterfaces_LTH, Utilities.BuildString(ExcludedInterfaces, ','));
            add_profile.AddField(WinFw2Profiles.Flags_LTH, (int)m_flags);

            add_profile.Insert();
        }

        /// <summary>
        /// Unfiltered like the product lookup, returning every stored profile row.
        /// </summary>
        internal static List<Fw2Profile> LookupAll(Db db)
        {
            var result = new List<Fw2Profile>();

            Sql<WinFw2Profiles> lookup = new Sql<WinFw2Profiles>(db);
            lookup.AddFields(columns);
            System.Data.DataTable r = lookup.ExecuteRows();
            foreach (System.Data.DataRow row in r.Rows)
            {
                result.Add(new Fw2Profile(row));
            }

            return result;
        }

        /// <summary>
        /// Sets or clears only the given bits: with m_flags at 0x8001, SetFlag(FirewallEnabled,
        /// false) leaves 0x8000.
        /// </summary>
        void SetFlag(Flags which_flags, bool new_value)
        {
            if (new_value)
                m_flags |= which_flags;
            else
                m_flags &= ~which_flags;
        }
    }

    public class Fw2Rule
    {
        /// <summary>
        /// Twenty-two positional columns, read by index 0 to 21 in the DataRow constructor; index
        /// 14 (ResolvedGroup) is selected but that constructor does not read it, and FileUID must
        /// stay last at 21.
        /// </summary>
        static Field[] columns = new Field[]
        {
            WinFw2Rules.Profiles_LTHD,
            WinFw2Rules.Service_LTH,
            WinFw2Rules.Name_LTH,
            WinFw2Rules.LocalAddresses_LTH,
            WinFw2Rules.RemoteAddresses_LTH,
            WinFw2Rules.Protocol_LTHD,
            WinFw2Rules.LocalPorts_LTH,
            WinFw2Rules.RemotePorts_LTH,
            WinFw2Rules.Enabled_LTHD,
            WinFw2Rules.IsServiceRule_LTHD,
            WinFw2Rules.EdgeTraversal_LTHD,
            WinFw2Rules.Application_LTH,
            WinFw2Rules.Description_LTH,
            WinFw2Rules.Group_LTH,
            WinFw2Rules.ResolvedGroup_LTH,
            WinFw2Rules.Interfaces_LTH,
            WinFw2Rules.InterfaceTypes_LTH,
            WinFw2Rules.IcmpTypesAndCodes_LTH,
            WinFw2Rules.Action_LTHD,
            WinFw2Rules.Direction_LTHD,
            WinFw2Rules.EdgeTraversalOptions_LTHD,
            WinFw2Rules.FileUID_LTH        
        };

        /// <summary>
        /// Not exposed as a property; it is stored in the IsServiceRule column and decides which of
        /// the two lookups returns this rule.
        /// </summary>
        Boolean IsFromServiceRestrictions;

        /// <summary>
        /// Callers pass true for rules taken from service restrictions; the default false marks an
        /// ordinary rule.
        /// </summary>
        internal Fw2Rule(WindowsFirewall.V2.INetFwRule rule, Boolean from_service_restriction =false)
        {
            Action = rule.Action;
            ApplicationName = rule.ApplicationName;
            Description = rule.Description;
            Direction = rule.Direction;
            EdgeTraversal = rule.EdgeTraversal;
            Enabled = rule.Enabled;
            Grouping = rule.Grouping;
            IcmpTypesAndCodes = Utilities.Split(rule.IcmpTypesAndCodes, ',');
            Interfaces = Utilities.BuildArray<String>(rule.Interfaces);
            InterfaceTypes = Utilities.Split(rule.InterfaceTypes, ',');
            LocalAddresses = Utilities.Split(rule.LocalAddresses, ',');
            LocalPorts = Utilities.Split(rule.LocalPorts, ',');
            Name = rule.Name;
            Profiles = rule.Profiles;
            Protocol = rule.Protocol;
            RemoteAddresses = Utilities.Split(rule.RemoteAddresses, ',');
            RemotePorts = Utilities.Split(rule.RemotePorts, ',');
            ServiceName = rule.ServiceName;

            // Edge traversal options exist only on INetFwRule2; if the cast or the property read
            // throws, the rule records Disabled instead of failing the whole capture.
            try
            {
                var rule2 = (WindowsFirewall.V2.INetFwRule2)rule;
                EdgeTraversalOptions = rule2.EdgeTraversalOptions;
            }
            catch (Exception)
            {
                EdgeTraversalOptions = NetFwEdgeTraversalType.Disabled;
            }

            IsFromServiceRestrictions = from_service_restriction;
            // Set to 0 here; Store replaces it with the id from collecting the application file.
            FileUID = 0;
        }

        /// <summary>
        /// Every list column is split on ',' with empty entries removed, matching how Store joined
        /// them.
        /// </summary>
        Fw2Rule(System.Data.DataRow row)
        {
            char[] separators = new char[] { ',' };
            const StringSplitOptions options = StringSplitOptions.RemoveEmptyEntries;

            Profiles = (NetFwProfileType2)SdConvert.ChangeType<int>(row[0], 0);
            ServiceName = row[1].ToString();
            Name = row[2].ToString();
            LocalAddresses = row[3].ToString().Split(separators, options);
            RemoteAddresses = row[4].ToString().Split(separators, options);
            Protocol = (NetFwIpProtocol)SdConvert.ChangeType<int>(row[5], 0);
            LocalPorts = row[6].ToString().Split(separators, options);
            RemotePorts = row[7].ToString().Split(separators, options);
            Enabled = SdConvert.ChangeType<Boolean>(row[8], false);
            IsFromServiceRestrictions = SdConvert.ChangeType<Boolean>(row[9], false);
            EdgeTraversal = SdConvert.ChangeType<Boolean>(row[10], false);
            ApplicationName = row[11].ToString();
            Description = row[12].ToString();
            Grouping = row[13].ToString();
            // Jumps from 13 to 15: position 14 holds ResolvedGroup, which is not read back, so
            // Grouping comes only from the Group column.
            Interfaces = row[15].ToString().Split(separators, options);
            InterfaceTypes = row[16].ToString().Split(separators, options);
            IcmpTypesAndCodes = row[17].ToString().Split(separators, options);
            Action = (NetFwAction)SdConvert.ChangeType<int>(row[18], 0);
            Direction = (NetFwRuleDirection)SdConvert.ChangeType<int>(row[19], 0);
            EdgeTraversalOptions = (NetFwEdgeTraversalType)SdConvert.ChangeType<int>(row[20], 0);
            FileUID = SdConvert.ChangeType<Int64>(row[21], 0);
        }

        public NetFwAction Action
        {
            get;
            private set;
        }

        public String ApplicationName
        {
            get;
            private set;
        }

        public String Description
        {
            get;
            private set;
        }

        public NetFwRuleDirection Direction
        {
            get;
            private set;
        }

        public Boolean EdgeTraversal
        {
            get;
            private set;
        }

        public Boolean Enabled
        {
            get;
            private set;
        }

        public String Grouping
        {
            get;
            private set;
        }

        public String[] IcmpTypesAndCodes
        {
            get;
            private set;
        }

        public String[] Interfaces
        {
            get;
            private set;
        }

        public String[] InterfaceTypes
        {
            get;
            private set;
        }

        public String[] LocalAddresses
        {
            get;
            private set;
        }

        public String[] LocalPorts
        {
            get;
            private set;
        }

        public String Name
        {
            get;
            private set;
        }

        public NetFwProfileType2 Profiles
        {
            get;
            private set;
        }

        public NetFwIpProtocol Protocol
        {
            get;
            private set;
        }

        public String[] RemoteAddresses
        {
            get;
            private set;
        }

        public String[] RemotePorts
        {
            get;
            private set;
        }

        public String ServiceName
        {
            get;
            private set;
        }

        public NetFwEdgeTraversalType EdgeTraversalOptions
        {
            get;
            private set;
        }

        public Int64 FileUID
        {
            get;
            private set;
        }

        /// <summary>
        /// Field order here does not need to match the columns array because each value is added
        /// with its named field.
        /// </summary>
        public void Store(Db db)
        {
            Sql<WinFw2Rules> add_rule = new Sql<WinFw2Rules>(db);

            add_rule.AddField(WinFw2Rules.Profiles_LTHD, (int)Profiles);
            add_rule.AddField(WinFw2Rules.Service_LTH, ServiceName);
            add_rule.AddField(WinFw2Rules.Name_LTH, Name);
            add_rule.AddField(WinFw2Rules.LocalAddresses_LTH, Utilities.BuildString(LocalAddresses, ','));
            add_rule.AddField(WinFw2Rules.RemoteAddresses_LTH, Utilities.BuildString(RemoteAddresses, ','));
            add_rule.AddField(WinFw2Rules.Protocol_LTHD, (int)Protocol);
            add_rule.AddField(WinFw2Rules.LocalPorts_LTH, Utilities.BuildString(LocalPorts, ','));
            add_rule.AddField(WinFw2Rules.RemotePorts_LTH, Utilities.BuildString(RemotePorts, ','));
            add_rule.AddField(WinFw2Rules.Enabled_LTHD, Enabled);
            add_rule.AddField(WinFw2Rules.IsServiceRule_LTHD, IsFromServiceRestrictions);
            add_rule.AddField(WinFw2Rules.EdgeTraversal_LTHD, EdgeTraversal);
            add_rule.AddField(WinFw2Rules.Application_LTH, ApplicationName);
            add_rule.AddField(WinFw2Rules.Description_LTH, Description);
            add_rule.AddField(WinFw2Rules.Group_LTH, Grouping);
            // Grouping is written to both the group and resolved-group columns.
            add_rule.AddField(WinFw2Rules.ResolvedGroup_LTH, Grouping);
            add_rule.AddField(WinFw2Rules.Interfaces_LTH, Utilities.BuildString(Interfaces, ','));
            add_rule.AddField(WinFw2Rules.InterfaceTypes_LTH, Utilities.BuildString(InterfaceTypes, ','));
            add_rule.AddField(WinFw2Rules.IcmpTypesAndCodes_LTH, Utilities.BuildString(IcmpTypesAndCodes, ','));
            add_rule.AddField(WinFw2Rules.Action_LTHD, (int)Action);
            add_rule.AddField(WinFw2Rules.Direction_LTHD, (int)Direction);
            add_rule.AddField(WinFw2Rules.EdgeTraversalOptions_LTHD, (int)EdgeTraversalOptions);

            // CollectFile runs on ApplicationName before Insert so the row records the file id;
            // this also updates FileUID on the object.
            FileUID = Utilities.CollectFile(db, ApplicationName);
            add_rule.AddField(WinFw2Rules.FileUID_LTH, FileUID);

            add_rule.Insert();
        }

        /// <summary>
        /// Only rows whose IsServiceRule column equals false; rows captured with
        /// from_service_restriction true are left to LookupServiceRules.
        /// </summary>
        internal static List<Fw2Rule> LookupNormalRules(Db db)
        {
            var result = new List<Fw2Rule>();

            Sql<WinFw2Rules> lookup = new Sql<WinFw2Rules>(db);
            lookup.AddFields(columns);
            lookup.Where.And(WinFw2Rules.IsServiceRule_LTHD, SqlWhere.Operator.EqualTo, false);
            System.Data.DataTable r = lookup.ExecuteRows();
            foreach (System.Data.DataRow row in r.Rows)
            {
                result.Add(new Fw2Rule(row));
            }

            return result;
        }

        /// <summary>
        /// Counterpart of LookupNormalRules: only rows whose IsServiceRule column equals true.
        /// </summary>
        internal static List<Fw2Rule> LookupServiceRules(Db db)
        {
            var result = new List<Fw2Rule>();

            Sql<WinFw2Rules> lookup = new Sql<WinFw2Rules>(db);
            lookup.AddFields(columns);
            lookup.Where.And(WinFw2Rules.IsServiceRule_LTHD, SqlWhere.Operator.EqualTo, true);
            System.Data.DataTable r = lookup.ExecuteRows();
            foreach (System.Data.DataRow row in r.Rows)
            {
                result.Add(new Fw2Rule(row));
            }

            return result;
        }
    }
}

#endregion

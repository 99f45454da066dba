/*
 * Collects client group policy settings from a source metadata store and writes them to two
 * destination tables: one row per group and one row per group location. Collect fetches metadata
 * XML for five object types into one dictionary keyed by Id, parses every entry into typed
 * objects, and resolves references through that shared dictionary. It then passes a shared list to
 * Compile on each domain object, and on each group tree no domain references. Only after that does
 * it empty or create the tables and have each collected entry write its own rows. The
 * three-argument constructor lets a child group take its parent's deployment policy and agent
 * policy while using its own path.
 */
using System.Collections.Generic;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Products.SemObjects;

namespace Alvovio.Diag.Products
{
    class SEPM_ClientGroupPolicy
    {
        public string DomainId { get; set; }
        public string GroupPath { get; set; }
        public string SoftwareDeploymentPolicyId { get; set; }

        /// <summary>
        /// When null, Write leaves all seven agent columns unset and writes no location rows for
        /// this group.
        /// </summary>
        public SemAgentPolicy AgentPolicy { get; set; }

        /// <summary>
        /// Root-group constructor: SoftwareDeploymentPolicyId and AgentPolicy stay null until
        /// assigned.
        /// </summary>
        public SEPM_ClientGroupPolicy( string domain_id, string path )
        {
            DomainId = domain_id;
            GroupPath = path;
        }

        /// <summary>
        /// Child-group constructor: the child gets the parent's SemAgentPolicy reference, not a
        /// copy, so both entries point at the same object. A null parent gives the same result as
        /// the two-argument constructor.
        /// </summary>
        public SEPM_ClientGroupPolicy( SEPM_ClientGroupPolicy parent, string domain_id, string new_path )
        {
            DomainId = domain_id;
            GroupPath = new_path;
            if (parent != null)
            {
                SoftwareDeploymentPolicyId = parent.SoftwareDeploymentPolicyId;
                AgentPolicy = parent.AgentPolicy;
            }
        }

        /// <summary>
        /// Inserts one row into SEPM_ClientGroupPolicies, then one row per agent-policy location
        /// into SEPM_ClientGroupLocationPolicies. Location rows repeat DomainId and GroupPath so
        /// they can be matched back to their group row. CreateTables must have run first, because
        /// this method only inserts.
        /// </summary>
        private void Write( Db db )
        {
            // Client Group Policy
            using (var sql = new Sql( db, "SEPM_ClientGroupPolicies" ))
            {
                sql.AddField( "DomainId", DomainId );
                sql.AddField( "GroupPath", GroupPath );
                // The agent columns are added only when a policy exists, so a group without one is
                // stored with just its keys and deployment policy Id.
                if (AgentPolicy != null)
                {
                    sql.AddField( "CommunicationMode", AgentPolicy.CommunicationMode );
                    sql.AddField( "HeartbeatInterval", AgentPolicy.PollModeHeartbeatFrequency );
                    sql.AddField( "RandomizationRange", AgentPolicy.RandomizationRange );
                    sql.AddField( "AppUpload", AgentPolicy.AppUploadEnable );
                    sql.AddField( "SecureCommunication", AgentPolicy.EnableSignatureValidation );
                    sql.AddField( "ManagementServers", AgentPolicy.DefaultServerListId );
                    sql.AddField( "EnableReputation", AgentPolicy.EnableReputation );
                }
                sql.AddField( "SoftwareDeployPolicyId", SoftwareDeploymentPolicyId );

                sql.Insert( DbException.Throw.Yes );
            }

            // Write all the client group locations
            if (AgentPolicy != null)
                foreach (var location in AgentPolicy.Locations)
                    using (var sql = new Sql( db, "SEPM_ClientGroupLocationPolicies" ))
                    {
                        sql.AddField( "DomainId", DomainId );
                        sql.AddField( "GroupPath", GroupPath );
                        sql.AddField( "LocationName", location.Name );
                        // A location with no Config still gets a row holding only the group keys
                        // and the location name.
                        if( location.Config != null )
                        {
                            sql.AddField( "AVPolicyId", location.Config.AVPolicyID );
                            sql.AddField( "FWPolicyId", location.Config.FirewallPolicyId );
                            sql.AddField( "IPSPolicyId", location.Config.IDSPolicyId );
                            sql.AddField( "OpAppProtectionPolicyId", location.Config.OpAppProtectionPolicyId );
                            sql.AddField( "LUPolicyId", location.Config.LUPolicyId );
                            sql.AddField( "PolicyOverrideId", location.Config.PolicyOverrideId );
                        }

                        sql.Insert( DbException.Throw.Yes );
                    }
        }

        /// <summary>
        /// Defines both tables with string-only columns. For each table that already exists, its
        /// rows are deleted first, and then Create is called.
        /// </summary>
        private static void CreateTables( Db db )
        {
            // Client Group Policies
            var dataTable = new System.Data.DataTable( "SEPM_ClientGroupPolicies" );
            dataTable.Columns.Add( new System.Data.DataColumn( "DomainId", typeof( string ) ) );
            dataTable.Columns.Add( new System.Data.DataColumn( "GroupPath", typeof( string ) ) );
            dataTable.Columns.Add( new System.Data.DataColumn( "CommunicationMode", typeof( string ) ) );
            dataTable.Columns.Add( new System.Data.DataColumn( "HeartbeatInterval", typeof( string ) ) );
            dataTable.Columns.Add( new System.Data.DataColumn( "RandomizationRange", typeof( string ) ) );
            dataTable.Columns.Add( new System.Data.DataColumn( "AppUpload", typeof( string ) ) );
            dataTable.Columns.Add( new System.Data.DataColumn( "SecureCommunication", typeof( string ) ) );
            dataTable.Columns.Add( new System.Data.DataColumn( "ManagementServers", typeof( string ) ) );
            dataTable.Columns.Add( new System.Data.DataColumn( "EnableReputation", typeof( string ) ) );
            dataTable.Columns.Add( new System.Data.DataColumn( "SoftwareDeployPolicyId", typeof( string ) ) );

            // We have to clear out the table with DELETE FROM instead of TRUNCATE because it doesn't support transactions,
            // Therefore allowing the data to be cleared when it fails.
            if (db.IsValidTable( dataTable.TableName ))
                Sql.DeleteRows( db, dataTable.TableName, null );
            dataTable.Create( db );

            // Client Group Location Policies
            dataTable = new System.Data.DataTable( "SEPM_ClientGroupLocationPolicies" );
            dataTable.Columns.Add( new System.Data.DataColumn( "DomainId", typeof( string ) ) );
            dataTable.Columns.Add( new System.Data.DataColumn( "GroupPath", typeof( string ) ) );
            dataTable.Columns.Add( new System.Data.DataColumn( "LocationName", typeof( string ) ) );
            dataTable.Columns.Add( new System.Data.DataColumn( "AVPolicyId", typeof( string ) ) );
            dataTable.Columns.Add( new System.Data.DataColumn( "FWPolicyId", typeof( string ) ) );
            dataTable.Columns.Add( new System.Data.DataColumn( "IPSPolicyId", typeof( string ) ) );
            dataTable.Columns.Add( new System.Data.DataColumn( "OpAppProtectionPolicyId", typeof( string ) ) );
            dataTable.Columns.Add( new System.Data.DataColumn( "LUPolicyId", typeof( string ) ) );
            dataTable.Columns.Add( new System.Data.DataColumn( "PolicyOverrideId", typeof( string ) ) );
            if( db.IsValidTable( dataTable.TableName ) )
                Sql.DeleteRows( db, dataTable.TableName, null );
            dataTable.Create( db );
        }

        /// <summary>
        /// Parsing finishes before any compiling, because compiling follows references between
        /// parsed objects. Tables are touched only after compiling succeeds, so an exception from
        /// Compile leaves the existing destination rows in place.
        /// </summary>
        public static void Collect( IEpSql source_db, Db dest_db )
        {
            var xml_objects = GetXmls( source_db, new[] { "SemDomain", "SemClientGroupTree", "SemGroupPolicy", "SemAgentPolicy", "SemLocationConfig" } );
            // ParseXml returns early for entries that are already parsed, so an entry that was
            // parsed earlier as another object's reference is not parsed again.
            foreach (var obj in xml_objects.Values)
                SEPM_XmlObject.ParseXml( obj, xml_objects );

            var compiled = new List<SEPM_ClientGroupPolicy>();

            foreach (var obj in xml_objects.Values)
            {
                // Entries whose parse failed, or whose root element was unexpected, have a null
                // XmlObject. They match neither cast and are ignored.
                var domain = obj.XmlObject as SemDomain;
                if (domain != null)
                    domain.Compile( compiled );
                else
                {
                    var group_tree = obj.XmlObject as SemClientGroupTree;
                    // If the SemClientGroupTree is not referenced in a SemDomain, compile it without a domain
                    if (group_tree != null && !group_tree.IsReferencedByDomain)
                        group_tree.Compile( compiled, null );
                }
            }

            CreateTables( dest_db );
            foreach (var group in compiled)
                group.Write( dest_db );
        }

        /// <summary>
        /// Runs one metadata query per type name and merges the results by Id. On a duplicate Id
        /// the later type wins: if the SemDomain and SemGroupPolicy queries both return Id X, only
        /// the SemGroupPolicy entry remains.
        /// </summary>
        private static Dictionary<string, BasicMetadataQuery.Metadata> GetXmls( IEpSql source_db, params string[] types )
        {
            var xml_objects = new Dictionary<string, BasicMetadataQuery.Metadata>();
            foreach (var type in types)
            {
                var query = new BasicMetadataQuery { ObjectType = type };
                foreach (BasicMetadataQuery.Metadata obj in query.RunQuery( source_db ))
                    xml_objects[obj.Id] = obj;
            }

            return xml_objects;
        }
    }
}

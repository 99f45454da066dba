/*
 * Defines a report check for the DCSServer services and two plain data classes that
 * Newtonsoft.Json fills from JSON. RHC_DCSServerServices derives from RptServices and passes
 * DCSServer.DCSServerServices to the base constructor. It then sets its category, name, short name
 * and prefix, so any behavior it has comes from the base class working on these values. SVADetails
 * and SVADiagPkgDetails hold no logic: each property receives the JSON value whose key is named in
 * its JsonProperty attribute. Nothing in this file links the check class to the two data classes.
 */
using System;
using Microsoft.Win32;
using Alvovio.Diag.Database.ProdScan;

namespace Alvovio.Diag.Products
{
/// <summary>
/// All work is inherited from RptServices; this class supplies only the constructor argument, four
/// member values and the title override below.
/// </summary>
public class RHC_DCSServerServices : RptServices
{

    /// <summary>
    /// Returns a fixed literal on every read, so the reported title never depends on the state of
    /// the check.
    /// </summary>
    public override string TitleForReporting
    {
        get { return "Are Alvovio Data Center Security services and drivers running?"; }
    }

    /// <summary>
    /// The base constructor receives DCSServer.DCSServerServices and finishes before the body runs,
    /// so the base class is set up before any of the assignments below.
    /// </summary>
    public RHC_DCSServerServices() : base(DCSServer.DCSServerServices)
    {
        // These assignments run after the base constructor, so they replace whatever it may have
        // left in these members.
        SetCategory = CategoryType.TargetAnalyzer;
        Name = "RHC_DCSServerServices";
        SetShortName = "DCSServer";
        // Name and LTPrefix hold the same literal, but as separate assignments; renaming the check
        // means changing both.
        LTPrefix = "RHC_DCSServerServices";
    }

}

/// <summary>
/// Every property is a string, so values that look numeric or boolean, such as uptime, numcpus,
/// memsize or overloaded, are stored as text, with JSON numbers and booleans converted by
/// Newtonsoft to their string form, and callers must parse them. A key missing from the JSON leaves
/// its property null.
/// </summary>
public class SVADetails
{
    [Newtonsoft.Json.JsonProperty("agentstate")]
    public string Agentstate { get; set; }

    [Newtonsoft.Json.JsonProperty("hostname")]
    public string Hostname { get; set; }

    [Newtonsoft.Json.JsonProperty("uptime")]
    public string Uptime { get; set; }

    [Newtonsoft.Json.JsonProperty("vmname")]
    public string Vmname { get; set; }

    [Newtonsoft.Json.JsonProperty("locale")]
    public string Locale { get; set; }

    [Newtonsoft.Json.JsonProperty("cluster")]
    public string Cluster { get; set; }

    [Newtonsoft.Json.JsonProperty("moid")]
    public string Moid { get; set; }

    [Newtonsoft.Json.JsonProperty("dns")]
    public string Dns { get; set; }

    /// <summary>
    /// Each raw and non-raw pair maps to two distinct JSON keys and is filled independently; no
    /// code here derives one from the other.
    /// </summary>
    [Newtonsoft.Json.JsonProperty("rawsubmissioncontroldata")]
    public string Rawsubmissioncontroldata { get; set; }

    [Newtonsoft.Json.JsonProperty("createtime")]
    public string Createtime { get; set; }

    [Newtonsoft.Json.JsonProperty("version")]
    public string Version { get; set; }

    [Newtonsoft.Json.JsonProperty("lastcontact")]
    public string Lastcontact { get; set; }

    [Newtonsoft.Json.JsonProperty("lurunning")]
    public string Lurunning { get; set; }

    [Newtonsoft.Json.JsonProperty("lastevent")]
    public string Lastevent { get; set; }

    [Newtonsoft.Json.JsonProperty("agentoffline")]
    public string Agentoffline { get; set; }

    [Newtonsoft.Json.JsonProperty("datacenter")]
    public string Datacenter { get; set; }

    [Newtonsoft.Json.JsonProperty("virusdef")]
    public string Virusdef { get; set; }

    [Newtonsoft.Json.JsonProperty("rawvirusdef")]
    public string Rawvirusdef { get; set; }

    [Newtonsoft.Json.JsonProperty("efasignatures")]
    public string Efasignatures { get; set; }

    [Newtonsoft.Json.JsonProperty("networkips")]
    public string Networkips { get; set; }

    [Newtonsoft.Json.JsonProperty("rawnetworkips")]
    public string Rawnetworkips { get; set; }

    [Newtonsoft.Json.JsonProperty("freespaceroot")]
    public string Freespaceroot { get; set; }

    [Newtonsoft.Json.JsonProperty("freespacedata")]
    public string Freespacedata { get; set; }

    [Newtonsoft.Json.JsonProperty("disksize")]
    public string Disksize { get; set; }

    [Newtonsoft.Json.JsonProperty("swapspaceused")]
    public string Swapspaceused { get; set; }

    [Newtonsoft.Json.JsonProperty("netmask")]
    public string Netmask { get; set; }

    [Newtonsoft.Json.JsonProperty("defaultroute")]
    public string Defaultroute { get; set; }

    [Newtonsoft.Json.JsonProperty("avsstatus")]
    public string Avsstatus { get; set; }

    [Newtonsoft.Json.JsonProperty("cmsstatus")]
    public string Cmsstatus { get; set; }

    [Newtonsoft.Json.JsonProperty("ipsstatus")]
    public string Ipsstatus { get; set; }

    [Newtonsoft.Json.JsonProperty("overloaded")]
    public string Overloaded { get; set; }

    [Newtonsoft.Json.JsonProperty("numcpus")]
    public string Numcpus { get; set; }

    [Newtonsoft.Json.JsonProperty("platform")]
    public string Platform { get; set; }

    [Newtonsoft.Json.JsonProperty("lulastattempt")]
    public string Lulastattempt { get; set; }

    [Newtonsoft.Json.JsonProperty("pollinginterval")]
    public string Pollinginterval { get; set; }

    [Newtonsoft.Json.JsonProperty("titaniumrevocation")]
    public string Titaniumrevocation { get; set; }

    [Newtonsoft.Json.JsonProperty("rawtitaniumrevocation")]
    public string Rawtitaniumrevocation { get; set; }

    [Newtonsoft.Json.JsonProperty("titaniumsettings")]
    public string Titaniumsettings { get; set; }

    [Newtonsoft.Json.JsonProperty("rawtitaniumsettings")]
    public string Rawtitaniumsettings { get; set; }

    [Newtonsoft.Json.JsonProperty("rawefasignatures")]
    public string Rawefasignatures { get; set; }

    [Newtonsoft.Json.JsonProperty("submissioncontroldata")]
    public string Submissioncontroldata { get; set; }

    [Newtonsoft.Json.JsonProperty("commhealth")]
    public string Commhealth { get; set; }

    [Newtonsoft.Json.JsonProperty("protectedgvmcount")]
    public string Protectedgvmcount { get; set; }

    [Newtonsoft.Json.JsonProperty("integritycheckstatus")]
    public string Integritycheckstatus { get; set; }

    [Newtonsoft.Json.JsonProperty("virusdefserver")]
    public string Virusdefserver { get; set; }

    [Newtonsoft.Json.JsonProperty("virusdefupdatetime")]
    public string Virusdefupdatetime { get; set; }

    [Newtonsoft.Json.JsonProperty("titaniumsettingsname")]
    public string Titaniumsettingsname { get; set; }

    [Newtonsoft.Json.JsonProperty("efasignaturesname")]
    public string Efasignaturesname { get; set; }

    [Newtonsoft.Json.JsonProperty("efasignatureserver")]
    public string Efasignatureserver { get; set; }

    [Newtonsoft.Json.JsonProperty("networkipsname")]
    public string Networkipsname { get; set; }

    [Newtonsoft.Json.JsonProperty("networkipsserver")]
    public string Networkipsserver { get; set; }

    [Newtonsoft.Json.JsonProperty("networkipsupdatetime")]
    public string Networkipsupdatetime { get; set; }

    [Newtonsoft.Json.JsonProperty("hostid")]
    public string Hostid { get; set; }

    [Newtonsoft.Json.JsonProperty("address")]
    public string Address { get; set; }

    [Newtonsoft.Json.JsonProperty("memsize")]
    public string Memsize { get; set; }

    [Newtonsoft.Json.JsonProperty("titaniumrevocationname")]
    public string Titaniumrevocationname { get; set; }

    [Newtonsoft.Json.JsonProperty("titaniumrevocationserver")]
    public string Titaniumrevocationserver { get; set; }

    [Newtonsoft.Json.JsonProperty("titaniumrevocationupdatetime")]
    public string Titaniumrevocationupdatetime { get; set; }

    [Newtonsoft.Json.JsonProperty("titaniumsettingsserver")]
    public string Titaniumsettingsserver { get; set; }

    [Newtonsoft.Json.JsonProperty("titaniumsettingsupdatetime")]
    public string Titaniumsettingsupdatetime { get; set; }

    [Newtonsoft.Json.JsonProperty("efasignaturesupdatetime")]
    public string Efasignaturesupdatetime { get; set; }

    [Newtonsoft.Json.JsonProperty("submissioncontroldataname")]
    public string Submissioncontroldataname { get; set; }

    [Newtonsoft.Json.JsonProperty("submissioncontroldataserver")]
    public string Submissioncontroldataserver { get; set; }

    [Newtonsoft.Json.JsonProperty("submissioncontroldataupdatetime")]
    public string Submissioncontroldataupdatetime { get; set; }

    [Newtonsoft.Json.JsonProperty("timezoneadj")]
    public string Timezoneadj { get; set; }

    [Newtonsoft.Json.JsonProperty("uuid")]
    public string Uuid { get; set; }

    [Newtonsoft.Json.JsonProperty("virusdefname")]
    public string Virusdefname { get; set; }

    /// <summary>
    /// Rid is a string in this class but an int in SVADiagPkgDetails, so a rid copied from one to
    /// the other needs a conversion.
    /// </summary>
    [Newtonsoft.Json.JsonProperty("rid")]
    public string Rid { get; set; }

    [Newtonsoft.Json.JsonProperty("elementtype")]
    public string Elementtype { get; set; }
        

}

/// <summary>
/// Mixes int, bool, string and object properties, so JSON keys that are missing or null are handled
/// differently depending on the type of the property they map to.
/// </summary>
public class SVADiagPkgDetails
{
    /// <summary>
    /// As an int, a missing key leaves 0, while a JSON null cannot be converted and makes
    /// Newtonsoft throw during deserialization.
    /// </summary>
    [Newtonsoft.Json.JsonProperty("rid")]
    public int Rid { get; set; }

    [Newtonsoft.Json.JsonProperty("target")]
    public string Target { get; set; }

    /// <summary>
    /// Typed as object: Newtonsoft stores a string, number or boolean as the matching .NET value
    /// (numbers as long or double), a nested object or array as a JToken, and JSON null as null, so
    /// callers must check the runtime type before use.
    /// </summary>
    [Newtonsoft.Json.JsonProperty("filename")]
    public object Filename { get; set; }

    [Newtonsoft.Json.JsonProperty("errorcode")]
    public object Errorcode { get; set; }

    [Newtonsoft.Json.JsonProperty("status")]
    public string Status { get; set; }

    [Newtonsoft.Json.JsonProperty("commandtype")]
    public string Commandtype { get; set; }

    [Newtonsoft.Json.JsonProperty("filepath")]
    public object Filepath { get; set; }

    /// <summary>
    /// The state flags are object rather than bool, so a null or non-boolean value is accepted
    /// without error and cannot be tested as a bool directly.
    /// </summary>
    [Newtonsoft.Json.JsonProperty("inprogress")]
    public object Inprogress { get; set; }

    [Newtonsoft.Json.JsonProperty("cancelled")]
    public object Cancelled { get; set; }

    [Newtonsoft.Json.JsonProperty("failed")]
    public object Failed { get; set; }

    [Newtonsoft.Json.JsonProperty("completed")]
    public object Completed { get; set; }

    [Newtonsoft.Json.JsonProperty("cancelling")]
    public object Cancelling { get; set; }

    /// <summary>
    /// Under Newtonsoft's default date handling, a date-formatted string here arrives as a DateTime
    /// rather than a string.
    /// </summary>
    [Newtonsoft.Json.JsonProperty("issuedtime")]
    public object Issuedtime { get; set; }

    [Newtonsoft.Json.JsonProperty("elementtype")]
    public string Elementtype { get; set; }

    [Newtonsoft.Json.JsonProperty("parentrid")]
    public object Parentrid { get; set; }

    /// <summary>
    /// Builtin and Deleted are bool: a missing key leaves false, and a JSON null makes
    /// deserialization throw, unlike the object-typed flags above.
    /// </summary>
    [Newtonsoft.Json.JsonProperty("builtin")]
    public bool Builtin { get; set; }

    [Newtonsoft.Json.JsonProperty("deleted")]
    public bool Deleted { get; set; }
}


}

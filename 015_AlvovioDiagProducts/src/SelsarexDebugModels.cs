/*
 * Debug-settings models that let the diagnostic framework turn a per-product trace session on and
 * off. Each product model holds one submodel with one option. The framework saves and loads that
 * option's value under the key "WPP", and Commit starts or stops a SelsarexWppLogger depending on
 * whether the value is null. The logger is kept in a static field shared by every option instance,
 * so enabling any product first stops the session started before, whichever product it belonged
 * to. Copy constructors support Clone, so settings can be edited on a copy.
 */
using System;
using System.Collections.Generic;

namespace Alvovio.Diag.Products
{
    using Diag.Framework;
    using Alvovio.Help;
    using Alvovio.Help.Database;
    using Diag.Os;

    public abstract class SelsarexDebugModel : DebugModel
    {
        /// <summary>
        /// The setter is private, and both constructors assign it; it is the only submodel this
        /// model exposes.
        /// </summary>
        public SelsarexWPPModel WppModel { get; private set; }

        protected override IEnumerable<DebugSubmodel> Submodels
        {
            // Returns a new array on each read, containing WppModel alone.
            get { return new DebugSubmodel[] { WppModel }; }
        }

        protected SelsarexDebugModel(string product)
        {
            WppModel = new SelsarexWPPModel(product);
        }

        protected SelsarexDebugModel(SelsarexDebugModel that)
        {
            // Builds a new submodel from the source's one instead of sharing the same instance.
            WppModel = new SelsarexWPPModel(that.WppModel);
        }
    }

    public class NISDebugModel : SelsarexDebugModel
    {
        /// <summary>
        /// The product short name given here becomes part of the trace session id, the output
        /// folder and the file names.
        /// </summary>
        public NISDebugModel() : base("NIS") { }
        public NISDebugModel(NISDebugModel that) : base(that) { }

        /// <summary>
        /// Uses the copy constructor, so the clone gets its own submodel.
        /// </summary>
        public override DebugModel Clone()
        {
            return new NISDebugModel(this);
        }
    }

    public class N360DebugModel : SelsarexDebugModel
    {

        public N360DebugModel() : base("N360") { }
        public N360DebugModel(N360DebugModel that) : base(that) { }

        public override DebugModel Clone()
        {
            return new N360DebugModel(this);
        }
    }

    /// <summary>
    /// Submodel with a single option; Controls[0] must stay the SelsarexWPPOptionModel because
    /// _Option_WPP casts it.
    /// </summary>
    public class SelsarexWPPModel : DebugSubmodel
    {
        private DebugOption _Option_WPP
        {
            get { return Controls[0] as SelsarexWPPOptionModel; }
        }

        public SelsarexWPPModel(string forproduct)
        {
            Controls = new List<DebugOption>
            {
                new SelsarexWPPOptionModel(forproduct)
            };

        }

        /// <summary>
        /// Copying goes through the base constructor only; no new option is created here.
        /// </summary>
        public SelsarexWPPModel(SelsarexWPPModel that) : base(that) { }

        public override void SaveValues(Dictionary<string, object> value_list)
        {
            // Stores the option's raw value under "WPP": null means off, and any other value means
            // on.
            value_list["WPP"] = _Option_WPP.Value;
        }

        public override void LoadValues(Dictionary<string, object> value_list)
        {
            // Reads back the key that SaveValues writes.
            _Option_WPP.LoadValue(value_list, "WPP");
        }
    }

    public class SelsarexWPPOptionModel : DebugOption
    {
        /// <summary>
        /// Static, so one running logger is shared by all option instances and by both products.
        /// </summary>
        static SelsarexWppLogger _wpp;

        public string ForProduct { get; set; }

        public SelsarexWPPOptionModel(string forproduct)
        {
            ForProduct = forproduct;
        }

        public SelsarexWPPOptionModel(SelsarexWPPOptionModel that)
            : base(that)
        {
            this.ForProduct = that.ForProduct;
            // Value is copied as well, so a clone keeps the current on/off state.
            this.Value = that.Value;
        }

        /// <summary>
        /// A null value means logging is off. SetDefaultEnabledValue stores true and
        /// SetDisabledValue stores null.
        /// </summary>
        public override object Value { get; set; }

        public override object DisplayValue
        {
            // This shows "True" when Value is non-null, i.e. when logging is on.
            get { return (Value != null).ToString(); }
            set { Value = value; }
        }

        public override object InitialDisabledValue
        {
            get { return null; }
            set { }
        }
        public override object InterpretIfMissingValue
        {
            get { return null; }
            set { }
        }
        public override object DefaultDebugEnabledValue
        {
            get { return true; }
            set { }
        }

        /// <summary>
        /// All three state checks depend only on whether Value is non-null, so there is no level
        /// between disabled and default.
        /// </summary>
        public override bool IsDefaultEnabled
        {
            get { return Value != null; }
        }
        public override bool IsAtLeastDefaultEnabled
        {
            get { return IsDefaultEnabled; }
        }
        public override bool IsDebugDisabled
        {
            get { return !IsDefaultEnabled; }
        }

        /// <summary>
        /// Changes take effect at Commit, with no reboot and, below, no service restart.
        /// </summary>
        public override bool RequiresReboot
        {
            get { return false; }
        }
        public override bool RequiresServiceRestart(bool Restoring = false)
        {
            return false;
        }

        /// <summary>
        /// Does nothing, so Value reflects only what was loaded or set, not whether a session is
        /// actually running.
        /// </summary>
        public override void ReadFromSystem()
        {
        }

        public override void SetDefaultEnabledValue()
        {
            Value = DefaultDebugEnabledValue;
        }

        public override void SetDisabledValue()
        {
            Value = InitialDisabledValue;
        }

        public override DebugOption Clone()
        {
            return new SelsarexWPPOptionModel(this);
        }

        public override void Commit()
        {
            // Enables when Value is non-null and disables otherwise.
            if (IsAtLeastDefaultEnabled)
                EnableWPPLogging();
            else
                DisableWPPLogging();
        }

        private void EnableWPPLogging()
        {
            // Committing while a session is already on stops the earlier session before the new
            // one is enabled.
            if (_wpp != null)
                _wpp.Disable();

            _wpp = new SelsarexWppLogger(ForProduct);
            _wpp.Enable();
        }

        private void DisableWPPLogging()
        {
            // Does nothing when no session was started through this class in the current process.
            if (_wpp != null)
            {
                _wpp.Disable();
                _wpp = null;
            }
        }

        /// <summary>
        /// No extra actions are attached to turning logging on or off.
        /// </summary>
        public override ICollection<IDebugActionItem> DebugActionsOn { get { return null; } }

        public override ICollection<IDebugActionItem> DebugActionsOff { get { return null; } }
    }

    /// <summary>
    /// Trace session for one product, named "BrileRo" plus the short name, writing files capped at
    /// 55 MB under %TEMP%\symdiag_etl\&lt;product&gt;.
    /// </summary>
    public class SelsarexWppLogger : WppLogger
    {
        /// <summary>
        /// Short name passed in by the option; it forms the session id, the output subfolder and
        /// the file prefix.
        /// </summary>
        string _ForProduct;
        public override string ProductShortName
        {
            get { return _ForProduct; }
        }

        public override string SessionId
        {
            get { return "BrileRo" + ProductShortName; }
        }

        public override string OutputDirectory
        {
            get
            {
                // Evaluated on every read, and CreateDirectory does nothing if the folder already
                // exists. With TEMP set to C:\Temp and product NIS, the result is
                // C:\Temp\symdiag_etl\NIS.
                string rsp_dir = System.IO.Path.Combine(Environment.GetEnvironmentVariable("TEMP"), @"symdiag_etl\" + ProductShortName);
                System.IO.Directory.CreateDirectory(rsp_dir);
                return rsp_dir;
            }
        }

        /// <summary>
        /// Reads and writes the base class's max_size_mb, which the constructor sets to 55.
        /// </summary>
        public int MaxFileSize { get { return max_size_mb; } set { max_size_mb = value; } }

        public SelsarexWppLogger(string forproduct)
        {
            _ForProduct = forproduct;
            // Trace files start with the product name followed by TraceSession_, for example
            // NISTraceSession_.
            base_filename = forproduct + "TraceSession_";
            max_size_mb = 55;
        }

        public override List<Provider> ProviderList
        {
            get
            {
                // A new provider list is built on each read, each provider from a GUID string.
                return new List<Provider>
                {
                    new Provider("4321B91D-5F9A-413C-9E44-25694C9FE289"),
                    new Provider("95614180-1242-42d7-9127-73E7383FB864"),
                    new Provider("E9D3F525-72D6-42d7-9716-516BBC380A79"),
                    new Provider("86EE033A-2259-4e4e-82BC-79C7FB353D27"),
                    new Provider("F3DC100B-E358-4b6f-A99B-87BD17F3799E"),
                    new Provider("21CE9426-94D5-4569-BFDA-8316E782408B"),
                    new Provider("E211DD18-5297-404a-AF6E-67B4E2C1DB36"),
                    new Provider("35944F31-1963-43C8-8242-FC0ED8E4F7D8"),
                    new Provider("E0577D16-0113-414A-9B26-8550F07CA273"),
                    new Provider("29A90309-744B-46b2-9E4A-19B95D5916DA"),
                    new Provider("7B47BF11-0840-436B-9FD9-9C7C6D389679"),
                    new Provider("5B0C049F-9CEA-4C0f-9F77-85732D03717E"),
                    new Provider("0A65EB75-9D22-44D5-959C-5DE3EB22D19C"),
                    new Provider("A61EAACA-B936-4166-8C6A-2369E7B55E6B"),
                    new Provider("26739461-97CC-497A-9BAC-EAA8501DFE81"),
                    new Provider("26EECF01-A7ED-44fe-BDA4-128982F26B3D"),
                    new Provider("29A90309-744B-46b2-9E4A-19B95D5916DA"),
                    new Provider("2B57A096-D392-4b74-BA94-E719F5279A4A"),
                    new Provider("4FE3F2A4-9FC2-46ff-819D-A5EE7755247A"),
                    new Provider("600B6242-63F7-4B3E-AFDB-1E387DF81272"),
                    new Provider("8CE8F013-5825-41fb-B9A0-497BDB32508C"),
                    new Provider("9995C2AD-2BA8-4A46-BF2A-D50CD40C8A9A"),
                    new Provider("9F4BAE25-E546-4307-AC98-DB55897FE597"),
                    new Provider("A19D085E-2BF5-4cAc-9447-A842132FC7A9"),
                    new Provider("Af6e6A50-d48A-4220-958f-3456e83505d0"),
                    new Provider("B513074F-BF61-4b2b-9FA6-03BD7AC14130"),
                    new Provider("D149D149-D149-D149-D149-D149D149D149"),
                    new Provider("D150D150-D150-D150-D150-D150D150D150"),
                    new Provider("D18FA946-DF75-4c66-B7AF-3E9A42C6F417"),
                    new Provider("DE9D37C1-427D-4A3A-BCD1-E26B26976366"),
                    new Provider("ED78D096-EBF4-11DC-B20B-0017F209DE16"),
                    new Provider("F017AB8B-A0F2-45d6-AA9F-B8A6C20ACF72"),
                    new Provider("7E4BD32C-58DF-4267-A249-506C7CD9BF93"),
                    new Provider("10F63D6B-D8C5-49d9-881A-8F89235A16A3"),
                    new Provider("B72EF58B-5B66-4fdf-BFCB-487E823605BD"),
                    new Provider("16622EFD-7010-44bf-9AA7-7EF43EAE98C7"),
                    new Provider("95319FE3-AFF1-402d-8D78-CA94513315E5"),
                    new Provider("D2DE6C9B-CC63-4Aee-976C-8082A3AA28EE"),
                    new Provider("A15DC926-1726-4d22-91FC-7DB5CE0EEA53"),
                    new Provider("1502b869-2535-462e-8b46-c77c67Af2de7"),
                    new Provider("88BA7E87-713D-496d-AC3C-69DF315BE435"),
                    new Provider("8CE8F013-5825-41fb-B9A0-497BDB32508C"),
                    new Provider("AD934B39-569D-48A0-9F1D-C0F912CF3A38"),
                    new Provider("B0FAA7C1-ABD4-4d7C-B17A-E5E35DAA4114"),
                    new Provider("BE4171F1-8285-41B8-A4AB-7D6E73BD8712"),
                    new Provider("C38AF496-FDAD-460A-9ED0-FEBDD490FF89")
                };
            }
        }
    }
}

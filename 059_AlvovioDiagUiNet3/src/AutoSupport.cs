using Alvovio.Diag.Framework;
using Alvovio.Help;

namespace Alvovio.Diag.Ui.Net3
{
    /// <summary>
    /// Whether this tool may open or update a support case (the session's EnableSfdc): off unless
    /// the Selsarex brand is displayed; "1" on, "0" off, any other value the lowest version of this
    /// tool that may (an older one must be updated first).
    /// </summary>
    public static class AutoSupport
    {
        public enum Status
        {
            Disabled,
            Enabled,
            NewerVersionOnly,
        }

        /// <summary>The version EnableSfdc asked for when it last named one.</summary>
        public static string RequiredVersion { get; private set; }

        public static Status IsAutoSupportEnabled()
        {
            if (!UiProperties.Current.IsUiProductDisplayed(ProductBrand.Selsarex))
                return Status.Disabled;

            using (var db = App.Current.Sdb.OpenDb())
            {
                var enableSfdc = DbVar.Get<string>(db, "EnableSfdc", "1");
                switch (enableSfdc)
                {
                    case "1":
                        return Status.Enabled;
                    case "0":
                        return Status.Disabled;
                }

                RequiredVersion = enableSfdc;
                var version = new SdVersion(SdVersion.Type.Ppm, App.Current.Version);
                return version.CompareTo(new SdVersion(SdVersion.Type.Ppm, enableSfdc)) != SdVersion.Result.Less ? Status.Enabled : Status.NewerVersionOnly;
            }
        }
    }
}

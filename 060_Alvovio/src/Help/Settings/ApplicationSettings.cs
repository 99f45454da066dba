namespace Alvovio.Help.Settings
{
    /// <summary>
    /// Settings of the running application that follow from the installed products.
    /// </summary>
    public static class ApplicationSettings
    {
        /// <summary>
        /// True when the UI shows the consumer products only.
        /// </summary>
        public static bool IsConsumerMode()
        {
            return UiProperties.Current.UiProductDisplayMode == ProductBrand.Consumer;
        }

        /// <summary>The brands of the installed products (the start-up sets them when it loads the plug-ins).</summary>
        public static ProductBrand InstalledBrands { get; set; }

        /// <summary>
        /// True when products of both brands are installed, so the user may choose which the UI shows.
        /// </summary>
        public static bool HasUIChoice()
        {
            return (InstalledBrands & ProductBrand.Both) == ProductBrand.Both;
        }
    }
}

namespace Alvovio.Diag.Ui
{
    using Framework;

    public static class ExtensionMethods
    {
        /// <summary>
        /// Only V3 maps to its own type; every other value falls back to V2.
        /// </summary>
        public static App.UiDotNetType ToUiDotNetType(this AppUi.DotNet dotnet)
        {
            switch (dotnet)
            {
                case AppUi.DotNet.V3: return App.UiDotNetType.V3ForSdvUi;
                default: return App.UiDotNetType.V2ForSdvUi;
            }
        }
    }
}

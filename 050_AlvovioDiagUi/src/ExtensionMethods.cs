/*
 * Maps a .NET type value to its SdvUi counterpart: V3 becomes V3ForSdvUi, and every other value
 * becomes V2ForSdvUi.
 */
namespace Alvovio.Diag.Ui
{
    using Framework;

    public static class ExtensionMethods
    {
        public static Help.UiProperties.UiDotNetType ToUiDotNetType(this Help.UiProperties.UiDotNetType dotnet)
        {
            switch (dotnet)
            {
                case Help.UiProperties.UiDotNetType.V3: return Help.UiProperties.UiDotNetType.V3ForSdvUi;
                default: return Help.UiProperties.UiDotNetType.V2ForSdvUi;
            }
        }
    }
}

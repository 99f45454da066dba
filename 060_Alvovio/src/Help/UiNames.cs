namespace Alvovio.Help
{
    /// <summary>
    /// Names shown in the user interface.
    /// </summary>
    public static class UiNames
    {
        public const string ThisApp = UiProperties.TitleName;
    }
}

/*
 * RptKb is zero and the default for an unset click type.
 */
namespace Alvovio.Help.Reporting
{
    public enum KbClickType
    {
        RptKb,
        Video,
        Resource,
        TranslateCloud,
        Licensing,
        Sfdc
    }
}

namespace Alvovio.Diag.Ui.Net3.ScanPages
{
    /// <summary>A page of the additional-options step: Apply stores what the user chose.</summary>
    public interface IAdditionalOptionsVM
    {
        void Apply();
    }
}

namespace Alvovio.Diag.Ui.Net3
{
    /// <summary>
    /// The page or control that shows a DatabaseCredentialsUiModel: the model tells it whether Next
    /// may be enabled, to move on, to switch a product's proactive-services scan and which field to
    /// focus.
    /// </summary>
    public interface IUserOfDatabaseCredentialsModel
    {
        bool CanProceed { set; }
        void Proceed();
        void EnableProactiveServicesScan(bool enable, string product);
        void FocusField(string id);
        DatabaseCredentials View { get; }
    }

    /// <summary>The data context of the DatabaseCredentials view: its handlers reach the UI model.</summary>
    public interface IUserOfDatabaseCredentials
    {
        DatabaseCredentialsUiModel UiModel { get; }
    }
}

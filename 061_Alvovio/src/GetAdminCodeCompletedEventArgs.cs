[System.CodeDom.Compiler.GeneratedCode("wsdl", "4.0.30319.1")]
[System.ComponentModel.DesignerCategory("code")]
[System.Diagnostics.DebuggerStepThrough]
public class GetAdminCodeCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
    
    private object[] results;
    
    internal GetAdminCodeCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
            base(exception, cancelled, userState) {
        this.results = results;
    }
    
    public GetAdminCodeResponseType Result {
        get {
            this.RaiseExceptionIfNecessary();
            return ((GetAdminCodeResponseType)(this.results[0]));
        }
    }
}

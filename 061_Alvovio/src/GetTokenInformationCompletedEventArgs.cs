[System.ComponentModel.DesignerCategory("code")]
[System.CodeDom.Compiler.GeneratedCode("wsdl", "4.0.30319.1")]
[System.Diagnostics.DebuggerStepThrough]
public class GetTokenInformationCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
    
    private object[] results;
    
    internal GetTokenInformationCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
            base(exception, cancelled, userState) {
        this.results = results;
    }
    
    public GetTokenInformationResponseType Result {
        get {
            this.RaiseExceptionIfNecessary();
            return ((GetTokenInformationResponseType)(this.results[0]));
        }
    }
}

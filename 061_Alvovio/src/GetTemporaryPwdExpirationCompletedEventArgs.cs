[System.CodeDom.Compiler.GeneratedCode("wsdl", "4.0.30319.1")]
[System.ComponentModel.DesignerCategory("code")]
[System.Diagnostics.DebuggerStepThrough]
public class GetTemporaryPwdExpirationCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
    
    private object[] results;
    
    internal GetTemporaryPwdExpirationCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
            base(exception, cancelled, userState) {
        this.results = results;
    }
    
    public GetTemporaryPwdExpirationResponseType Result {
        get {
            this.RaiseExceptionIfNecessary();
            return ((GetTemporaryPwdExpirationResponseType)(this.results[0]));
        }
    }
}

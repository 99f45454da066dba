[System.CodeDom.Compiler.GeneratedCode("wsdl", "4.0.30319.1")]
[System.ComponentModel.DesignerCategory("code")]
[System.Diagnostics.DebuggerStepThrough]
public class VerifyTxnOTPCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
    
    private object[] results;
    
    internal VerifyTxnOTPCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
            base(exception, cancelled, userState) {
        this.results = results;
    }
    
    public VerifyTxnOTPResponseType Result {
        get {
            this.RaiseExceptionIfNecessary();
            return ((VerifyTxnOTPResponseType)(this.results[0]));
        }
    }
}

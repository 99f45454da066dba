[System.Diagnostics.DebuggerStepThrough]
[System.ComponentModel.DesignerCategory("code")]
[System.CodeDom.Compiler.GeneratedCode("wsdl", "4.0.30319.1")]
public class SubmitTxnVerificationCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
    
    private object[] results;
    
    internal SubmitTxnVerificationCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
            base(exception, cancelled, userState) {
        this.results = results;
    }
    
    public SubmitTxnVerificationResponseType Result {
        get {
            this.RaiseExceptionIfNecessary();
            return ((SubmitTxnVerificationResponseType)(this.results[0]));
        }
    }
}

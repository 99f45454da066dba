[System.Diagnostics.DebuggerStepThrough]
[System.CodeDom.Compiler.GeneratedCode("wsdl", "4.0.30319.1")]
[System.ComponentModel.DesignerCategory("code")]
public class PollTxnVerificationCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
    
    private object[] results;
    
    internal PollTxnVerificationCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
            base(exception, cancelled, userState) {
        this.results = results;
    }
    
    public PollTxnVerificationResponseType Result {
        get {
            this.RaiseExceptionIfNecessary();
            return ((PollTxnVerificationResponseType)(this.results[0]));
        }
    }
}

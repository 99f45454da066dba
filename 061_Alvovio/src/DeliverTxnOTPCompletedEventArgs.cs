[System.Diagnostics.DebuggerStepThrough]
[System.CodeDom.Compiler.GeneratedCode("wsdl", "4.0.30319.1")]
[System.ComponentModel.DesignerCategory("code")]
public class DeliverTxnOTPCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
    
    private object[] results;
    
    internal DeliverTxnOTPCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
            base(exception, cancelled, userState) {
        this.results = results;
    }
    
    public DeliverTxnOTPResponseType Result {
        get {
            this.RaiseExceptionIfNecessary();
            return ((DeliverTxnOTPResponseType)(this.results[0]));
        }
    }
}

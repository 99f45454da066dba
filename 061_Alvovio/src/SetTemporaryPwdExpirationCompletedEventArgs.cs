[System.Diagnostics.DebuggerStepThrough]
[System.ComponentModel.DesignerCategory("code")]
[System.CodeDom.Compiler.GeneratedCode("wsdl", "4.0.30319.1")]
public class SetTemporaryPwdExpirationCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
    
    private object[] results;
    
    internal SetTemporaryPwdExpirationCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
            base(exception, cancelled, userState) {
        this.results = results;
    }
    
    public SetTemporaryPwdExpirationResponseType Result {
        get {
            this.RaiseExceptionIfNecessary();
            return ((SetTemporaryPwdExpirationResponseType)(this.results[0]));
        }
    }
}

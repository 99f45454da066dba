[System.ComponentModel.DesignerCategory("code")]
[System.Diagnostics.DebuggerStepThrough]
[System.CodeDom.Compiler.GeneratedCode("wsdl", "4.0.30319.1")]
public class SetTemporaryPasswordCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
    
    private object[] results;
    
    internal SetTemporaryPasswordCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
            base(exception, cancelled, userState) {
        this.results = results;
    }
    
    public SetTemporaryPasswordResponseType Result {
        get {
            this.RaiseExceptionIfNecessary();
            return ((SetTemporaryPasswordResponseType)(this.results[0]));
        }
    }
}

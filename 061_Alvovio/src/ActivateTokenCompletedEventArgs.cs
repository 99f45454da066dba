[System.ComponentModel.DesignerCategory("code")]
[System.Diagnostics.DebuggerStepThrough]
[System.CodeDom.Compiler.GeneratedCode("wsdl", "4.0.30319.1")]
public class ActivateTokenCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
    
    private object[] results;
    
    internal ActivateTokenCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
            base(exception, cancelled, userState) {
        this.results = results;
    }
    
    public ActivateTokenResponseType Result {
        get {
            this.RaiseExceptionIfNecessary();
            return ((ActivateTokenResponseType)(this.results[0]));
        }
    }
}

[System.Diagnostics.DebuggerStepThrough]
[System.ComponentModel.DesignerCategory("code")]
[System.CodeDom.Compiler.GeneratedCode("wsdl", "4.0.30319.1")]
public class DeactivateTokenCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
    
    private object[] results;
    
    internal DeactivateTokenCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
            base(exception, cancelled, userState) {
        this.results = results;
    }
    
    public DeactivateTokenResponseType Result {
        get {
            this.RaiseExceptionIfNecessary();
            return ((DeactivateTokenResponseType)(this.results[0]));
        }
    }
}

[System.CodeDom.Compiler.GeneratedCode("wsdl", "4.0.30319.1")]
[System.ComponentModel.DesignerCategory("code")]
[System.Diagnostics.DebuggerStepThrough]
public class GenerateTemporaryPasswordCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
    
    private object[] results;
    
    internal GenerateTemporaryPasswordCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
            base(exception, cancelled, userState) {
        this.results = results;
    }
    
    public GenerateTemporaryPasswordResponseType Result {
        get {
            this.RaiseExceptionIfNecessary();
            return ((GenerateTemporaryPasswordResponseType)(this.results[0]));
        }
    }
}

[System.CodeDom.Compiler.GeneratedCode("wsdl", "4.0.30319.1")]
[System.ComponentModel.DesignerCategory("code")]
[System.Diagnostics.DebuggerStepThrough]
public class ValidateMultipleCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
    
    private object[] results;
    
    internal ValidateMultipleCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
            base(exception, cancelled, userState) {
        this.results = results;
    }
    
    public ValidateMultipleResponseType Result {
        get {
            this.RaiseExceptionIfNecessary();
            return ((ValidateMultipleResponseType)(this.results[0]));
        }
    }
}

[System.CodeDom.Compiler.GeneratedCode("System.Web.Services", "4.6.1586.0")]
[System.Diagnostics.DebuggerStepThrough]
public sealed class TVToolsByte1CompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs
{
    private object[] results;
    internal TVToolsByte1CompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState)
    {
        this.results = results;
    }
    public TVToolsWSClient.TVToolsWS.TVToolsResponseByte1 Result()
    {
        RaiseExceptionIfNecessary();
        return (TVToolsWSClient.TVToolsWS.TVToolsResponseByte1)results[0];
    }
}

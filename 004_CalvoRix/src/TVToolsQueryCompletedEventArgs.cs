[System.CodeDom.Compiler.GeneratedCode("System.Web.Services", "4.6.1586.0")]
[System.Diagnostics.DebuggerStepThrough]
public sealed class TVToolsQueryCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs
{
    private object[] results;
    internal TVToolsQueryCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState)
    {
        this.results = results;
    }
    public TVToolsWSClient.TVToolsWS.TVToolsResponse Result()
    {
        RaiseExceptionIfNecessary();
        return (TVToolsWSClient.TVToolsWS.TVToolsResponse)results[0];
    }
}

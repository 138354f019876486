[System.CodeDom.Compiler.GeneratedCode("System.Web.Services", "4.6.1586.0")]
[System.Diagnostics.DebuggerStepThrough]
public sealed class TextCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs
{
    private object[] results;
    internal TextCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState)
    {
        this.results = results;
    }
    public string Result()
    {
        RaiseExceptionIfNecessary();
        return (string)results[0];
    }
}

[System.CodeDom.Compiler.GeneratedCode("System.Web.Services", "4.6.1586.0")]
[System.Diagnostics.DebuggerStepThrough]
public sealed class IntCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs
{
    private object[] results;
    internal IntCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState)
    {
        this.results = results;
    }
    public int Result()
    {
        RaiseExceptionIfNecessary();
        return (int)results[0];
    }
}

using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;

[DebuggerStepThrough]
[GeneratedCode("System.Web.Services", "4.6.1586.0")]
public sealed class SendCommandCompletedEventArgs : AsyncCompletedEventArgs
{
    private object[] results;

    internal SendCommandCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState)
        : base(exception, cancelled, userState)
    {
        this.results = results;
    }

    public TVToolsWSClient.TVToolsWS.TVToolsResponseSendCommandPPC GetResult()
    {
        RaiseExceptionIfNecessary();
        return (TVToolsWSClient.TVToolsWS.TVToolsResponseSendCommandPPC)results[0];
    }
}

[GeneratedCode("System.Web.Services", "4.6.1586.0")]
[DebuggerStepThrough]
public sealed class NameCompletedEventArgs : AsyncCompletedEventArgs
{
    private object[] results;

    internal NameCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState)
        : base(exception, cancelled, userState)
    {
        this.results = results;
    }

    public string GetName()
    {
        RaiseExceptionIfNecessary();
        return (string)results[0];
    }
}

[DebuggerStepThrough]
[GeneratedCode("System.Web.Services", "4.6.1586.0")]
public sealed class LabelCompletedEventArgs : AsyncCompletedEventArgs
{
    private object[] results;

    internal LabelCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState)
        : base(exception, cancelled, userState)
    {
        this.results = results;
    }

    public string GetLabel()
    {
        RaiseExceptionIfNecessary();
        return (string)results[0];
    }
}

[DebuggerStepThrough]
[GeneratedCode("System.Web.Services", "4.6.1586.0")]
public sealed class ByteResponseCompletedEventArgs : AsyncCompletedEventArgs
{
    private object[] results;

    internal ByteResponseCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState)
        : base(exception, cancelled, userState)
    {
        this.results = results;
    }

    public TVToolsWSClient.TVToolsWS.TVToolsResponseByte GetResponse()
    {
        RaiseExceptionIfNecessary();
        return (TVToolsWSClient.TVToolsWS.TVToolsResponseByte)results[0];
    }
}

[DebuggerStepThrough]
[GeneratedCode("System.Web.Services", "4.6.1586.0")]
public sealed class TokenCompletedEventArgs : AsyncCompletedEventArgs
{
    private object[] results;

    internal TokenCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState)
        : base(exception, cancelled, userState)
    {
        this.results = results;
    }

    public string GetToken()
    {
        RaiseExceptionIfNecessary();
        return (string)results[0];
    }
}

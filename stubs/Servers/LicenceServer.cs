// Stand-in for the licence server that 002_ConsoleApplication1 posts licence/machine codes to.
// It grants nothing: every request is answered with a refusal line.
using System;
using System.IO;
using System.Text;
using System.Net;

static class LicenceServer
{
    public static void Serve(HttpListenerContext context)
    {
        string code = new StreamReader(context.Request.InputStream).ReadToEnd().Trim();
        Console.WriteLine(context.Request.HttpMethod + " " + context.Request.Url.AbsolutePath + " code=" + code);
        byte[] body = Encoding.UTF8.GetBytes("$refus:licence refusée pour " + code + "\r\n");
        context.Response.ContentType = "text/plain; charset=utf-8";
        context.Response.OutputStream.Write(body, 0, body.Length);
    }
}

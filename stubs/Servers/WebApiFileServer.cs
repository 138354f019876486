// Stand-in for the file web API that 001's myWebApiDownload calls: Servers.exe webapi <port> <folder> <token>.
// It serves the files of <folder> to requests carrying "Authorization: Bearer <token>" (else 401):
// GET .../info?fileName=<name> gives {"FileName","Exists","Size","LastModified" (UTC)} as JSON,
// GET .../download?fileName=<name> gives the file's bytes.
using System;
using System.Globalization;
using System.IO;
using System.Net;
using System.Text;

static class WebApiFileServer
{
    public static string Folder;
    public static string Token;

    public static void Serve(HttpListenerContext context)
    {
        var request = context.Request;
        string fileName = request.QueryString["fileName"] ?? "";
        Console.WriteLine(request.HttpMethod + " " + request.Url.AbsolutePath + " fileName=" + fileName);
        if (request.Headers["Authorization"] != "Bearer " + Token)
        {
            context.Response.StatusCode = 401;
            return;
        }
        string path = Path.Combine(Folder, fileName);
        if (request.Url.AbsolutePath.EndsWith("/info"))
        {
            var file = new FileInfo(path);
            string json = "{\"FileName\":\"" + fileName.Replace("\\", "\\\\").Replace("\"", "\\\"") + "\",\"Exists\":" + (file.Exists ? "true" : "false")
                + (file.Exists ? ",\"Size\":" + file.Length + ",\"LastModified\":\"" + file.LastWriteTimeUtc.ToString("yyyy-MM-ddTHH:mm:ss.fffZ", CultureInfo.InvariantCulture) + "\"" : "") + "}";
            byte[] body = Encoding.UTF8.GetBytes(json);
            context.Response.ContentType = "application/json";
            context.Response.OutputStream.Write(body, 0, body.Length);
        }
        else if (request.Url.AbsolutePath.EndsWith("/download") && File.Exists(path))
        {
            context.Response.ContentType = "application/octet-stream";
            context.Response.ContentLength64 = new FileInfo(path).Length;
            // A client that cancels closes the connection: the rest is not sent.
            try
            {
                using (var file = File.OpenRead(path))
                    file.CopyTo(context.Response.OutputStream);
            }
            catch (Exception e) when (e is IOException || e is HttpListenerException)
            {
                Console.WriteLine("download interrupted: " + e.Message);
            }
        }
        else
            context.Response.StatusCode = 404;
    }
}

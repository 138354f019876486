// Stand-in for the service's media folder that the player client downloads from (play commands'
// URLs and the sync queue): GET /medias/<path> serves <folder>/medias/<path> with its date as
// Last-Modified; each download is added to received.txt.
using System;
using System.IO;
using System.Net;

partial class TVToolsService
{
    public void ServeFile(HttpListenerContext context)
    {
        string path = Uri.UnescapeDataString(context.Request.Url.AbsolutePath).TrimStart('/');
        string file = Path.GetFullPath(In(path));
        bool ok = path.StartsWith("medias/") && file.StartsWith(Path.GetFullPath(In("medias"))) && File.Exists(file);
        Note("download " + path + (ok ? "" : " not found"));
        if (!ok)
        {
            context.Response.StatusCode = 404;
            return;
        }
        context.Response.Headers["Last-Modified"] = File.GetLastWriteTimeUtc(file).ToString("R");
        byte[] body = File.ReadAllBytes(file);
        context.Response.ContentLength64 = body.Length;
        context.Response.OutputStream.Write(body, 0, body.Length);
    }
}

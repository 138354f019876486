// Stand-in for an IPX800 v4 relay board (a device on the network): Servers.exe ipx800 <port> <states file> <api key>.
// GET /api/xdevices.json?key=<api key>&Get=R answers the relays, Get=D the digital inputs, as
// {"R1":1,"R2":0,...}, from the states file a run edits (one "R1 1" or "D3 0" a line); a wrong key gets 401.
using System;
using System.IO;
using System.Net;
using System.Text;

static class Ipx800Board
{
    public static string StatesFile, Key;

    public static void Serve(HttpListenerContext context)
    {
        var q = context.Request.QueryString;
        Console.WriteLine("GET " + context.Request.Url.PathAndQuery);
        if (context.Request.Url.AbsolutePath != "/api/xdevices.json" || q["key"] != Key)
        {
            context.Response.StatusCode = 401;
            return;
        }
        var json = new StringBuilder();
        foreach (string line in File.ReadAllLines(StatesFile))
        {
            string[] p = line.Split(' ');
            if (p.Length == 2 && p[0].StartsWith(q["Get"] ?? "?"))
                json.Append((json.Length == 0 ? "" : ",") + "\"" + p[0] + "\":" + p[1]);
        }
        byte[] body = Encoding.UTF8.GetBytes("{" + json + "}");
        context.Response.ContentType = "application/json";
        context.Response.OutputStream.Write(body, 0, body.Length);
    }
}

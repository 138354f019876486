// Stand-in servers on localhost for the parts' outside hosts: Servers.exe <kind> <port> [arguments].
using System;
using System.IO;
using System.Net;

static class Program
{
    static int Main(string[] args)
    {
        if (args.Length < 2)
        {
            Console.Error.WriteLine("usage: Servers.exe licence <port> | webdav <port> <calendar data file> | webapi <port> <folder> <token> | webservice <port> <folder> | ipx800 <port> <states file> <api key>");
            return 1;
        }
        var listener = new HttpListener();
        listener.Prefixes.Add("http://127.0.0.1:" + args[1] + "/");
        listener.Start();
        Action<HttpListenerContext> serve;
        switch (args[0])
        {
            case "licence": serve = LicenceServer.Serve; break;
            case "webdav": WebDavCalendarServer.DataFile = args[2]; serve = WebDavCalendarServer.Serve; break;
            case "webapi": WebApiFileServer.Folder = args[2]; WebApiFileServer.Token = args[3]; serve = WebApiFileServer.Serve; break;
            case "webservice": serve = WebServiceServer.Start(args[2]); break;
            case "ipx800": Ipx800Board.StatesFile = args[2]; Ipx800Board.Key = args[3]; serve = Ipx800Board.Serve; break;
            default: Console.Error.WriteLine("unknown kind " + args[0]); return 1;
        }
        Console.WriteLine(args[0] + " listening on port " + args[1]);
        while (true)
        {
            var context = listener.GetContext();
            try { serve(context); }
            catch (IOException e) when (e.InnerException is System.Net.Sockets.SocketException) { Console.Error.WriteLine(e.Message); context.Response.Abort(); continue; } // the client hung up mid-answer
            catch (Exception e) { Console.Error.WriteLine(e); context.Response.StatusCode = 500; }
            context.Response.Close();
        }
    }
}

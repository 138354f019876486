using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;

// Starts the built programs and stand-ins (copied beside the tests) the way their users do.
static class Programs
{
    public static readonly string Dir = AppDomain.CurrentDomain.BaseDirectory;

    public static string NewFolder()
    {
        string folder = Path.Combine(Path.GetTempPath(), "tests-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(folder);
        return folder;
    }

    static readonly Random random = new Random();

    // Below 32768: the licence client reads its proxy port as a short.
    public static int FreePort()
    {
        while (true)
        {
            int port;
            lock (random) port = random.Next(20000, 32000);
            var l = new TcpListener(IPAddress.Loopback, port);
            try { l.Start(); l.Stop(); return port; }
            catch (SocketException) { }
        }
    }

    public static Process Start(string exe, string workDir, params string[] args)
    {
        var info = new ProcessStartInfo("mono", "\"" + Path.Combine(Dir, exe) + "\" " + string.Join(" ", Array.ConvertAll(args, a => "\"" + a + "\"")))
        {
            WorkingDirectory = workDir,
            UseShellExecute = false,
            RedirectStandardOutput = true,
            RedirectStandardInput = true,
        };
        info.EnvironmentVariables["MONO_IOMAP"] = "all";
        return Process.Start(info);
    }

    public static string Run(string exe, string workDir, params string[] args)
    {
        using (var p = Start(exe, workDir, args))
        {
            string output = p.StandardOutput.ReadToEnd();
            if (!p.WaitForExit(60000)) { p.Kill(); throw new TimeoutException(exe); }
            return output;
        }
    }

    // A stand-in server of stubs/Servers on a free port; the caller kills it.
    public static Process Server(string kind, out int port, params string[] args)
    {
        for (int tries = 1; ; tries++)
        {
            port = FreePort();
            var all = new string[args.Length + 2];
            all[0] = kind; all[1] = port.ToString();
            args.CopyTo(all, 2);
            var p = Start("Servers.exe", Dir, all);
            if (p.StandardOutput.ReadLine() != null) // "... listening on port N"
            {
                p.StandardOutput.BaseStream.CopyToAsync(Stream.Null); // what it prints of each call: a full pipe would stop it
                return p;
            }
            p.WaitForExit(); // another test took the port meanwhile
            if (tries == 5) throw new InvalidOperationException("Servers.exe " + kind + " does not start");
        }
    }

    // A client under the host window stand-in ({hwnd} in an argument is the host's handle); the
    // caller kills it.
    public static Process Host(string client, params string[] args)
    {
        var all = new string[args.Length + 1];
        all[0] = Path.Combine(Dir, client);
        args.CopyTo(all, 1);
        return Start("Host.exe", Dir, all);
    }

    // The next line a started program prints, waited for at most the given seconds.
    public static string ReadLine(Process p, int seconds)
    {
        var line = p.StandardOutput.ReadLineAsync();
        if (!line.Wait(seconds * 1000)) throw new TimeoutException("no line from " + p.StartInfo.Arguments);
        return line.Result;
    }
}

using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using Xunit;

// The player client (005) under the host stand-in, against the web-service stand-in.
public class PlayerClientConnectTests
{
    internal sealed class Player : IDisposable
    {
        public readonly string Dir = Programs.NewFolder();
        readonly BlockingCollection<string> lines = new BlockingCollection<string>();
        readonly List<string> seen = new List<string>();
        Process server, host;

        public Player(string password, params string[] players)
        {
            File.WriteAllText(Path.Combine(Dir, "service.xml"), "<service><company>demo</company><password>secret</password><companyID>3</companyID></service>");
            File.WriteAllLines(Path.Combine(Dir, "players.txt"), players);
            int port;
            server = Programs.Server("webservice", out port, Dir);
            File.WriteAllText(Path.Combine(Dir, "register.xml"), "<settings><URL>http://127.0.0.1:" + port + "/TVToolsService1.asmx</URL>"
                + "<company>demo</company><PASSWORD>" + password + "</PASSWORD><numID>7</numID><DELAY>1</DELAY><TVToolsPath>.</TVToolsPath></settings>");
        }

        public void Queue(string name, string command)
        {
            Directory.CreateDirectory(Path.Combine(Dir, "commands"));
            File.WriteAllText(Path.Combine(Dir, "commands", name), command);
        }

        public void Start()
        {
            var info = new ProcessStartInfo("mono", "\"" + Path.Combine(Programs.Dir, "Host.exe") + "\" \"" + Path.Combine(Programs.Dir, "BraraZo.exe") + "\" register.xml {hwnd}")
            {
                WorkingDirectory = Dir,
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardInput = true,
            };
            info.EnvironmentVariables["MONO_IOMAP"] = "all";
            info.EnvironmentVariables["LANG"] = "fr_FR.UTF-8";
            host = Process.Start(info);
            host.OutputDataReceived += (s, e) => { if (e.Data != null) lines.Add(e.Data); };
            host.BeginOutputReadLine();
        }

        public void Send(string line)
        {
            host.StandardInput.WriteLine(line);
            host.StandardInput.Flush();
        }

        // The first line the host printed (before or within the timeout) that starts with start.
        public string WaitFor(string start, int seconds = 20)
        {
            var until = DateTime.Now.AddSeconds(seconds);
            string line;
            foreach (string old in seen)
                if (old.StartsWith(start))
                    return old;
            while (lines.TryTake(out line, Math.Max(0, (int)(until - DateTime.Now).TotalMilliseconds)))
            {
                seen.Add(line);
                if (line.StartsWith(start))
                    return line;
            }
            throw new TimeoutException("no \"" + start + "\" from the host");
        }

        public string Received => File.Exists(Path.Combine(Dir, "received.txt")) ? File.ReadAllText(Path.Combine(Dir, "received.txt")) : "";

        public void Dispose()
        {
            foreach (var p in new[] { host, server })
                try { if (p != null && !p.HasExited) p.Kill(); } catch (InvalidOperationException) { }
        }
    }

    [Fact]
    public void ConnectsSendsItsStateAndRunsTheCommandOfTheReply()
    {
        using (var player = new Player("secret", "7"))
        {
            player.Queue("1", "1!4!33¤bonjour");
            player.Start();
            player.WaitFor("post 0x472 11 ");
            player.WaitFor("post 0x472 9 0");
            player.WaitFor("post 0x472 21 0");
            Assert.Contains("<command1>4!33¤bonjour</command1>", File.ReadAllText(Path.Combine(player.Dir, "sendMessage01.xml")));
            Assert.Contains("state3 7 ", player.Received);
            player.Send("post 0x3056 5 0");
            player.WaitFor("post 0x472 15 2");
            player.Send("post 0x3056 1 0");
            player.WaitFor("client ended 0");
        }
    }

    [Fact]
    public void UnknownSessionTellsTheHostAndQuits()
    {
        using (var player = new Player("secret", "8"))
        {
            player.Start();
            player.WaitFor("post 0x472 3 0");
            player.WaitFor("client ended 0");
            Assert.Contains("state3 7 ", player.Received);
        }
    }

    [Fact]
    public void RefusedConnectCountsDownThenAsksForARestart()
    {
        using (var player = new Player("wrong", "7"))
        {
            player.Start();
            player.WaitFor("post 0x472 11 ");
            player.WaitFor("client ended 1", 60);
            Assert.DoesNotContain("state", player.Received);
        }
    }
}

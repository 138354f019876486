using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Xunit;
using Player = PlayerClientConnectTests.Player;

// The host's COMAIN messages to the player client (005), with the files they read, under the host stand-in.
public class PlayerClientHostMessageTests
{
    static void Write(Player p, string file, int com, string command1)
    {
        File.WriteAllText(Path.Combine(p.Dir, file), "<generalParams><com>" + com + "</com><command1>" + command1 + "</command1></generalParams>");
    }

    // sendMessage0.xml with its sub-command, then COMAIN 20; the host hears 0x472/20 first.
    static void Message0(Player p, int sub, string command1)
    {
        Write(p, "sendMessage0.xml", sub, command1);
        p.Send("post 0x3056 20 0");
        Thread.Sleep(1500);
    }

    static string Until(Player p, string text, int seconds = 15)
    {
        for (var until = DateTime.Now.AddSeconds(seconds); DateTime.Now < until; Thread.Sleep(200))
            if (p.Received.Contains(text))
                return p.Received;
        throw new TimeoutException("the service never got \"" + text + "\"");
    }

    static void Eventually(Func<bool> done)
    {
        for (var until = DateTime.Now.AddSeconds(15); !done(); Thread.Sleep(200))
            if (DateTime.Now > until)
                throw new TimeoutException();
    }

    static Player Started()
    {
        var p = new Player("secret", "7");
        p.Start();
        p.WaitFor("post 0x472 11 ");
        Until(p, "state3 7 ok");
        return p;
    }

    [Fact]
    public void StateSubCommandsAndMessagesReachTheService()
    {
        using (var p = Started())
        {
            Message0(p, 1, "mon état¤a");
            Message0(p, 12, "écran 3");
            Message0(p, 2, "9!bonjour");
            Until(p, "command 9 7 7!bonjour");
            Until(p, "state2 10 écran 3");
            Assert.Contains("state3 7 mon état¤a", Until(p, "state2 10 écran 3"));
            Write(p, "roomBooking.xml", 0, "5!60!salle");
            p.Send("post 0x3056 9 0");
            Until(p, "command 0 7 5!60!salle\r\n\r\nno https certificate error");
        }
    }

    [Fact]
    public void GenericRequestsNumberRightsAndStats()
    {
        using (var p = Started())
        {
            Directory.CreateDirectory(Path.Combine(p.Dir, "generic"));
            File.WriteAllText(Path.Combine(p.Dir, "generic", "26.txt"), "42");
            p.Send("post 0x3056 8 3");
            Until(p, "generic 16 7 3");
            p.Send("post 0x3056 10 4");
            p.WaitFor("post 0x3056 17 42");
            Until(p, "generic1 27 7");
            Write(p, "sendStats.xml", 0, "vu 12");
            p.Send("post 0x3056 21 0");
            Assert.Matches(@"generic 21 7 0 \d{4}/\d\d/\d\d \d\d:\d\d:\d\d,vu 12", Until(p, ",vu 12"));
        }
    }

    [Fact]
    public void UploadAndDownloadByChunksThenCancel()
    {
        using (var p = Started())
        {
            string local = Path.Combine(p.Dir, "clip.bin"), remote = Path.Combine(p.Dir, "files", "media", "clip.bin");
            var data = new byte[200000];
            new Random(1).NextBytes(data);
            File.WriteAllBytes(local, data);
            Message0(p, 6, "7!" + local + "!media\\clip.bin");
            p.WaitFor("post 0x472 14 100");
            p.WaitFor("post 0x472 12 1");
            Assert.Equal(data, File.ReadAllBytes(remote));
            File.SetLastWriteTime(remote, new DateTime(2024, 3, 5, 10, 20, 30));
            string got = Path.Combine(p.Dir, "got", "clip.bin");
            File.WriteAllText(Path.Combine(p.Dir, "onlyWebService.txt"), "");
            Message0(p, 8, "7!" + got + "!media\\clip.bin");
            Eventually(() => File.Exists(got) && File.GetLastWriteTime(got).Year == 2024);
            Assert.Equal(data, File.ReadAllBytes(got));
            Assert.Equal(new DateTime(2024, 3, 5, 10, 20, 30), File.GetLastWriteTime(got));

            File.WriteAllBytes(local, new byte[6000000]);
            Message0(p, 6, "7!" + local + "!media\\big.bin");
            p.Send("post 0x3056 6 0");
            p.WaitFor("post 0x472 12 2");
            Assert.Contains("canceled by user", File.ReadAllText(Path.Combine(p.Dir, "sendMessage01.xml")));
            Assert.False(File.Exists(Path.Combine(p.Dir, "files", "media", "big.bin")));
        }
    }

    [Fact]
    public void BadRequestsAreDroppedAndAMissingFileIsReported()
    {
        using (var p = Started())
        {
            string local = Path.Combine(p.Dir, "clip.bin");
            File.WriteAllBytes(local, new byte[6000000]);
            Message0(p, 6, "x!" + local + "!media\\a.bin");
            Message0(p, 6, "7!" + local + "!media\\b.bin");
            Message0(p, 7, "7!" + Path.Combine(p.Dir, "got", "c.bin") + "!media\\b.bin");
            p.WaitFor("post 0x472 12 1");
            Assert.False(File.Exists(Path.Combine(p.Dir, "files", "media", "a.bin")));
            Assert.False(File.Exists(Path.Combine(p.Dir, "got", "c.bin")));
            Message0(p, 7, "7!" + Path.Combine(p.Dir, "got", "none.bin") + "!media\\none.bin");
            p.WaitFor("post 0x472 12 2");
            Assert.Contains("none.bin", File.ReadAllText(Path.Combine(p.Dir, "sendMessage01.xml")));
        }
    }

    [Fact]
    public void WebApiDownloadAndWebSocketServer()
    {
        int api, ws = Programs.FreePort();
        string served = Programs.NewFolder();
        File.WriteAllText(Path.Combine(served, "w.bin"), "contenu");
        var server = Programs.Server("webapi", out api, served, "jeton");
        using (var p = new Player("secret", "7"))
        {
            try
            {
                string settings = Path.Combine(p.Dir, "register.xml");
                File.WriteAllText(settings, File.ReadAllText(settings).Replace("</settings>", "<webApiURL>http://127.0.0.1:" + api
                    + "/api/files</webApiURL><webApiToken>jeton</webApiToken><webSocketServerPort>" + ws + "</webSocketServerPort></settings>"));
                p.Start();
                p.WaitFor("post 0x472 11 ");
                Until(p, "state3 7 ok");
                Message0(p, 9, "7!" + Path.Combine(p.Dir, "got", "w.bin") + "!w.bin");
                p.WaitFor("post 0x472 12 1");
                Assert.Equal("contenu", File.ReadAllText(Path.Combine(p.Dir, "got", "w.bin")));
                p.Send("post 0x3056 16 0");
                Thread.Sleep(1500);
                new TcpClient("127.0.0.1", ws).Close();
                p.Send("post 0x3056 17 0");
                Thread.Sleep(1500);
                Assert.Throws<SocketException>(() => new TcpClient("127.0.0.1", ws));
            }
            finally
            {
                server.Kill();
            }
        }
    }

    // A web API download (mode 4) that the host stops (24) before the API has answered: its
    // worker ends later, when the API goes away, and the player goes on.
    [Fact]
    public void AStoppedWebApiDownloadLeavesThePlayerRunning()
    {
        var silent = new TcpListener(IPAddress.Loopback, 0); // takes the connection, never answers
        silent.Start();
        using (var p = new Player("secret", "7"))
        {
            string settings = Path.Combine(p.Dir, "register.xml");
            File.WriteAllText(settings, File.ReadAllText(settings).Replace("</settings>", "<webApiURL>http://127.0.0.1:"
                + ((IPEndPoint)silent.LocalEndpoint).Port + "</webApiURL><webApiToken>jeton</webApiToken></settings>"));
            p.Start();
            p.WaitFor("post 0x472 11 ");
            Until(p, "state3 7 ok");
            Message0(p, 9, "7!" + Path.Combine(p.Dir, "got", "w.bin") + "!w.bin");
            p.Send("post 0x3056 24 0");
            p.WaitFor("post 0x472 12 2");
            Thread.Sleep(4000);
            silent.Stop();
            Thread.Sleep(1000);
            p.Send("post 0x3056 5 0");
            p.WaitFor("post 0x472 15 ");
        }
    }
}

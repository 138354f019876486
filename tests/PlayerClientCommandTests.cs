using System;
using System.IO;
using System.Text;
using Xunit;
using Player = PlayerClientConnectTests.Player;

// The server's commands to the player client: each one queued at the web-service stand-in as a
// state reply "1!<id>!68¤<base64 GeneralParams>", run by the client under the host stand-in.
public class PlayerClientCommandTests
{
    static string Command(int id, int com, params string[] fields)
    {
        var xml = new StringBuilder("<generalParams><com>" + com + "</com>");
        for (int i = 0; i < fields.Length; i += 2)
            xml.Append("<" + fields[i] + ">" + fields[i + 1] + "</" + fields[i] + ">");
        return "1!" + id + "!68¤" + Convert.ToBase64String(Encoding.UTF8.GetBytes(xml + "</generalParams>"));
    }

    static string Write(Player p, string name, string text, DateTime date)
    {
        string file = Path.Combine(p.Dir, name);
        Directory.CreateDirectory(Path.GetDirectoryName(file));
        File.WriteAllText(file, text);
        File.SetLastWriteTime(file, date);
        return file;
    }

    // A program the client starts, where it looks for it.
    static void Install(Player p, string exe, string dir)
    {
        Directory.CreateDirectory(Path.Combine(p.Dir, dir));
        File.Copy(Path.Combine(Programs.Dir, exe), Path.Combine(p.Dir, dir, exe));
        System.Diagnostics.Process.Start("chmod", "+x " + Path.Combine(p.Dir, dir, exe)).WaitForExit();
    }

    static readonly DateTime Old = new DateTime(2022, 5, 12, 10, 11, 12);

    static void WaitUntil(Func<bool> done)
    {
        for (int i = 0; i < 100 && !done(); i++)
            System.Threading.Thread.Sleep(200);
    }

    [Fact]
    public void PlayDownloadsAFileWithAnotherDateOnlyThenHandsEachToThePlayer()
    {
        using (var p = new Player("secret", "7"))
        {
            Write(p, "videos/a.mp4", "local", Old);
            Write(p, "medias/videos/b.mp4", "from the server", Old);
            string url = "http://127.0.0.1:" + new Uri(File.ReadAllText(Path.Combine(p.Dir, "register.xml")).Split('>')[2].Split('<')[0]).Port + "/medias/videos/";
            p.Queue("1", Command(42, 1, "command1", url + "a.mp4", "command2", "a.mp4", "command3", "12/05/2022 10:11:12"));
            p.Queue("2", Command(42, 10, "command1", url + "b.mp4", "command2", "sub\\b.mp4", "command3", "13/06/2023 14:15:16"));
            p.Start();
            p.WaitFor("post 0x472 21 0");
            string b = Path.Combine(p.Dir, "videos", "sub", "b.mp4");
            WaitUntil(() => File.Exists(b) && File.ReadAllText(Path.Combine(p.Dir, "sendMessage01.xml")).Contains("<com>10</com>"));
            Assert.Equal("from the server", File.ReadAllText(b));
            Assert.Equal(new DateTime(2023, 6, 13, 14, 15, 16), File.GetLastWriteTime(b));
            Assert.DoesNotContain("download medias/videos/a.mp4", p.Received);
        }
    }

    [Fact]
    public void RightsAreFetchedWrittenAndTheHostIsTold()
    {
        using (var p = new Player("secret", "7"))
        {
            Write(p, "generic1/27.txt", "<rights>r1</rights>", Old);
            p.Queue("1", Command(42, 3));
            p.Start();
            p.WaitFor("post 0x3056 18 0");
            Assert.Contains("<rights>r1</rights>", File.ReadAllText(Path.Combine(p.Dir, "rights.xml")));
        }
    }

    [Fact]
    public void MediaCheckListsTheMissingFilesAndRepliesTheCurrentOnes()
    {
        using (var p = new Player("secret", "7"))
        {
            Write(p, "videos/a.mp4", "a", Old);
            Directory.CreateDirectory(Path.Combine(p.Dir, "prive", "temp"));
            p.Queue("1", Command(42, 4, "command3", "11,a.mp4µ12/05/2022 10:11:12¤12,c.mp4¤13,a.mp4µ01/01/2020 00:00:00¤14,..\\..\\x.mp4"));
            p.Start();
            p.WaitFor("post 0x472 32 0");
            Assert.Contains("<command1>videos\\c.mp4¤videos\\a.mp4</command1>", File.ReadAllText(Path.Combine(p.Dir, "prive", "temp", "TVTProjectorCommand.xml")));
            WaitUntil(() => p.Received.Contains("command 42 7 "));
            Assert.Contains("command 42 7 7!68!4!¤11" + Environment.NewLine, p.Received);
        }
    }

    [Fact]
    public void VideoWallCommandIsWrittenForTheHost()
    {
        using (var p = new Player("secret", "7"))
        {
            Directory.CreateDirectory(Path.Combine(p.Dir, "prive", "temp"));
            p.Queue("1", Command(42, 5, "command1", "mur 2x2"));
            p.Start();
            p.WaitFor("post 0x472 33 0");
            Assert.Contains("<command1>mur 2x2</command1>", File.ReadAllText(Path.Combine(p.Dir, "prive", "temp", "videoWallCommand.xml")));
        }
    }

    // Code 30's list (the listing's own format, one line without a comma) is queued and fetched
    // file after file with the server's dates; the sync log (8) then tells each file's status and
    // the directory list (6) the synchronized folder, its subfolders but temp and thumbs.db. A
    // second sync (7) fetches again a file changed on the server and one missing the first time.
    [Fact]
    public void SyncFetchesTheListedFilesInTurnThenLogAndListingTellTheResult()
    {
        using (var p = new Player("secret", "7"))
        {
            Write(p, "nv/ftpParameters.xml", "<everyWhereFTPParameters><evWSynchoDirectories><evWSynchoDirectory><pcID>7</pcID><dir>s</dir></evWSynchoDirectory></evWSynchoDirectories></everyWhereFTPParameters>", Old);
            string list = "13/06/2023 14:15:16,c:\\tvtools\\videos\\s\\1.mp4\r\nsans virgule\r\n14/06/2023 08:00:00,c:\\tvtools\\videos\\s\\2.mp4\r\n,c:\\tvtools\\videos\\s\\3.mp4\r\n";
            Write(p, "generic1/30.txt", list, Old);
            Write(p, "medias/videos/s/1.mp4", "un", new DateTime(2023, 6, 13, 14, 15, 16));
            Write(p, "medias/videos/s/2.mp4", "deux", new DateTime(2023, 6, 14, 8, 0, 0));
            Write(p, "videos/s/d/e/f.mp4", "f", Old);
            Write(p, "videos/s/d/temp/t.mp4", "t", Old);
            Write(p, "videos/s/d/thumbs.db", "t", Old);
            p.Start();
            string two = Path.Combine(p.Dir, "videos", "s", "2.mp4");
            WaitUntil(() => p.Received.Contains("download medias/videos/s/3.mp4 not found"));
            Assert.Equal("deux", File.ReadAllText(two));
            Assert.Equal(new DateTime(2023, 6, 14, 8, 0, 0), File.GetLastWriteTime(two));
            Assert.Equal(new DateTime(2023, 6, 13, 14, 15, 16), File.GetLastWriteTime(Path.Combine(p.Dir, "videos", "s", "1.mp4")));
            p.Queue("1", Command(43, 8));
            p.Queue("2", Command(43, 6));
            WaitUntil(() => p.Received.Contains("command 43 7 7!68!6!"));
            Assert.Contains("    OK videos\\s\\2.mp4 status=OK", p.Received);
            Assert.Contains("not OK videos\\s\\3.mp4", p.Received);
            Assert.Contains("14/06/2023 08:00:00,c:\\tvtools\\videos\\s", p.Received);
            Assert.Contains("12/05/2022 10:11:12,c:\\tvtools\\videos\\s\\d\\e\\f.mp4", p.Received);
            Assert.DoesNotContain("t.mp4", p.Received);
            Assert.DoesNotContain("thumbs.db", p.Received);
            Write(p, "generic1/30.txt", list.Replace("13/06/2023 14:15:16", "15/06/2023 09:00:00"), Old);
            Write(p, "medias/videos/s/1.mp4", "un bis", new DateTime(2023, 6, 15, 9, 0, 0));
            Write(p, "medias/videos/s/3.mp4", "trois", Old);
            p.Queue("3", Command(43, 7));
            string one = Path.Combine(p.Dir, "videos", "s", "1.mp4"), three = Path.Combine(p.Dir, "videos", "s", "3.mp4");
            WaitUntil(() => File.GetLastWriteTime(three) == Old && File.GetLastWriteTime(one) == new DateTime(2023, 6, 15, 9, 0, 0));
            Assert.Equal("un bis", File.ReadAllText(one));
            Assert.Equal("trois", File.ReadAllText(three));
        }
    }

    [Fact]
    public void JobFilesGoOutWithTheStateAndTheServersFilesAreWrittenWithItsDates()
    {
        using (var p = new Player("secret", "7"))
        {
            Write(p, "jobs/j1.xml", "<generalParams><com>1</com><command1>playlists\\p1.xml</command1></generalParams>", Old);
            Write(p, "blf/playlists/p1.xml", "<playlist>p1</playlist>", new DateTime(2023, 3, 4, 5, 6, 7));
            p.Start();
            string file = Path.Combine(p.Dir, "playlists", "p1.xml");
            WaitUntil(() => File.Exists(file));
            Assert.Contains("blf=playlists\\p1.xml", p.Received);
            Assert.Contains("<playlist>p1</playlist>", File.ReadAllText(file));
            Assert.Equal(new DateTime(2023, 3, 4, 5, 6, 7), File.GetLastWriteTime(file));
        }
    }

    static void StartBooking(Player p)
    {
        Install(p, "TVTBooking.exe", "prive/dotnet/TVTBooking");
        Write(p, "generic1/31.txt", "<config><bookingFile>salle1.xml</bookingFile><bookings><b>9h Dupont</b></bookings></config>", Old);
        p.Queue("1", Command(42, 20));
        p.Start();
        WaitUntil(() => File.Exists(Path.Combine(p.Dir, "misc", "booking", "salle1.xml")) && p.Started().GetEnumerator().MoveNext());
        Assert.Single(p.Started());
    }

    // Booking on (20): the program is started with the server's config (31); once it has announced
    // itself (0x0476/25), its booking file goes up (32), again when it changes.
    [Fact]
    public void BookingStartsWithItsConfigAndItsChangedFileGoesUp()
    {
        using (var p = new Player("secret", "7"))
        {
            StartBooking(p);
            p.Send("post 0x476 25 1");
            WaitUntil(() => p.Received.Contains("generic1 32 7 salle1.xml <bookings><b>9h Dupont</b></bookings>"));
            Write(p, "misc/booking/salle1.xml", "<bookings><b>11h Durand</b></bookings>", DateTime.Now);
            WaitUntil(() => p.Received.Contains("generic1 32 7 salle1.xml <bookings><b>11h Durand</b></bookings>"));
            Assert.Contains("generic1 32 7 salle1.xml <bookings><b>11h Durand</b></bookings>", p.Received);
        }
    }

    // Booking off (21): the program is killed and the marker that lets it start is gone.
    [Fact]
    public void BookingStopEndsTheProgram()
    {
        using (var p = new Player("secret", "7"))
        {
            StartBooking(p);
            p.Queue("2", Command(42, 21));
            WaitUntil(() => !p.Started().GetEnumerator().MoveNext());
            Assert.Empty(p.Started());
            Assert.False(File.Exists(Path.Combine(p.Dir, "prive", "mustStartTVTBookingFromBraraLinWSClient.txt")));
        }
    }

    static void StartDomotics(Player p, string boards)
    {
        Install(p, "TVTUbeeController.exe", Player.Cleode);
        Write(p, "generic/41.txt", "<domoticServerExchange><domBats><domoticServerExchangeBat><batId>6</batId></domoticServerExchangeBat><domoticServerExchangeBat><batId>5</batId><zigbeeCapteur>1</zigbeeCapteur><ipx800s>"
            + boards + "</ipx800s></domoticServerExchangeBat></domBats></domoticServerExchange>", Old);
        p.Queue("1", Command(42, 22, "var1", "5"));
        p.Start();
        WaitUntil(() => p.Received.Contains(",99,1,domotic server started"));
        Assert.Single(p.Started());
    }

    // Domotics on (22): the controller of building 5 (of two) is started and finds its device (99,1);
    // its IPX800 boards are read, one answers (98,2), one refuses its key (98,1); the outputs and
    // inputs go with sendState3, again when they change.
    [Fact]
    public void DomoticsStartsTheControllerAndReportsItsBoards()
    {
        using (var p = new Player("secret", "7"))
        {
            string states = Write(p, "states.txt", "R1 1\nR33 1\nD2 1\n", Old);
            int port;
            var board = Programs.Server("ipx800", out port, states, "k1");
            try
            {
                string ipx = "<IPX800><id>{0}</id><argument>http://127.0.0.1;" + port + ";{1}</argument></IPX800>";
                StartDomotics(p, string.Format(ipx, 11, "k1") + string.Format(ipx, 12, "mauvaise"));
                WaitUntil(() => p.Received.Contains(",98,1,12") && p.Received.Contains("<I1>2</I1>"));
                Assert.Contains(",98,2,11", p.Received);
                Assert.Contains("<O1>1</O1>", p.Received);
                Assert.Contains("<O2>2</O2>", p.Received);
                File.WriteAllText(states, "R1 1\nR2 1\nR33 1\nD2 1\n");
                WaitUntil(() => p.Received.Contains("<O1>3</O1>"));
                Assert.Contains("<O1>3</O1>", p.Received);
            }
            finally
            {
                board.Kill();
            }
        }
    }

    // Domotics off (23): the controller is asked to stop (2,0,0), answers and ends.
    [Fact]
    public void DomoticsStopAsksTheControllerToEnd()
    {
        using (var p = new Player("secret", "7"))
        {
            StartDomotics(p, "");
            p.Queue("2", Command(42, 23));
            WaitUntil(() => !p.Started().GetEnumerator().MoveNext());
            Assert.Empty(p.Started());
            Assert.Equal("ok 2,0,0", File.ReadAllText(Path.Combine(p.Dir, Player.Cleode, "answer.txt")));
        }
    }

    // Schedule reload (24): horaires.txt is written and the controller told "11,0,FF"; its event
    // files go up as lines (34) and, the schedule ones (3), in the event table (35).
    [Fact]
    public void ScheduleReloadReachesTheControllerAndItsEventsGoUp()
    {
        using (var p = new Player("secret", "7"))
        {
            StartDomotics(p, "");
            p.Queue("2", Command(42, 24, "command1", "08:00 18:00\n09:00 12:00"));
            WaitUntil(() => p.Received.Contains("generic1 35 "));
            Assert.Contains(",11,0,FF", p.Received);
            Assert.Contains(",3,2,09:00 12:00", p.Received);
            Assert.Contains("<numParam>1</numParam>", p.Received);
            Assert.Contains(",3,1,08:00 18:00</com>", p.Received);
        }
    }

    // A schedule that comes before domotics on is kept for the controller (its folder is made).
    [Fact]
    public void ScheduleBeforeDomoticsIsKept()
    {
        using (var p = new Player("secret", "7"))
        {
            p.Queue("1", Command(42, 24, "command1", "07:00 19:00"));
            p.Start();
            string cleode = Path.Combine(p.Dir, Player.Cleode);
            WaitUntil(() => File.Exists(Path.Combine(cleode, "command.txt")));
            Assert.Contains("07:00 19:00", File.ReadAllText(Path.Combine(cleode, "horaires.txt")));
            Assert.Equal("11,0,FF", File.ReadAllText(Path.Combine(cleode, "command.txt")));
        }
    }

    // The play and sync downloads (DownloadTask) go through the system proxy at its own port.
    [Fact]
    public void DownloadsUseTheSystemProxyWithItsPort()
    {
        System.Net.IWebProxy system = System.Net.WebRequest.DefaultWebProxy;
        try
        {
            System.Net.WebRequest.DefaultWebProxy = new System.Net.WebProxy("http://127.0.0.1:3128");
            var proxy = (System.Net.WebProxy)new DownloadTask().ResolveProxy();
            Assert.Equal(new Uri("http://127.0.0.1:3128/"), proxy.Address);
        }
        finally { System.Net.WebRequest.DefaultWebProxy = system; }
    }

    // IndexOfNth finds the fields the state splice replaces; with fewer separators it says -1.
    [Fact]
    public void IndexOfNthGivesMinusOneWhenTheValueIsNotThereNTimes()
    {
        var handler = new BraraZo.MessageHandler();
        Assert.Equal(3, handler.IndexOfNth("a¤b¤c", "¤", 0, 2));
        Assert.Equal(-1, handler.IndexOfNth("a¤b¤c¤d¤e", "¤", 0, 8));
        Assert.Equal(-1, handler.IndexOfNth("a¤b¤c¤d¤e", "¤", 0, 5));
    }
}

using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using ICSharpCode.SharpZipLib.Zip;
using Xunit;

// The commands the host window stand-in sends the admin client form (004), carried out against the
// web service stand-in, whose folder holds the remote files and the queued answers.
public class AdminClientCommandTests : IDisposable
{
    readonly string folder = Programs.NewFolder();
    readonly Process server, host;
    static readonly DateTime date = new DateTime(2021, 3, 4, 5, 6, 7);

    public AdminClientCommandTests()
    {
        File.WriteAllText(Path.Combine(folder, "service.xml"),
            "<service><company>demo</company><password>secret</password><companyID>7</companyID><nextSessionID>501</nextSessionID></service>");
        int port;
        server = Programs.Server("webservice", out port, folder);
        string settings = Path.Combine(folder, "register.xml");
        File.WriteAllText(settings, "<settings><URL>http://127.0.0.1:" + port + "/TVToolsService1.asmx</URL><PASSWORD>secret</PASSWORD>"
            + "<company>demo</company><numID>3</numID><TVToolsPath>" + folder + "</TVToolsPath></settings>");
        host = Programs.Host("CalvoRix.exe", settings, "{hwnd}", "0");
        Programs.ReadLine(host, 30);
        Assert.Equal("post 0x472 16 501", Programs.ReadLine(host, 30));
    }

    public void Dispose()
    {
        server.Kill();
        if (!host.HasExited) host.Kill();
    }

    string In(string name, int size = 0)
    {
        string path = Path.Combine(folder, name);
        Directory.CreateDirectory(Path.GetDirectoryName(path));
        var bytes = new byte[size];
        new Random(size).NextBytes(bytes);
        File.WriteAllBytes(path, bytes);
        File.SetLastWriteTime(path, date);
        return path;
    }

    // What the host prints for a command (copy-data with a 30 s wait, or a post), up to its last line.
    List<string> Command(string line, params string[] last)
    {
        host.StandardInput.WriteLine(line);
        var lines = new List<string>();
        do
        {
            lines.Add(Programs.ReadLine(host, 60));
        } while (!last.Any(lines[lines.Count - 1].StartsWith));
        lines.Remove("post 0x472 8 0");
        return lines;
    }

    List<string> Transfer(int command, string text) => Command("copydata " + (30 * 256 + command) + " " + text, "post 0x472 12 ");

    string Received() => File.ReadAllText(Path.Combine(folder, "received.txt"));

    [Fact]
    public void UploadSendsTheFileInChunksToTheTempNameAndTheServiceFinalisesIt()
    {
        string local = In("clip.bin", 70000);
        Assert.Equal(new[] { "result 1", "post 0x472 14 43", "post 0x472 14 87", "post 0x472 14 100", "post 0x472 12 1" },
            Transfer(1, "501!" + local + @"!media\clip.bin"));
        string remote = Path.Combine(folder, "files", "media", "clip.bin");
        Assert.Equal(File.ReadAllBytes(local), File.ReadAllBytes(remote));
        Assert.Equal(date, File.GetLastWriteTime(remote));
        Assert.False(File.Exists(Path.Combine(folder, "files", "media", "clip_temp.bin")));
        Assert.Contains(@"AppendChunk fileName=media\clip_temp.bin buffer=[8560 bytes] offset=61440 numID=501", Received());
    }

    [Fact]
    public void DownloadWritesTheServedFileWithTheServersDate()
    {
        string remote = In(Path.Combine("files", "media", "show.bin"), 40000);
        string local = Path.Combine(folder, "got", "show.bin");
        Assert.Equal(new[] { "result 1", "post 0x472 14 76", "post 0x472 14 100", "post 0x472 12 1" },
            Transfer(2, "501!" + local + @"!media\show.bin"));
        Assert.Equal(File.ReadAllBytes(remote), File.ReadAllBytes(local));
        Assert.Equal(date, File.GetLastWriteTime(local));
        Assert.False(File.Exists(Path.Combine(folder, "got", "show_temp.bin")));
    }

    [Fact]
    public void AMissingRemoteFileOrACancelledUploadIsReportedAsAnError()
    {
        Directory.CreateDirectory(Path.Combine(folder, "files"));
        Assert.Equal(new[] { "result 1", "copydata 6 Could not find file \"" + Path.Combine(folder, "files", "none.bin") + "\"", "post 0x472 12 2" },
            Transfer(2, "501!" + Path.Combine(folder, "got", "none.bin") + "!none.bin"));
        string local = In("big.bin", 2000000);
        host.StandardInput.WriteLine("copydata 7681 501!" + local + "!big.bin");
        Assert.Equal(new[] { "result 1", "copydata 6 canceled by user", "post 0x472 12 2" },
            Command("post 0x3056 6 0", "post 0x472 12 ").Where(l => !l.StartsWith("post 0x472 14 ")));
        Assert.False(File.Exists(Path.Combine(folder, "files", "big.bin")));
    }

    [Fact]
    public void ADeviceCommandIsPolledUntilEveryDeviceHasAnswered()
    {
        File.WriteAllText(Path.Combine(folder, "devices.txt"), "1\n2\n");
        File.WriteAllText(In(Path.Combine("answers", "1.txt")), "0\nrebooted");
        File.WriteAllText(In(Path.Combine("answers", "2.txt")), "1\nbusy!disk");
        Assert.Equal(new[] { "result 1", "copydata 3 !0!8!rebooted!1!9!busy!disk" }, Command("copydata 7683 1:2!reboot", "copydata"));
        Assert.Contains("sendCommandPPCDebut ids=1,2 command=1!501!reboot numID=501", Received());
    }

    [Fact]
    public void ADeviceCommandCancelledMidPollOrFailingEndsWith17()
    {
        File.WriteAllText(Path.Combine(folder, "devices.txt"), "1\n");
        Assert.Equal("result 1", Command("copydata 7683 1!ping", "result")[0]);
        Thread.Sleep(3000);
        Assert.Equal(new[] { "post 0x472 17 0" }, Command("post 0x3056 6 0", "post 0x472 17 "));
        Assert.Contains("breakCommandPPC2 numID=501", Received());
        Assert.Equal(new[] { "result 1", "copydata 6 ERROR: unknown device 99", "post 0x472 17 0" }, Command("copydata 7683 1:99!ping", "post 0x472 17 "));
    }

    [Fact]
    public void DatabaseCommandsGetTheQueuedRepliesInTurn()
    {
        File.WriteAllText(In(Path.Combine("database", "1.txt")), "3 rows");
        File.WriteAllText(In(Path.Combine("database", "2.txt")), "done");
        Assert.Equal(new[] { "result 1", "copydata 8 3 rows" }, Command("copydata 15364 select * from t", "copydata"));
        Assert.Equal(new[] { "result 1", "copydata 8 done" }, Command("copydata 7684 delete from t", "copydata"));
        Assert.Contains("sendCommandDatabase command=delete from t -> ", Received());
    }

    [Fact]
    public void TheDirectoryMirrorRebuildsTheListedFilesAndRefusesAFolderOutsideDistantsF()
    {
        string mirror = Path.Combine(folder, "prive", "DistantsF", "pc1", "c--tvtools");
        In(Path.Combine(mirror, "stale.txt"));
        File.WriteAllText(In(Path.Combine("list", "files.txt")),
            "2020-01-02 03:04:05,c:\\tvtools\\media\\a.jpg\r\n2019-05-06 07:08:09,C:\\TVTools\\prog\\b.xml\r\n2019-05-06 07:08:09,d:\\other\\c.txt\r\n");
        new FastZip().CreateZip(In(Path.Combine("prive", "temp", "files.zip")), Path.Combine(folder, "list"), false, "");
        Assert.Equal(new[] { "result 1", "copydata 8 ok" }, Command("copydata 7685 pc1", "copydata"));
        Assert.Equal(new[] { "media/a.jpg", "prog/b.xml" }, Directory.GetFiles(mirror, "*", SearchOption.AllDirectories).Select(f => f.Substring(mirror.Length + 1)).OrderBy(f => f));
        Assert.Equal(0, new FileInfo(Path.Combine(mirror, "prog", "b.xml")).Length);
        Assert.Equal(new DateTime(2020, 1, 2, 3, 4, 5), File.GetLastWriteTime(Path.Combine(mirror, "media", "a.jpg")));
        Assert.Equal(new[] { "result 1", @"copydata 8 invalid folder name: ..\..\pc1" }, Command(@"copydata 7685 ..\..\pc1", "copydata"));
        Assert.False(Directory.Exists(Path.Combine(folder, "pc1")));
    }

    [Fact]
    public void MakeSynchroFileCallsTheService()
    {
        Assert.Equal(new[] { "copydata 8 ok" }, Command("post 0x3056 9 0", "copydata"));
        Assert.Contains("MakeSynchroFile -> ", Received());
    }
}

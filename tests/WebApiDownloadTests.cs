using System;
using System.IO;
using ExchangeSDK.Snippets.CSharp;
using Xunit;

public class WebApiDownloadTests
{
    [Fact]
    public void DownloadsWithTheServerDateThenSkipsTheUpToDateFile()
    {
        string served = Programs.NewFolder(), dest = Path.Combine(Programs.NewFolder(), "sub", "a.bin");
        byte[] content = new byte[300000];
        new Random(1).NextBytes(content);
        File.WriteAllBytes(Path.Combine(served, "a.bin"), content);
        var date = new DateTime(2024, 1, 2, 3, 4, 5, DateTimeKind.Utc);
        File.SetLastWriteTimeUtc(Path.Combine(served, "a.bin"), date);
        int port;
        using (var server = Programs.Server("webapi", out port, served, "jwt"))
        {
            try
            {
                var api = new NewWebApiWrapper("http://127.0.0.1:" + port + "/api/files", "jwt");
                using (var download = new myWebApiDownload(api, IntPtr.Zero, Path.Combine(served, "log.txt")))
                {
                    Assert.True(download.DownloadFile("a.bin", dest));
                    Assert.Equal(content, File.ReadAllBytes(dest));
                    Assert.Equal(date, File.GetLastWriteTimeUtc(dest));

                    // Same size and date: the local copy (changed here) is kept, not fetched again.
                    File.WriteAllBytes(dest, new byte[content.Length]);
                    File.SetLastWriteTimeUtc(dest, date);
                    Assert.True(download.DownloadFile("a.bin", dest));
                    Assert.Equal(new byte[content.Length], File.ReadAllBytes(dest));
                    Assert.Equal("Terminé", download.GetStatus());
                }
            }
            finally { server.Kill(); }
        }
    }

    [Fact]
    public void ARefusedTokenOrAMissingFileEndsInError()
    {
        string served = Programs.NewFolder(), dest = Path.Combine(Programs.NewFolder(), "b.txt");
        File.WriteAllText(Path.Combine(served, "b.txt"), "b");
        int port;
        using (var server = Programs.Server("webapi", out port, served, "jwt"))
        {
            try
            {
                var refused = new myWebApiDownload(new NewWebApiWrapper("http://127.0.0.1:" + port, "old"), IntPtr.Zero, null);
                Assert.False(refused.DownloadFile("b.txt", dest));
                Assert.Equal("Erreur", refused.GetStatus());
                var missing = new myWebApiDownload(new NewWebApiWrapper("http://127.0.0.1:" + port, "jwt"), IntPtr.Zero, null);
                Assert.False(missing.DownloadFile("none.txt", dest));
                Assert.False(File.Exists(dest));
            }
            finally { server.Kill(); }
        }
    }
}

using System.IO;
using Xunit;

public class LicenceClientTests
{
    [Fact]
    public void PostsTheCodeDirectlyAndThroughAProxyAndWritesTheReply()
    {
        string dir = Programs.NewFolder();
        int port;
        using (var server = Programs.Server("licence", out port))
        {
            try
            {
                string url = "http://127.0.0.1:" + port + "/sendget1.aspx";
                Programs.Run("ConsoleApplication1.exe", dir, url, "CODE-42", "direct.txt");
                Programs.Run("ConsoleApplication1.exe", dir, url, "CODE-43", "127.0.0.1", port.ToString(), "user", "pass", "proxy.txt");
                Assert.Equal("$refus:licence refusée pour CODE-42", File.ReadAllText(Path.Combine(dir, "direct.txt")));
                Assert.Equal("$refus:licence refusée pour CODE-43", File.ReadAllText(Path.Combine(dir, "proxy.txt")));
            }
            finally { server.Kill(); }
        }
    }

    [Fact]
    public void NoServerListeningWritesTheCommunicationError()
    {
        string dir = Programs.NewFolder();
        Programs.Run("ConsoleApplication1.exe", dir, "http://127.0.0.1:" + Programs.FreePort() + "/x", "CODE", "out.txt");
        Assert.Equal("$erreur:pb de communication avec le site web", File.ReadAllText(Path.Combine(dir, "out.txt")));
    }

    [Fact]
    public void BadProxyPortWritesTheProxyError()
    {
        string dir = Programs.NewFolder();
        Programs.Run("ConsoleApplication1.exe", dir, "http://127.0.0.1:1/x", "CODE", "127.0.0.1", "notaport", "u", "p", "out.txt");
        Assert.Equal("$erreur:pas pu créer proxy avec les arguments donnés", File.ReadAllText(Path.Combine(dir, "out.txt")));
    }
}

using System;
using System.Diagnostics;
using System.IO;
using Xunit;

// The admin client form (004) started by the host window stand-in, connecting to the web service stand-in.
public class AdminClientConnectTests
{
    // Runs the job with the host (and its client) started against the web service, which has one
    // company; the client's settings give it the password.
    static void UnderHost(string password, Action<Process, string> job)
    {
        string folder = Programs.NewFolder();
        File.WriteAllText(Path.Combine(folder, "service.xml"),
            "<service><company>demo</company><password>secret</password><companyID>7</companyID><nextSessionID>501</nextSessionID></service>");
        int port;
        using (var server = Programs.Server("webservice", out port, folder))
        {
            string settings = Path.Combine(folder, "register.xml");
            File.WriteAllText(settings, "<settings><URL>http://127.0.0.1:" + port + "/TVToolsService1.asmx</URL><PASSWORD>" + password
                + "</PASSWORD><company>demo</company><numID>3</numID></settings>");
            using (var host = Programs.Host("CalvoRix.exe", settings, "{hwnd}", "0"))
            {
                try { job(host, folder); }
                finally
                {
                    server.Kill();
                    if (!host.HasExited) host.Kill();
                }
            }
        }
    }

    [Fact]
    public void ConnectsOpensAnAdminSessionAnswersTheStateQueryAndClosesOnRequest()
    {
        UnderHost("secret", (host, folder) =>
        {
            string started = Programs.ReadLine(host, 30);
            Assert.StartsWith("post 0x472 11 ", started);
            Assert.NotEqual("0", started.Substring(14));
            Assert.Equal("post 0x472 16 501", Programs.ReadLine(host, 30));
            host.StandardInput.WriteLine("post 0x3056 5 0");
            Assert.Equal("post 0x472 15 2", Programs.ReadLine(host, 10));
            host.StandardInput.WriteLine("post 0x3056 1 0");
            Assert.Equal("client ended 0", Programs.ReadLine(host, 10));
            string[] calls = File.ReadAllLines(Path.Combine(folder, "received.txt"));
            Assert.Equal(2, calls.Length);
            Assert.StartsWith("Ping1 password=secret company=demo -> ", calls[0]);
            Assert.StartsWith("StartAdminSession companyID=7 -> ", calls[1]);
        });
    }

    [Fact]
    public void AWrongPasswordIsRefusedAndTheFormClosesAfterItsCountdown()
    {
        UnderHost("wrong", (host, folder) =>
        {
            Assert.StartsWith("post 0x472 11 ", Programs.ReadLine(host, 30));
            var watch = Stopwatch.StartNew();
            host.StandardInput.WriteLine("post 0x3056 5 0");
            Assert.Equal("post 0x472 15 1", Programs.ReadLine(host, 10));
            Assert.Equal("post 0x472 7 0", Programs.ReadLine(host, 60));
            Assert.InRange(watch.Elapsed.TotalSeconds, 25, 60);
            Assert.Equal("client ended 0", Programs.ReadLine(host, 10));
            string[] calls = File.ReadAllLines(Path.Combine(folder, "received.txt"));
            Assert.Equal("Ping1 password=wrong company=demo -> <Ping1Response><Ping1Result><res>0</res></Ping1Result></Ping1Response>", Assert.Single(calls));
        });
    }
}

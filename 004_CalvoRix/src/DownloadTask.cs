using System;
using System.IO;
using System.Net;
using System.Reflection;
using System.Text;

public sealed class DownloadTask
{
    public DateTime Timestamp;
    public GeneralParams Session;
    public string Location;
    public bool IsActive;
    public FileStream OutputStream;
    public long StartOffset;
    public bool HasProgress = false;
    public int Errors = 0;
    public string Comment = string.Empty;
    public int BufferSize = 204800;
    public long ThrottleInterval = TimeSpan.FromSeconds(1d).Ticks;

    public DownloadTask()
    {
    }

    public DownloadTask(string url, string path, string name, DateTime timestamp, GeneralParams session)
    {
        Url = url;
        Path = path;
        Name = name;
        Timestamp = timestamp;
        // A null session leaves Session unset rather than overwriting it.
        if (session != null)
        {
            Session = session;
        }
    }

    public string Url { get; set; }

    public string Path { get; set; }

    public string Name { get; set; }

    public RequestState RequestState { get; set; }

    public SpeedSource SpeedSource { get; set; }

    public int RetryCount { get; set; }

    public int Attempts { get; set; }

    public long EstimatedRemaining
    {
        get
        {
            // Returns 0 when there is no speed source, and guards the division by zero below.
            if (SpeedSource == null || RetryCount == 0)
            {
                return 0L;
            }
            long remaining = SpeedSource.ReceivedBytes() - StartOffset;
            // Divides bytes received past the resume point by RetryCount, e.g. 300000 bytes from
            // offset 100000 with RetryCount 4 gives 50000.
            return remaining / RetryCount;
        }
    }

    private string GetDefaultProxyHost()
    {
        IWebProxy defaultProxy = WebRequest.DefaultWebProxy;
        if (defaultProxy == null)
        {
            return null;
        }

        WebProxy proxy;
        if (defaultProxy is WebProxy)
        {
            proxy = defaultProxy as WebProxy;
        }
        else
        {
            BindingFlags flags = BindingFlags.IgnoreCase | BindingFlags.DeclaredOnly | BindingFlags.Instance
                | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic
                | BindingFlags.FlattenHierarchy | BindingFlags.InvokeMethod | BindingFlags.CreateInstance
                | BindingFlags.GetField | BindingFlags.SetField;
            // The system default is often a wrapper rather than a WebProxy, so the inner proxy is
            // read from a non-public property by reflection; this throws if that property is
            // absent.
            object inner = defaultProxy.GetType()
                .GetProperty(ResourceLookup.GetString(-1375913104), flags)
                .GetValue(defaultProxy, null);
            proxy = inner as WebProxy;
        }

        // Yields null, so no proxy is used, when the system proxy has no address or an empty path;
        // otherwise the host and its port are kept, dropping the scheme.
        if (proxy == null || proxy.Address == null || string.IsNullOrEmpty(proxy.Address.AbsolutePath))
        {
            return null;
        }
        return proxy.Address.Authority;
    }

    public IWebProxy ResolveProxy()
    {
        // A proxy file, when present, overrides the system default; its whole text becomes the
        // proxy address, so a trailing newline or empty file goes straight into the WebProxy
        // constructor.
        string proxyFile = ResourceLookup.GetString(-1375913151);
        if (File.Exists(proxyFile))
        {
            string address;
            using (StreamReader reader = new StreamReader(proxyFile, Encoding.Default))
            {
                address = reader.ReadToEnd();
            }
            WebProxy fileProxy = new WebProxy(address);
            fileProxy.Credentials = CredentialCache.DefaultNetworkCredentials;
            return fileProxy;
        }

        string host = GetDefaultProxyHost();
        if (!string.IsNullOrEmpty(host))
        {
            WebProxy hostProxy = new WebProxy(host);
            hostProxy.Credentials = CredentialCache.DefaultNetworkCredentials;
            return hostProxy;
        }
        return null;
    }
}

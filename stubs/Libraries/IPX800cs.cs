// Stand-in for the IPX800cs library (client of the IPX800 v4 relay board, a device): the factory, the
// protocol enum, IIPX800v4.GetOutputs/GetInputs and the IO state enums the player client calls. It reads
// the board's JSON API (GET <url>:<port>/api/xdevices.json?key=<apiKey>&Get=R for relays, Get=D for
// digital inputs, answers like {"R1":1,"R2":0,...}); the board can be a stand-in on this machine.
using System;
using System.Collections.Generic;
using System.Net;
using System.Text.RegularExpressions;

namespace IPX800cs
{
    public enum IPX800Protocol { IPX800v4API_HTTP, IPX800v4API_HTTPS }

    public static class IPX800Factory
    {
        public static Contracts.IIPX800v4 GetIPX800v4Instance(string ip, int port, IPX800Protocol protocol, string user, string apiKey)
        {
            string url = ip.Contains("://") ? ip : (protocol == IPX800Protocol.IPX800v4API_HTTPS ? "https://" : "http://") + ip;
            return new IPX800v4(url.TrimEnd('/') + ":" + port, apiKey);
        }
    }

    class IPX800v4 : Contracts.IIPX800v4
    {
        readonly string baseUrl, apiKey;

        public IPX800v4(string baseUrl, string apiKey)
        {
            this.baseUrl = baseUrl;
            this.apiKey = apiKey;
        }

        Dictionary<int, bool> Get(string kind, string prefix)
        {
            string json;
            using (var client = new WebClient())
                json = client.DownloadString(baseUrl + "/api/xdevices.json?key=" + Uri.EscapeDataString(apiKey) + "&Get=" + kind);
            var states = new Dictionary<int, bool>();
            foreach (Match m in Regex.Matches(json, "\"" + prefix + "(\\d+)\"\\s*:\\s*(\\d+)"))
                states[int.Parse(m.Groups[1].Value)] = m.Groups[2].Value != "0";
            return states;
        }

        public Dictionary<int, IO.OutputState> GetOutputs()
        {
            var r = new Dictionary<int, IO.OutputState>();
            foreach (var kv in Get("R", "R"))
                r[kv.Key] = kv.Value ? IO.OutputState.On : IO.OutputState.Off;
            return r;
        }

        public Dictionary<int, IO.InputState> GetInputs()
        {
            var r = new Dictionary<int, IO.InputState>();
            foreach (var kv in Get("D", "D"))
                r[kv.Key] = kv.Value ? IO.InputState.On : IO.InputState.Off;
            return r;
        }
    }
}

namespace IPX800cs.Contracts
{
    public interface IIPX800v4
    {
        Dictionary<int, IPX800cs.IO.OutputState> GetOutputs();
        Dictionary<int, IPX800cs.IO.InputState> GetInputs();
    }
}

namespace IPX800cs.IO
{
    public enum OutputState { Off, On }
    public enum InputState { Off, On }
}

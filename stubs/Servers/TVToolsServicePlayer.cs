// Stand-in for the player client's web methods of TVToolsService1 (sendState2, sendState3,
// genericMethod, genericMethod1, sendCommand1). What a run queues in the service folder:
//   players.txt          the player ids that have a session, one a line; others get "no entry for session"
//   commands/*           one command a file, handed out oldest name first with the next state
//   blf/<name>           job files: sent zipped (the client's zipString format) with sendState3 when
//                        the player lists <name> with another date than the file's
//   generic/<code>.txt   genericMethod's res; generic1/<code>.txt genericMethod1's res, zipped
// What it receives goes to received.txt (zipped payloads unzipped).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using System.Xml.Serialization;
using ICSharpCode.SharpZipLib.BZip2;
using BraraZo;
using TVToolsWSClient.TVToolsWS;

partial class TVToolsService
{
    string In(string name) => Path.Combine(folder, name);

    void Note(string line) => File.AppendAllText(In("received.txt"), line + Environment.NewLine);

    // The state reply: "no entry for session" for an unknown player, else the oldest queued command or "".
    string NextCommand(int id)
    {
        string players = In("players.txt");
        if (!File.Exists(players) || !File.ReadAllLines(players).Any(l => l.Trim() == id.ToString()))
            return "no entry for session " + id;
        return TakeOldest(In("commands")) ?? "";
    }

    public string sendState2(int id, string state, int v, int companyId)
    {
        Note("state2 " + id + " " + state);
        return NextCommand(id);
    }

    public TVToolsResponseByte1 sendState3(TVToolsResponseByte1 r)
    {
        var asked = r.res == null ? new fourreTout() : (fourreTout)new XmlSerializer(typeof(fourreTout)).Deserialize(new StringReader(Unzip(r.res).TrimStart('\uFEFF')));
        var names = asked.blf ?? new List<ixbeLioFile>();
        Note("state3 " + r.v1 + " " + r.s1 + " blf=" + string.Join(",", names.Select(b => b.name)) + (r.s4 == null ? "" : " ipx=" + r.s4));
        var reply = new TVToolsResponseByte1 { s1 = NextCommand(r.v1) };
        var send = new List<ixbeLioFile>();
        foreach (var b in names)
        {
            string file = In(Path.Combine("blf", b.name.Replace('\\', '/')));
            if (File.Exists(file) && File.GetLastWriteTime(file) != b.dt)
                send.Add(new ixbeLioFile { name = b.name, dt = File.GetLastWriteTime(file), res = Zip(File.ReadAllText(file, Encoding.UTF8)) });
        }
        if (send.Count > 0)
        {
            var text = new StringWriter();
            using (var writer = XmlWriter.Create(text, new XmlWriterSettings { OmitXmlDeclaration = true }))
                new XmlSerializer(typeof(fourreTout)).Serialize(writer, new fourreTout { blf = send });
            reply.res = Zip(text.ToString());
        }
        return reply;
    }

    public TVToolsResponse genericMethod(int code, int v1, int v2, string s1, string s2)
    {
        Note("generic " + code + " " + v1 + " " + v2 + " " + s1 + " " + s2);
        string file = In(Path.Combine("generic", code + ".txt"));
        return new TVToolsResponse { res = File.Exists(file) ? File.ReadAllText(file, Encoding.UTF8) : "" };
    }

    public TVToolsResponseByte1 genericMethod1(int code, TVToolsResponseByte1 r)
    {
        Note("generic1 " + code + " " + r.v1 + " " + r.s1 + (r.res == null ? "" : " " + Unzip(r.res)));
        string file = In(Path.Combine("generic1", code + ".txt"));
        return new TVToolsResponseByte1 { res = File.Exists(file) ? Zip(File.ReadAllText(file, Encoding.UTF8)) : null };
    }

    public void sendCommand1(int target, string message, int fromId)
    {
        Note("command " + target + " " + fromId + " " + message);
    }

    // The client's format: the UTF-8 length as an Int32, then the BZip2 stream.
    static byte[] Zip(string text)
    {
        byte[] bytes = Encoding.UTF8.GetBytes(text);
        var stream = new MemoryStream();
        new BinaryWriter(stream).Write(bytes.Length);
        using (var bzip = new BZip2OutputStream(stream))
            bzip.Write(bytes, 0, bytes.Length);
        return stream.ToArray();
    }

    static string Unzip(byte[] data)
    {
        var stream = new MemoryStream(data);
        byte[] bytes = new byte[new BinaryReader(stream).ReadInt32()];
        using (var bzip = new BZip2InputStream(stream))
        {
            int read = 0, n;
            while (read < bytes.Length && (n = bzip.Read(bytes, read, bytes.Length - read)) > 0)
                read += n;
        }
        return Encoding.UTF8.GetString(bytes);
    }
}

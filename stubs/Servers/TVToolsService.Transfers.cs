// Stand-in for the admin client's web methods of TVToolsService1 (file transfers, device and database
// commands). What it serves, and what a run queues, in the service folder:
//   files/             the remote files (names come in Windows form, dir\name, read under files/):
//                      chunks are written at their offsets, SetFileTime renames <base>_temp<ext> to the
//                      final name; sizes, dates, chunks and MD5s are read from here
//   devices.txt        the known device ids, one a line; a command to another id fails
//   answers/<id>.txt   a device's answer to its next command: result code on the first line, message
//                      after; taken once every device of the command has one (until then "waiting")
//   database/*         sendCommandDatabase's replies, one a file, handed out oldest name first
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using TVToolsWSClient.TVToolsWS;

partial class TVToolsService
{
    // The largest request the service takes, in KB.
    const long MaxRequestLengthKB = 4096;
    // The device ids of each session's pending command.
    readonly Dictionary<int, int[]> commands = new Dictionary<int, int[]>();
    int lastCommand;

    string Remote(string name)
    {
        return Path.Combine(folder, "files", name.Replace('\\', '/').TrimStart('/'));
    }

    public long GetMaxRequestLength()
    {
        return MaxRequestLengthKB;
    }

    // Writes the chunk at its offset (a retry sends the same offset again); offset 0 starts the file anew.
    public string AppendChunk(string fileName, byte[] buffer, long offset, int numID)
    {
        string path = Remote(fileName);
        Directory.CreateDirectory(Path.GetDirectoryName(path));
        using (var file = new FileStream(path, offset == 0 ? FileMode.Create : FileMode.OpenOrCreate, FileAccess.Write))
        {
            file.Position = offset;
            file.Write(buffer, 0, buffer.Length);
        }
        return "";
    }

    // MD5 the way the client writes it: uppercase hex pairs joined by '-'.
    public string CheckFileHash(string fileName, int numID)
    {
        using (var file = File.OpenRead(Remote(fileName)))
        using (var md5 = MD5.Create())
        {
            return BitConverter.ToString(md5.ComputeHash(file));
        }
    }

    // The client never renames its upload: the temp file <base>_temp<ext> becomes the final name here.
    public void SetFileTime(string fileName, int numID, DateTime lastWrite)
    {
        string path = Remote(fileName);
        string temp = Path.Combine(Path.GetDirectoryName(path), Path.GetFileNameWithoutExtension(path) + "_temp" + Path.GetExtension(path));
        if (File.Exists(temp))
        {
            File.Delete(path);
            File.Move(temp, path);
        }
        File.SetLastWriteTime(path, lastWrite);
    }

    public TVToolsResponseLong GetFileSize(string fileName, int numID)
    {
        var file = new FileInfo(Remote(fileName));
        if (!file.Exists)
        {
            return new TVToolsResponseLong { error = "file not found: " + fileName };
        }
        return new TVToolsResponseLong { res = file.Length, dt = file.LastWriteTime };
    }

    public TVToolsResponseByte DownloadChunk(string fileName, long offset, int size, int numID)
    {
        using (var file = File.OpenRead(Remote(fileName)))
        {
            if (offset >= file.Length)
            {
                throw new ArgumentOutOfRangeException("offset", "offset " + offset + " past the end of " + fileName);
            }
            var buffer = new byte[Math.Min(size, file.Length - offset)];
            file.Position = offset;
            file.Read(buffer, 0, buffer.Length);
            return new TVToolsResponseByte { res = buffer };
        }
    }

    // The command waits for its devices' answers; its number is returned.
    public int sendCommandPPCDebut(int[] ids, string command, int numID)
    {
        commands[numID] = ids ?? new int[0];
        return ++lastCommand;
    }

    // "waiting" until every device of the session's command has an answer, then "finished" with the
    // answers in the command's order (taken from the queue).
    public TVToolsResponseSendCommandPPC sendCommandPPCLoop(int numID)
    {
        int[] ids;
        if (!commands.TryGetValue(numID, out ids))
        {
            return new TVToolsResponseSendCommandPPC { error = "no command pending for session " + numID };
        }
        string devices = Path.Combine(folder, "devices.txt");
        string[] known = File.Exists(devices) ? File.ReadAllLines(devices).Select(l => l.Trim()).ToArray() : new string[0];
        string[] unknown = ids.Select(id => id.ToString()).Where(id => !known.Contains(id)).ToArray();
        if (unknown.Length > 0)
        {
            commands.Remove(numID);
            return new TVToolsResponseSendCommandPPC { error = "unknown device " + string.Join(", ", unknown) };
        }
        string[] answers = ids.Select(id => Path.Combine(folder, "answers", id + ".txt")).ToArray();
        if (!answers.All(File.Exists))
        {
            return new TVToolsResponseSendCommandPPC { mess = "waiting" };
        }
        commands.Remove(numID);
        string[][] lines = answers.Select(File.ReadAllLines).ToArray();
        foreach (string answer in answers.Distinct())
        {
            File.Delete(answer);
        }
        return new TVToolsResponseSendCommandPPC
        {
            mess = "finished",
            res = lines.Select(l => int.Parse(l[0])).ToArray(),
            resMess = lines.Select(l => string.Join("\n", l.Skip(1))).ToArray(),
        };
    }

    public void breakCommandPPC2(int numID)
    {
        commands.Remove(numID);
    }

    // The next queued reply, taken from the queue.
    public TVToolsResponse sendCommandDatabase(string command)
    {
        string reply = TakeOldest(Path.Combine(folder, "database"));
        if (reply == null)
        {
            return new TVToolsResponse { error = "no reply queued" };
        }
        return new TVToolsResponse { res = reply };
    }

    // The synchro file itself is the real service's business: the call is recorded in received.txt.
    public void MakeSynchroFile()
    {
    }
}

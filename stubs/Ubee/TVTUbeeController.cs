// Stand-in for TVTUbeeController.exe, the zigbee (Ubee) domotics controller the player client (005)
// starts in <TVToolsPath>/prive/dotnet/TVToolsWSClient/Cleode. It writes ubeeState.txt (1: device
// found), then runs each command.txt the client writes ("com,param,command"): it answers in
// answer.txt and drops the event into files/ as a "com,param,command" file; "11,0,FF" reloads
// horaires.txt, one event "3,<line number>,<line>" per schedule line; "2,0,0" stops it.
using System;
using System.IO;
using System.Threading;

static class TVTUbeeController
{
    static int events;

    static void Event(string text) =>
        File.WriteAllText(Path.Combine("files", DateTime.Now.ToString("yyyyMMddHHmmssfff") + "_" + ++events + ".txt"), text);

    static void Main()
    {
        Directory.CreateDirectory("files");
        File.WriteAllText("ubeeState.txt", "1");
        while (true)
        {
            Thread.Sleep(200);
            if (!File.Exists("command.txt"))
                continue;
            string command = File.ReadAllText("command.txt").Trim();
            File.Delete("command.txt");
            Event(command);
            if (command == "11,0,FF")
            {
                string[] lines = File.Exists("horaires.txt") ? File.ReadAllLines("horaires.txt") : new string[0];
                for (int i = 0; i < lines.Length; i++)
                    Event("3," + (i + 1) + "," + lines[i].Replace(",", " "));
            }
            File.WriteAllText("answer.txt", "ok " + command);
            if (command == "2,0,0")
                return;
        }
    }
}

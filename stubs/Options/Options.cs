// Stand-in for Options.exe, the elevated options program that 003_TVToolsOptions starts and that is
// not in this code base: it only records the arguments it was started with, on standard output and
// in options-args.txt in its working directory.
using System;
using System.IO;

static class Options
{
    static void Main(string[] args)
    {
        string line = "Options.exe started with [" + string.Join(" ", args) + "]";
        Console.WriteLine(line);
        File.AppendAllText("options-args.txt", line + Environment.NewLine);
    }
}

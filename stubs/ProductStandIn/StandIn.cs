// Stand-in for the server product's own programs that the update package carries: Update.exe,
// which AutoUpd runs with the database password and waits for, and WebcafeServer.exe, which its
// "Start Webcafe Server" button starts. One program serves under both names; it does none of their
// work and only shows that it ran, and with what arguments, on its console and in StandIn.log beside it.
using System;
using System.IO;
using System.Reflection;

static class StandIn
{
    static void Main(string[] args)
    {
        string exe = Assembly.GetEntryAssembly().Location;
        string line = Path.GetFileName(exe) + " ran with arguments: " + string.Join(" ", args);
        Console.WriteLine(line);
        File.AppendAllText(Path.Combine(Path.GetDirectoryName(exe), "StandIn.log"), line + Environment.NewLine);
    }
}

// Stand-in for TVTBooking.exe, the room-booking program the player client (005) starts in
// <TVToolsPath>/prive/dotnet/TVTBooking once it has written config.xml there (server code 31).
// It takes <bookingFile> and <bookings> from config.xml, writes the bookings to
// <TVToolsPath>/misc/booking/<bookingFile>, names that file in
// <TVToolsPath>/prive/mustStartTVTBookingFromBraraLinWSClientRes.txt (what the client watches) and
// adds a line to log.txt; then it runs until it is killed.
using System;
using System.IO;
using System.Threading;
using System.Xml;

static class TVTBooking
{
    static void Main()
    {
        var config = new XmlDocument();
        config.Load("config.xml");
        string name = config.SelectSingleNode("//bookingFile").InnerText;
        string root = Path.GetFullPath(Path.Combine("..", "..", ".."));
        string dir = Path.Combine(root, "misc", "booking");
        Directory.CreateDirectory(dir);
        XmlNode bookings = config.SelectSingleNode("//bookings");
        File.WriteAllText(Path.Combine(dir, name), bookings == null ? "" : bookings.OuterXml);
        File.WriteAllText(Path.Combine(root, "prive", "mustStartTVTBookingFromBraraLinWSClientRes.txt"), name);
        File.AppendAllText("log.txt", DateTime.Now.ToString("dd/MM/yyyy HH:mm:ss") + " " + name + " écrit\r\n");
        while (true)
            Thread.Sleep(1000);
    }
}

using System.IO;
using System.Linq;
using System.Xml.Linq;
using Xunit;

public class CalendarExtractorTests
{
    const string Data = @"<calendar>
  <item href='1.EML'><prop urn='urn:schemas:calendar:dtstart'>2024-01-12T09:00:00.000Z</prop><prop urn='urn:schemas:calendar:dtend'>2024-01-12T10:00:00.000Z</prop>
    <prop urn='urn:schemas:httpmail:subject'>Ventes nord</prop><prop urn='urn:schemas:calendar:organizer'>""Marie Curie"" &lt;m@x.org&gt;</prop><prop urn='k:Keywords'>Sales, North</prop><prop urn='c:0x8586'>Martin</prop></item>
  <item href='0.EML'><prop urn='urn:schemas:calendar:dtstart'>2024-01-05T09:00:00.000Z</prop><prop urn='urn:schemas:calendar:dtend'>2024-01-05T10:00:00.000Z</prop>
    <prop urn='urn:schemas:httpmail:subject'>Client</prop><prop urn='k:Keywords'>Sales</prop><prop urn='c:0x8586'>Dupont</prop></item>
  <item href='2.EML'><prop urn='urn:schemas:calendar:dtstart'>2024-01-20T09:00:00.000Z</prop><prop urn='urn:schemas:calendar:dtend'>2024-01-20T10:00:00.000Z</prop>
    <prop urn='urn:schemas:httpmail:subject'>Atelier</prop><prop urn='k:Keywords'>Support</prop></item>
  <item href='r.EML'><prop urn='urn:schemas:calendar:dtstart'>2024-01-08T09:00:00.000Z</prop><prop urn='urn:schemas:calendar:dtend'>2024-01-08T10:00:00.000Z</prop>
    <prop urn='urn:schemas:httpmail:subject'>Série</prop><prop urn='urn:schemas:calendar:instancetype'>1</prop></item>
  <item href='m.EML'><prop urn='urn:schemas:calendar:dtstart'>2024-03-01T09:00:00.000Z</prop><prop urn='urn:schemas:calendar:dtend'>2024-03-01T10:00:00.000Z</prop>
    <prop urn='urn:schemas:httpmail:subject'>Mars</prop></item>
</calendar>";

    // Runs the extractor against the WebDAV stand-in; returns the written ITEMs and the log.
    static (XElement[] items, string log) Extract(string extra)
    {
        string dir = Programs.NewFolder();
        File.WriteAllText(Path.Combine(dir, "data.xml"), Data);
        int port;
        using (var server = Programs.Server("webdav", out port, Path.Combine(dir, "data.xml")))
        {
            try
            {
                string[] slots = { "e:subject", "e:textdescription", "d:location", "e:label", "f:Keywords", "g:myContact" };
                string[] urns = { "urn:schemas:httpmail:subject", "urn:schemas:httpmail:textdescription", "urn:schemas:calendar:location", "urn:schemas:httpmail:label", "k:Keywords", "c:0x8586" };
                string[] names = { "name", "description", "room_name", "Label", "Category", "Contact" };
                var config = new XElement("Settings", new XElement("CONFIG",
                    new XElement("URL", "http://127.0.0.1:" + port + "/exchange/u/Calendar"), new XElement("USER", "u"), new XElement("PASSWORD", "p"),
                    new XElement("NUMBER", 6), new XElement("STARTDATE", "2024-01-01"), new XElement("ENDDATE", "2024-02-01"),
                    new XElement("FILENAME", "out.xml"), new XElement("EXTRA", extra)),
                    Enumerable.Range(0, 6).Select(i => new XElement("PARAM" + i, new XElement("URN", urns[i]), new XElement("TAG", slots[i]), new XElement("NAME", names[i]))));
                config.Save(Path.Combine(dir, "config.xml"));
                Programs.Run("SearchingCalendarFoldersWebDAV.exe", dir, "config.xml");
                return (XDocument.Load(Path.Combine(dir, "out.xml")).Root.Elements("ITEM").ToArray(), File.ReadAllText(Path.Combine(dir, "calendriervcLog.txt")));
            }
            finally { server.Kill(); }
        }
    }

    [Fact]
    public void WritesTheItemsOfTheRangeThatTheExtraExpressionKeeps()
    {
        var (items, log) = Extract("[MainCategory] = 'Sales' and not [Contact] = 'Dupont'");
        var item = Assert.Single(items);
        Assert.Equal("Ventes nord", (string)item.Element("name"));
        Assert.Equal("Sales, North", (string)item.Element("Category"));
        Assert.Equal("Marie Curie", (string)item.Element("organizer"));
        Assert.Contains("Calendar items: 3", log);
    }

    [Fact]
    public void AnExtraThatDoesNotParseIsLoggedAndEveryItemIsWritten()
    {
        var (items, log) = Extract("[MainCategory] = 'Sales' and");
        Assert.Equal(new[] { "Client", "Ventes nord", "Atelier" }, items.Select(i => (string)i.Element("name")));
        Assert.Contains("error in Expression: [MainCategory] = 'Sales' and", log);
    }
}

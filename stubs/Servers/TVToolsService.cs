// Stand-in for the methods of the TVToolsService1 web service (dispatched by WebServiceServer),
// with one company whose name, password, id and first session id come from <folder>/service.xml:
//   <service><company>demo</company><password>secret</password><companyID>7</companyID>
//   <nextSessionID>1</nextSessionID></service>
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Serialization;
using TVToolsWSClient.TVToolsWS;

[XmlRoot("service")]
public class ServiceSettings
{
    public string company;
    public string password;
    public int companyID;
    public int nextSessionID = 1;
}

partial class TVToolsService
{
    readonly ServiceSettings settings;
    readonly string folder;

    public TVToolsService(string folder)
    {
        this.folder = folder;
        using (var file = File.OpenRead(Path.Combine(folder, "service.xml")))
        {
            settings = (ServiceSettings)new XmlSerializer(typeof(ServiceSettings)).Deserialize(file);
        }
    }

    // The company's id, or 0 for an unknown company or a wrong password.
    public TVToolsResponse Ping1(string password, string company)
    {
        bool known = company == settings.company && password == settings.password;
        return new TVToolsResponse { res = (known ? settings.companyID : 0).ToString() };
    }

    // A new admin session id for a known company, or 0.
    public int StartAdminSession(int companyID)
    {
        if (companyID == 0 || companyID != settings.companyID)
        {
            return 0;
        }
        return settings.nextSessionID++;
    }

    // The oldest file (by name) of a queue folder, taken out of it: its text, or null when none.
    string TakeOldest(string dir)
    {
        string first = Directory.Exists(dir) ? Directory.GetFiles(dir).OrderBy(f => f, StringComparer.Ordinal).FirstOrDefault() : null;
        if (first == null)
        {
            return null;
        }
        string text = File.ReadAllText(first, Encoding.UTF8);
        File.Delete(first);
        return text;
    }
}

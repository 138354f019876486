// Stand-in for the Exchange WebDAV calendar folder that 001's calendar extractor (SearchingCalendarFoldersWebDAV)
// searches: Servers.exe webdav <port> <calendar data file>. It answers SEARCH with Basic credentials (any
// user) from the data file, <calendar><item href="..."><prop urn="urn:schemas:calendar:dtstart">...</prop>...
// </item></calendar>, applying the query's WHERE conditions (date range, instancetype, contentclass) and
// ORDER BY itself. The reply is an Exchange-like multistatus: prefixed element names (a: DAV:, d: calendar,
// e: httpmail, then f, g... in SELECT order) and every selected property on every item, empty when absent.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Security;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;

static class WebDavCalendarServer
{
    public static string DataFile;

    public static void Serve(HttpListenerContext context)
    {
        var request = context.Request;
        Console.WriteLine(request.HttpMethod + " " + request.Url.AbsolutePath + " Content-Type=" + request.ContentType);
        string auth = request.Headers["Authorization"];
        if (auth == null || !auth.StartsWith("Basic "))
        {
            context.Response.StatusCode = 401;
            context.Response.AddHeader("WWW-Authenticate", "Basic realm=\"calendar\"");
            return;
        }
        Console.WriteLine("user " + Encoding.UTF8.GetString(Convert.FromBase64String(auth.Substring(6))).Split(':')[0]);
        if (request.HttpMethod != "SEARCH")
        {
            context.Response.StatusCode = 405;
            return;
        }
        var query = new XmlDocument();
        query.Load(request.InputStream);
        string sql = query.GetElementsByTagName("sql", "DAV:")[0].InnerText;
        Console.WriteLine(sql);

        var select = Regex.Matches(Between(sql, "SELECT ", " FROM "), "\"([^\"]+)\"").Cast<Match>().Select(m => m.Groups[1].Value).ToList();
        var items = ReadItems();
        foreach (string condition in Regex.Split(Between(sql, " WHERE ", " ORDER BY "), @"\s+AND\s+"))
        {
            Match c = Regex.Match(condition.Trim(), "^(NOT\\s+)?\"([^\"]+)\"\\s*(>=|<=|<>|=|<|>)\\s*'?([^']*)'?$");
            if (!c.Success)
                throw new FormatException("condition: " + condition);
            bool not = c.Groups[1].Success;
            string urn = c.Groups[2].Value, op = c.Groups[3].Value, literal = c.Groups[4].Value;
            items = items.Where(item => not != Test(Compare(Get(item, urn), literal), op)).ToList();
        }
        Match order = Regex.Match(sql, "ORDER BY \"([^\"]+)\"\\s*(ASC|DESC)?");
        if (order.Success)
        {
            string urn = order.Groups[1].Value;
            items.Sort((x, y) => string.CompareOrdinal(Get(x, urn), Get(y, urn)));
            if (order.Groups[2].Value == "DESC")
                items.Reverse();
        }
        Console.WriteLine(items.Count + " item(s)");

        // Prefixes by namespace, the namespace being the URN up to its last ':', '/' or '#'.
        var prefixes = new Dictionary<string, string> { { "DAV:", "a" }, { "urn:schemas:calendar:", "d" }, { "urn:schemas:httpmail:", "e" } };
        foreach (string urn in select)
            if (!prefixes.ContainsKey(Namespace(urn)))
                prefixes[Namespace(urn)] = ((char)('f' + prefixes.Count - 3)).ToString();
        var xml = new StringBuilder("<?xml version=\"1.0\"?><a:multistatus");
        foreach (var p in prefixes)
            xml.Append(" xmlns:" + p.Value + "=\"" + SecurityElement.Escape(p.Key) + "\"");
        xml.Append(">");
        foreach (var item in items)
        {
            xml.Append("<a:response><a:href>" + SecurityElement.Escape(request.Url.GetLeftPart(UriPartial.Path) + Get(item, "href")) + "</a:href>");
            // Exchange lists the properties an item lacks in a 404 propstat, as empty elements.
            foreach (bool found in new[] { true, false })
            {
                xml.Append("<a:propstat><a:status>HTTP/1.1 " + (found ? "200 OK" : "404 Resource Not Found") + "</a:status><a:prop>");
                foreach (string urn in select.Where(u => item.ContainsKey(u) == found))
                {
                    // Written as text: Exchange's MAPI names such as 0x8214 are not valid XML names.
                    string name = prefixes[Namespace(urn)] + ":" + urn.Substring(Namespace(urn).Length);
                    xml.Append(found ? "<" + name + ">" + SecurityElement.Escape(item[urn]) + "</" + name + ">" : "<" + name + "/>");
                }
                xml.Append("</a:prop></a:propstat>");
            }
            xml.Append("</a:response>");
        }
        xml.Append("</a:multistatus>");
        byte[] body = Encoding.UTF8.GetBytes(xml.ToString());
        context.Response.StatusCode = 207;
        context.Response.ContentType = "text/xml; charset=utf-8";
        context.Response.OutputStream.Write(body, 0, body.Length);
    }

    static List<Dictionary<string, string>> ReadItems()
    {
        var items = new List<Dictionary<string, string>>();
        var data = new XmlDocument();
        data.Load(DataFile);
        foreach (XmlElement element in data.DocumentElement.GetElementsByTagName("item"))
        {
            // Every item of a calendar folder is a single appointment unless the file says otherwise.
            var item = new Dictionary<string, string>
            {
                { "href", element.GetAttribute("href") },
                { "DAV:contentclass", "urn:content-classes:appointment" },
                { "urn:schemas:calendar:instancetype", "0" },
            };
            foreach (XmlElement prop in element.GetElementsByTagName("prop"))
                item[prop.GetAttribute("urn")] = prop.InnerText;
            items.Add(item);
        }
        return items;
    }

    static string Get(Dictionary<string, string> item, string urn)
    {
        string value;
        return item.TryGetValue(urn, out value) ? value : "";
    }

    static string Namespace(string urn)
    {
        return urn.Substring(0, urn.LastIndexOfAny(new[] { ':', '/', '#' }) + 1);
    }

    static string Between(string text, string start, string end)
    {
        int from = text.IndexOf(start) + start.Length;
        int to = text.IndexOf(end, from);
        return to < 0 ? text.Substring(from) : text.Substring(from, to - from);
    }

    // An ISO date in the data compares with the query's 'yyyy/MM/dd HH:mm:ss' (UTC); numbers as numbers.
    static int Compare(string value, string literal)
    {
        DateTime date;
        double x, y;
        if (DateTime.TryParse(value, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal, out date) && value.Contains("T"))
            return date.CompareTo(DateTime.ParseExact(literal, "yyyy/MM/dd HH:mm:ss", CultureInfo.InvariantCulture));
        if (double.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out x) && double.TryParse(literal, NumberStyles.Float, CultureInfo.InvariantCulture, out y))
            return x.CompareTo(y);
        return string.CompareOrdinal(value, literal);
    }

    static bool Test(int comparison, string op)
    {
        switch (op)
        {
            case "=": return comparison == 0;
            case "<>": return comparison != 0;
            case "<": return comparison < 0;
            case "<=": return comparison <= 0;
            case ">": return comparison > 0;
            default: return comparison >= 0;
        }
    }
}

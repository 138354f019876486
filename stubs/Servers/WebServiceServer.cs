// Stand-in for the TVToolsService1 web service the admin and player clients call: SOAP 1.1
// document/literal over HTTP, as the TVToolsWSClient.TVToolsWS proxy sends it.
// Servers.exe webservice <port> <folder>: the body's element names a public method of
// TVToolsService (one per web method), its arguments are read by parameter name and its result is
// written with XmlSerializer in the proxy's namespace; an exception becomes a SOAP fault.
// Each call and its answer are added to <folder>/received.txt.
// A GET is a file download from <folder>/medias (TVToolsService.Commands.cs).
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Text;
using System.Web.Services;
using System.Xml;
using System.Xml.Serialization;
using TVToolsWSClient.TVToolsWS;

static class WebServiceServer
{
    const string Soap = "http://schemas.xmlsoap.org/soap/envelope/";
    static readonly string ns = ((WebServiceBindingAttribute)Attribute.GetCustomAttribute(typeof(TVToolsService1), typeof(WebServiceBindingAttribute))).Namespace;
    static TVToolsService service;
    static string record;

    public static Action<HttpListenerContext> Start(string folder)
    {
        service = new TVToolsService(folder);
        record = Path.Combine(folder, "received.txt");
        return Serve;
    }

    static void Serve(HttpListenerContext context)
    {
        if (context.Request.HttpMethod == "GET")
        {
            service.ServeFile(context);
            return;
        }
        var request = new XmlDocument();
        request.Load(context.Request.InputStream);
        var call = (XmlElement)request.GetElementsByTagName("Body", Soap)[0].SelectSingleNode("*");
        string name = call.LocalName;
        MethodInfo method = typeof(TVToolsService).GetMethod(name);
        ParameterInfo[] parameters = method == null ? new ParameterInfo[0] : method.GetParameters();
        object[] args = parameters.Select(p => Read(call[p.Name, ns], p.ParameterType)).ToArray();
        string answer;
        try
        {
            if (method == null)
            {
                throw new MissingMethodException("TVToolsService", name);
            }
            object result = method.Invoke(service, args);
            answer = method.ReturnType == typeof(void) ? "" : Write(result, method.ReturnType, name + "Result");
            answer = "<" + name + "Response xmlns=\"" + ns + "\">" + answer + "</" + name + "Response>";
        }
        catch (Exception e)
        {
            string message = (e is TargetInvocationException ? e.InnerException : e).Message;
            context.Response.StatusCode = 500;
            answer = "<soap:Fault><faultcode>soap:Server</faultcode><faultstring>" + System.Security.SecurityElement.Escape(message) + "</faultstring></soap:Fault>";
        }
        string line = name + string.Concat(parameters.Select((p, i) => " " + p.Name + "=" + Show(args[i]))) + " -> " + answer.Replace(" xmlns=\"" + ns + "\"", "");
        Console.WriteLine(line);
        File.AppendAllText(record, line + Environment.NewLine);
        byte[] body = Encoding.UTF8.GetBytes("<?xml version=\"1.0\" encoding=\"utf-8\"?><soap:Envelope xmlns:soap=\"" + Soap + "\"><soap:Body>" + answer + "</soap:Body></soap:Envelope>");
        context.Response.ContentType = "text/xml; charset=utf-8";
        context.Response.OutputStream.Write(body, 0, body.Length);
    }

    static object Read(XmlElement element, Type type)
    {
        if (element == null)
        {
            return type.IsValueType ? Activator.CreateInstance(type) : null;
        }
        return new XmlSerializer(type, new XmlRootAttribute(element.LocalName) { Namespace = ns }).Deserialize(new XmlNodeReader(element));
    }

    static string Write(object value, Type type, string name)
    {
        var text = new StringWriter();
        var names = new XmlSerializerNamespaces();
        names.Add("", ns);
        using (var writer = XmlWriter.Create(text, new XmlWriterSettings { OmitXmlDeclaration = true }))
        {
            new XmlSerializer(type, new XmlRootAttribute(name) { Namespace = ns }).Serialize(writer, value, names);
        }
        return text.ToString();
    }

    static string Show(object arg)
    {
        if (arg is byte[])
        {
            return "[" + ((byte[])arg).Length + " bytes]";
        }
        if (arg is Array)
        {
            return string.Join(",", ((Array)arg).Cast<object>());
        }
        return Convert.ToString(arg);
    }
}

using System;
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Serialization;
using System.Collections.Generic;

/// <summary>Options passed to the FTP client.</summary>
[XmlRoot("generalParams")]
public sealed class GeneralParams
{
    // command
    /// <summary>Payload of the command, 0 for any command.</summary> 
    public int com;
    /// <summary>Command 1.</summary> 
    public string command1;
    /// <summary>Command 2.</summary> 
    public string command2;
    /// <summary>Command 3.</summary> 
    public string command3;
    /// <summary>Command 4.</summary> 
    public string command4;
    /// <summary>Command 5.</summary> 
    public string command5;
    /// <summary>Command 6.</summary> 
    public string command6;
    /// <summary>Command 7.</summary> 
    public string command7;
    /// <summary>Command 8.</summary> 
    public string command8;
    /// <summary>Command 9.</summary> 
    public string command9;
    /// <summary>Command 10.</summary> 
    public string command10;
    // variables for enabling or disabling buttons
    /// <summary>Variable 1.</summary> 
    public int var1;
    /// <summary>Variable 2.</summary> 
    public int var2;
    /// <summary>Variable 3.</summary> 
    public int var3;
    /// <summary>Variable 4.</summary> 
    public int var4;
    /// <summary>Variable 5.</summary> 
    public int var5;
    /// <summary>Variable 6.</summary> 
    public int var6;
    /// <summary>Variable 7.</summary> 
    public int var7;
    /// <summary>Variable 8.</summary> 
    public int var8;
    /// <summary>Variable 9.</summary> 
    public int var9;
    /// <summary>Variable 10.</summary> 
    public int var10;
    // list in which to put infos
    /// <summary>Li list of strings</summary> 
    public List<string> list;

    /// <summary>Initialise the structure.</summary>
    public GeneralParams()
    {
        com = 0;
        // command
        command1 = string.Empty;
        command2 = string.Empty;
        command3 = string.Empty;
        command4 = string.Empty;
        command5 = string.Empty;
        command6 = string.Empty;
        command7 = string.Empty;
        command8 = string.Empty;
        command9 = string.Empty;
        command10 = string.Empty;
        // variables for enabling or disabling buttons
        var1 = 0;
        var2 = 0;
        var3 = 0;
        var4 = 0;
        var5 = 0;
        var6 = 0;
        var7 = 0;
        var8 = 0;
        var9 = 0;
        var10 = 0;
        // list in which to put infos
        list = new List<string>();
    }

    /// <summary>Convert bits into string.</summary>
    /// <param name="tt">Bits.</param>
    public static string BytesToString(byte[] tt)
    {
        // A new UTF8Encoding has no BOM and replaces invalid bytes with U+FFFD rather than
        // throwing.
        UTF8Encoding encoding = new UTF8Encoding();
        string output = encoding.GetString(tt);
        return output;
    }

    /// <summary>Convert string into bits.</summary>
    /// <param name="str">String.</param>
    public static byte[] StringToBytes(string str)
    {
        // Throws ArgumentNullException on a null string.
        UTF8Encoding encoding = new UTF8Encoding();
        byte[] output = encoding.GetBytes(str);
        return output;
    }

    /// <summary>Convert object into a serialized file.</summary>
    /// <param name="item">A generic object.</param>
    /// <param name="path">A complete path.</param>
    public static void SerializeToFile(Object item, string path)
    {
        try
        {
            MemoryStream ms = new MemoryStream();
            StreamWriter writer;
            XmlSerializer serializer = new XmlSerializer(item.GetType());
            // The writer emits UTF-8 and Indented formatting puts each field on its own line.
            XmlTextWriter xtw = new XmlTextWriter(ms, Encoding.UTF8);
            xtw.Formatting = System.Xml.Formatting.Indented;
            serializer.Serialize(xtw, item);
            // BaseStream is the same MemoryStream passed in, so this reassignment changes nothing;
            // the writer is not flushed before ToArray is called.
            ms = (MemoryStream)xtw.BaseStream;
            // Decoding through a string and writing with CreateText (UTF-8 without BOM) can keep a
            // leading BOM from the XmlTextWriter as a character in the file.
            string s = BytesToString(ms.ToArray());
            // CreateText overwrites an existing file; the writer is closed even if Write throws.
            using (writer = File.CreateText(path))
            {
                writer.Write(s);
            }
        }
        catch (Exception ex)
        {
            // All failures, including a null item, are only logged to the console; the caller is
            // never told that nothing was written.
            Console.WriteLine(ResourceLookup.uf(-1375913135) + ex.Message.ToString());
        }
    }

    /// <summary>Read into a serialized configuration file.</summary>
    /// <param name="path">A complete path.</param>
    public GeneralParams load(string path)
    {
        StreamReader reader;
        string configContent;
        GeneralParams sP;
        try
        {
            // Any read failure makes this method return null, so callers must check for null
            // before use.
            using (reader = new StreamReader(path))
            {
                configContent = reader.ReadToEnd();
            }
            // loadFromString logs its own errors and then returns a default object instead of
            // throwing, so this method returns null only on read failures.
            sP = loadFromString(configContent);
        }
        catch (Exception ex)
        {
            Console.WriteLine(ResourceLookup.uf(-1375913180) + ex.Message.ToString());
            return null;
        }
        return sP;
    }

    /// <summary>Convert string into object.</summary>
    /// <param name="config">String to convert.</param>
    public GeneralParams loadFromString(string config)
    {
        GeneralParams p = null;
        try
        {
            // When the marker text is missing from the content, a substitution is applied before
            // deserializing. The match ignores case, so a marker in any casing counts as present.
            int i = config.IndexOf(ResourceLookup.uf(-1375913158), StringComparison.OrdinalIgnoreCase);
            if (i == -1)
            {
                config = config.Replace(ResourceLookup.uf(-1375912962), ResourceLookup.uf(-1375913020));
            }
            // This instance is discarded when Deserialize succeeds, and p is reset to null only if
            // the constructor throws; if Deserialize throws, the caller gets this fresh default
            // instance rather than null.
            p = new GeneralParams();
            // Uses this.GetType(), so the XmlRoot "generalParams" must be the document element of
            // the content.
            XmlSerializer serializer = new XmlSerializer(this.GetType());
            // The string is re-encoded as UTF-8 to give the serializer a byte stream; the XML
            // declaration inside may claim another encoding.
            MemoryStream ms = new MemoryStream(StringToBytes(config));
            p = (GeneralParams)serializer.Deserialize(ms);
        }
        catch (Exception ex)
        {
            Console.WriteLine(ResourceLookup.uf(-1375913180) + ex.Message.ToString());
        }
        return p;
    }

    /// <summary>Write into a serialized file with path.</summary>
    /// <param name="path">A complete path.</param>
    public void write(string path)
    {
        try
        {
            // SerializeToFile already catches everything, so this catch is never reached by
            // serialization errors.
            SerializeToFile(this, path);
        }
        catch (Exception ex)
        {
            Console.WriteLine(ResourceLookup.uf(-1375913180) + ex.Message.ToString());
        }
    }

}

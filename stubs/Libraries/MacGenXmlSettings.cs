// Stand-in for the MacGen.XmlSettings library (not served by any registry), as 001's calendar
// extractor calls it: an XML file of sections and keys, <Root><SECTION><KEY>value</KEY></SECTION></Root>.
using System;
using System.Globalization;
using System.Xml;

namespace MacGen.XmlSettings
{
    public class AppSettings
    {
        private readonly XmlDocument _document = new XmlDocument();

        public AppSettings(string fileName)
        {
        }

        public void Load(string fileName)
        {
            _document.Load(fileName);
        }

        /// <summary>
        /// The key's text converted to the default value's type, or the default value when the key is absent.
        /// </summary>
        public object GetVal(string section, string key, object defaultValue)
        {
            XmlNode node = _document.DocumentElement.SelectSingleNode(section + "/" + key);
            if (node == null)
                return defaultValue;
            return Convert.ChangeType(node.InnerText, defaultValue.GetType(), CultureInfo.InvariantCulture);
        }
    }
}

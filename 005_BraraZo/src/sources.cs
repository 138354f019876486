using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;

namespace TVTScheduler.sources
{
    /// <summary>
    /// Une carte relais IPX800 d'un bâtiment, telle que le serveur la décrit (méthode 41).
    /// </summary>
    public class IPX800
    {
        public int id;
        public int batimentId;
        public string IPXUrl = "";
        public int IPXPort;
        public string IPXApiKey = "";
        /// <summary>0 inconnu, 1 erreur de lecture, 2 lecture OK.</summary>
        public int state;
        /// <summary>"url;port;clé", quand le serveur les donne en un seul champ.</summary>
        public string argument = "";

        /// <summary>
        /// Met l'url, le port et la clé depuis argument quand il est donné; jamais null ensuite.
        /// </summary>
        public void metArgument()
        {
            if (!string.IsNullOrEmpty(argument))
            {
                string[] parts = argument.Split(';');
                if (parts.Length > 0) IPXUrl = parts[0];
                if (parts.Length > 1) int.TryParse(parts[1], out IPXPort);
                if (parts.Length > 2) IPXApiKey = parts[2];
            }
            if (IPXUrl == null) IPXUrl = "";
            if (IPXApiKey == null) IPXApiKey = "";
        }
    }

    public class domoticServerExchange
    {
        public List<domoticServerExchangeBat> domBats = new List<domoticServerExchangeBat>();
    }

    public class domoticServerExchangeBat
    {
        public int batId;
        public List<IPX800> ipx800s = new List<IPX800>();
        public int zigbeeCapteur;
        public int zigbeeCapteurLum;
    }

    public class TVTCleodeSauvElt
    {
        public int numCom;
        public string numParam;
        public string com;
    }

    /// <summary>
    /// La table des derniers événements Cleode (Events.xml).
    /// </summary>
    public class TVTCleodeSauv
    {
        public List<TVTCleodeSauvElt> Elts = new List<TVTCleodeSauvElt>();

        /// <summary>null si le fichier manque ou ne se lit pas.</summary>
        public TVTCleodeSauv load(string filename)
        {
            try
            {
                using (StreamReader sr = new StreamReader(filename))
                {
                    TVTCleodeSauv t = (TVTCleodeSauv)new XmlSerializer(typeof(TVTCleodeSauv)).Deserialize(sr);
                    if (t.Elts == null) t.Elts = new List<TVTCleodeSauvElt>();
                    return t;
                }
            }
            catch
            {
                return null;
            }
        }

        public void write(string filename)
        {
            using (StreamWriter sw = new StreamWriter(filename, false, System.Text.Encoding.UTF8))
            {
                new XmlSerializer(typeof(TVTCleodeSauv)).Serialize(sw, this);
            }
        }
    }
}

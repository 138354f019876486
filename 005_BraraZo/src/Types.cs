using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace BraraZo
{
    /// <summary>
    /// Un fichier de job (blf): son nom, sa date et, venant du serveur, son contenu zippé.
    /// </summary>
    public class ixbeLioFile
    {
        public string name;
        public DateTime dt;
        public byte[] res;
    }

    /// <summary>
    /// Un fichier à synchroniser. status: 0 à faire, 1 OK, 2 pas OK.
    /// </summary>
    public class downloadMedia
    {
        public string filename;
        public int status;
        public string etat = "";
    }

    /// <summary>
    /// Les états des cartes IPX800 envoyés avec sendState3 (s4).
    /// </summary>
    public class nsDataExchange
    {
        public List<nsDataExchangeIPX> ipxs;
    }

    /// <summary>
    /// O1/O2: sorties 1-31 et 32-60 en bits, I1/I2: entrées de même.
    /// </summary>
    public class nsDataExchangeIPX
    {
        public int ipxId;
        public int ipxBatId;
        public int O1;
        public int O2;
        public int I1;
        public int I2;
    }

    /// <summary>
    /// Le téléchargement en cours: nom du fichier, pourcentage et état.
    /// </summary>
    public class FileDownloader2
    {
        public string filename = "";
        public string myEtat = "";
        public int pc;

        public int getPC()
        {
            return pc;
        }

        public string getEtat()
        {
            return myEtat;
        }
    }

    /// <summary>
    /// Les jetons de TVTProjectorTokens.xml envoyés au serveur (méthode 28).
    /// </summary>
    public class Tokens
    {
        public List<Token> tokens = new List<Token>();

        /// <summary>null si le fichier manque ou ne se lit pas.</summary>
        public Tokens load(string filename)
        {
            try
            {
                using (StreamReader sr = new StreamReader(filename))
                {
                    return (Tokens)new XmlSerializer(typeof(Tokens)).Deserialize(sr);
                }
            }
            catch
            {
                return null;
            }
        }
    }

    /// <summary>
    /// Une commande échangée en JSON par la websocket.
    /// </summary>
    [DataContract]
    public class Commande
    {
    }
}

/*
 * Sends one command-line value as the body of an HTTP POST and writes the first line of the reply,
 * or a "$erreur:" text, to a file named on the command line. With three arguments the order is
 * URL, payload, output file. With seven it is URL, payload, proxy host, proxy port, proxy user,
 * proxy password, output file. Each failing stage puts an error text in reponse and clears
 * continuer, so the later stages are skipped.
 */
using System;

namespace ConsoleApplication1
{
    static class Module1
    {
        [System.STAThread()]
        public static void Main()
        {
            string reponse = "";
            string requete;
            string fichier = null;
            System.Net.WebRequest dom;
            bool continuer = true;
            requete = "";
            try
            {
                // The payload is argument index 1 in both the three- and seven-argument forms, and
                // a missing argument lands in the argument error below.
                requete = ConsoleApplication1.My.MyProject.Application.CommandLineArgs[1];
            }
            catch (Exception e)
            {
                reponse = "$erreur:argument licence/code machine incorrect";
                continuer = false;
            }
            if (continuer)
            {
                try
                {
                    // This default endpoint is replaced by argument 0 for both recognised argument
                    // counts, so it is only used for other counts.
                    dom = System.Net.WebRequest.Create("http://ns1.licences.example/matru2006/sendget1.aspx");
                    if (ConsoleApplication1.My.MyProject.Application.CommandLineArgs.Count == 7)
                    {
                        try
                        {
                            string url = ConsoleApplication1.My.MyProject.Application.CommandLineArgs[0];
                            dom = System.Net.WebRequest.Create(url);
                            string exproxy, exproxyuser, exproxypass, valeurport;
                            short exproxyport;
                            exproxy = ConsoleApplication1.My.MyProject.Application.CommandLineArgs[2];
                            valeurport = ConsoleApplication1.My.MyProject.Application.CommandLineArgs[3];
                            exproxyuser = ConsoleApplication1.My.MyProject.Application.CommandLineArgs[4];
                            exproxypass = ConsoleApplication1.My.MyProject.Application.CommandLineArgs[5];
                            fichier = ConsoleApplication1.My.MyProject.Application.CommandLineArgs[6];
                            // ToInt16 throws on non-numeric text or on values above 32767, so a
                            // port such as 65000 ends in the proxy error and no request is sent.
                            exproxyport = System.Convert.ToInt16(valeurport);
                            System.Net.WebProxy px;
                            px = new System.Net.WebProxy(exproxy, exproxyport);
                            px.Credentials = new System.Net.NetworkCredential(exproxyuser, exproxypass,"");
                            dom.Proxy = px;
                        }
                        catch (Exception e)
                        {
                            reponse = "$erreur:pas pu créer proxy avec les arguments donnés";
                            continuer = false;
                        }
                    }
                    else if (ConsoleApplication1.My.MyProject.Application.CommandLineArgs.Count == 3)
                    {
                        string url = ConsoleApplication1.My.MyProject.Application.CommandLineArgs[0];
                        dom = System.Net.WebRequest.Create(url);
                        fichier = ConsoleApplication1.My.MyProject.Application.CommandLineArgs[2];
                    }
                    // A failed proxy setup skips the request here, which keeps the proxy error
                    // text in reponse.
                    if (continuer)
                    {
                        dom.Method = "POST";
                        System.IO.StreamWriter tampon;
                        tampon = new System.IO.StreamWriter(dom.GetRequestStream());
                        tampon.WriteLine(requete);
                        tampon.Close();
                        System.Net.WebResponse ws;
                        ws = dom.GetResponse();
                        System.IO.StreamReader ecranweb;
                        ecranweb = new System.IO.StreamReader(ws.GetResponseStream());
                        // Only the first line of the reply is kept, and anything after it is
                        // discarded.
                        reponse = ecranweb.ReadLine();
                        ecranweb.Close();
                    }
                }
                catch (Exception e)
                {
                    // This catches failures in creating, sending or reading the request. continuer
                    // is left as it is because only the file write follows.
                    reponse = "$erreur:pb de communication avec le site web";
                }
            }
            // The reply or the error text is written to the output path taken from the last
            // argument.
            System.IO.File.WriteAllText(fichier,reponse);
            return;
        }
    }
}

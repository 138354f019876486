using System;
using System.Windows.Forms;

namespace CalvoRix
{
    /// <summary>
    /// CalvoRix.exe settings.xml hostWindowHandle modeIPServer
    /// </summary>
    static class Program
    {
        [STAThread]
        static void Main(string[] args)
        {
            Application.Run(new TVToolsWebServiceClientForm2(args[0], (IntPtr)long.Parse(args[1]), int.Parse(args[2])));
        }
    }
}

using System;
using System.Threading;
using System.Windows.Forms;

namespace BraraZo
{
    static class Start
    {
        /// <summary>
        /// BraraZo.exe [réglages.xml] [fenêtre de l'hôte]: crée le MessageHandler, le démarre
        /// (0x0476/1 → Init) et pompe les messages jusqu'à quit. Rend 1 quand il faut relancer.
        /// </summary>
        [STAThread]
        static int Main(string[] args)
        {
            Application.ThreadException += (s, e) => MessageHandler.AjouteDebug("UI error:" + e.Exception);
            MessageHandler mh = new MessageHandler();
            mh.settingsName = args.Length > 0 ? args[0] : "register.xml";
            if (args.Length > 1)
            {
                mh.myHwnd = (IntPtr)long.Parse(args[1]);
            }
            MessageHandler.PostMessage(mh.Handle, 0x0476, (IntPtr)1, IntPtr.Zero);
            while (!mh.quit)
            {
                Application.DoEvents();
                Thread.Sleep(20);
            }
            Application.DoEvents();
            return mh.mustRestart ? 1 : 0;
        }
    }
}

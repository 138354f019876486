/*
 * Starts Options.exe with administrator elevation, forwarding an optional numeric tab index taken
 * from the first argument, then waits until that process exits.
 */
using System;
using System.Diagnostics;

namespace TVToolsOptions
{
    class Program
    {
        static void Main(string[] args)
        {
            try
            {
                int nTabIndex = 0;
                if ((args != null) 
                    && (args.Length >= 1))
                {
                    // A non-numeric or out-of-range argument throws here, so the catch below runs
                    // and Options.exe is never started.
                    nTabIndex = int.Parse(args[0]);
                }

                //启动提升权限后的选项应用程序
                //根据输入参数决定

                ProcessStartInfo startInfo = new ProcessStartInfo();
                startInfo.FileName = "Options.exe";
                // Zero is the default, so "0" and no argument both start Options.exe with no
                // arguments.
                if (nTabIndex != 0)
                {
                    startInfo.Arguments = nTabIndex.ToString();
                }
                startInfo.CreateNoWindow = true;
                startInfo.UseShellExecute = true;//因为需要启动程序，此项需要设为true
                // The runas verb requests elevation and takes effect only with shell execution
                // enabled.
                startInfo.Verb = "runas";

                Process process = Process.Start(startInfo);
                process.WaitForExit();

                if (null != process)
                {
                    process.Close();
                    process.Dispose();
                    process = null;
                }
                
            }
            catch (System.Exception ex)
            {
                ex.Message.ToString();
            }

        }
    }
}

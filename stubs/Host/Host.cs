// Stand-in for the player/admin program (not in this code base) that starts the admin client (004)
// and the player client (005) and gives them its window handle. Usage:
//   mono Host.exe <client.exe> <client arguments...>     ({hwnd} in an argument becomes this window's handle)
// It runs the client's entry point on its own UI thread, beside a hidden window whose messages it
// prints ("post 0x472 11 <l>", "copydata <dwData> <text>"), and sends what it reads on standard input:
// "post <msg> <wParam> <lParam>", "copydata <dwData> <text>" (prints "result <n>"), "quit". When the
// entry point returns it prints "client ended <exit code>" and exits. Messages travel through the
// libu32shim.so beside the client exe (stubs/user32shim), into Mono's own WinForms queue.
using System;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;

class Host : Form
{
    delegate IntPtr MessageFn(IntPtr hwnd, uint msg, IntPtr wParam, IntPtr lParam);
    delegate void RegisterFn(MessageFn post, MessageFn send);

    [DllImport("libdl.so.2")] static extern IntPtr dlopen(string file, int mode);
    [DllImport("libdl.so.2")] static extern IntPtr dlsym(IntPtr lib, string name);

    struct COPYDATASTRUCT { public IntPtr dwData; public int cbData; public IntPtr lpData; }
    const int WM_COPYDATA = 0x4A;

    static readonly Assembly forms = typeof(Form).Assembly;
    static readonly Type msgType = forms.GetType("System.Windows.Forms.Msg");
    static readonly Type[] sig = { typeof(IntPtr), msgType, typeof(IntPtr), typeof(IntPtr) };
    static readonly MethodInfo xpost = forms.GetType("System.Windows.Forms.XplatUI").GetMethod("PostMessage", BindingFlags.Static | BindingFlags.NonPublic, null, sig, null);
    static readonly MethodInfo xsend = forms.GetType("System.Windows.Forms.XplatUI").GetMethod("SendMessage", BindingFlags.Static | BindingFlags.NonPublic, null, sig, null);
    // Kept in fields: the shim holds pointers to them.
    static readonly MessageFn post = Post, send = Send;

    static Host ui;
    IntPtr client;

    static IntPtr Post(IntPtr h, uint msg, IntPtr w, IntPtr l) => Deliver(xpost, h, msg, w, l);

    // From another thread Mono's SendMessage only queues the message and returns 0 at once (and the
    // sender may free lParam): such a send waits for the UI thread instead, as on Windows.
    static IntPtr Send(IntPtr h, uint msg, IntPtr w, IntPtr l) => ui.InvokeRequired
        ? (IntPtr)ui.Invoke((Func<IntPtr>)(() => Deliver(xsend, h, msg, w, l)))
        : Deliver(xsend, h, msg, w, l);

    static IntPtr Deliver(MethodInfo how, IntPtr h, uint msg, IntPtr w, IntPtr l)
    {
        try
        {
            object r = how.Invoke(null, new object[] { h, Enum.ToObject(msgType, msg), w, l });
            return r is bool ok ? (ok ? (IntPtr)1 : IntPtr.Zero) : (IntPtr)r;
        }
        catch (Exception e)
        {
            Print("error " + how.Name + " 0x" + msg.ToString("x") + ": " + (e.InnerException ?? e).Message);
            return IntPtr.Zero;
        }
    }

    static void Print(string line)
    {
        Console.WriteLine(line);
        Console.Out.Flush();
    }

    protected override void WndProc(ref Message m)
    {
        if (m.Msg == WM_COPYDATA)
        {
            var cds = (COPYDATASTRUCT)Marshal.PtrToStructure(m.LParam, typeof(COPYDATASTRUCT));
            string text = cds.cbData > 0 ? Marshal.PtrToStringUni(cds.lpData, cds.cbData / 2) : "";
            Print("copydata " + cds.dwData + " " + text.TrimEnd('\0'));
            m.Result = (IntPtr)1;
            return;
        }
        // User messages, less the ones Mono's WinForms uses itself (named in its Msg enum).
        if (m.Msg >= 0x400 && !Enum.IsDefined(msgType, Enum.ToObject(msgType, m.Msg)))
        {
            Print("post 0x" + m.Msg.ToString("x") + " " + (long)m.WParam + " " + (long)m.LParam);
            if (m.Msg == 0x472 && (long)m.WParam == 11)
                client = m.LParam;
            return;
        }
        base.WndProc(ref m);
    }

    static long Number(string s) =>
        s.StartsWith("0x", StringComparison.OrdinalIgnoreCase) ? Convert.ToInt64(s.Substring(2), 16) : long.Parse(s);

    void Execute(string line)
    {
        string[] p = line.Split(' ');
        try
        {
            if (p[0] == "post" && p.Length == 4)
                Post(client, (uint)Number(p[1]), (IntPtr)Number(p[2]), (IntPtr)Number(p[3]));
            else if (p[0] == "copydata" && p.Length >= 2)
                CopyData(Number(p[1]), string.Join(" ", p, 2, p.Length - 2));
            else if (p[0] == "quit")
                Environment.Exit(0);
            else
                Print("error unknown command: " + line);
        }
        catch (Exception e)
        {
            Print("error " + line + ": " + e.Message);
        }
    }

    // The text goes as UTF-16 without a terminator in cbData (the buffer still ends with a NUL).
    void CopyData(long dwData, string text)
    {
        var cds = new COPYDATASTRUCT { dwData = (IntPtr)dwData, cbData = text.Length * 2, lpData = Marshal.StringToHGlobalUni(text) };
        IntPtr p = Marshal.AllocHGlobal(Marshal.SizeOf(cds));
        Marshal.StructureToPtr(cds, p, false);
        IntPtr r = Send(client, WM_COPYDATA, Handle, p);
        Marshal.FreeHGlobal(p);
        Marshal.FreeHGlobal(cds.lpData);
        Print("result " + (long)r);
    }

    void ReadCommands()
    {
        string line;
        while ((line = Console.ReadLine()) != null)
            if (line.Trim() != "")
            {
                string command = line.Trim();
                BeginInvoke((MethodInvoker)(() => Execute(command)));
            }
    }

    [STAThread]
    static int Main(string[] args)
    {
        string exe = Path.GetFullPath(args[0]);
        var host = ui = new Host();
        string hwnd = host.Handle.ToString();
        IntPtr lib = dlopen(Path.Combine(Path.GetDirectoryName(exe), "libu32shim.so"), 2);
        if (lib == IntPtr.Zero)
            throw new DllNotFoundException("libu32shim.so beside " + exe);
        var register = (RegisterFn)Marshal.GetDelegateForFunctionPointer(dlsym(lib, "u32shim_register"), typeof(RegisterFn));
        register(post, send);

        new Thread(host.ReadCommands) { IsBackground = true }.Start();
        string[] clientArgs = new string[args.Length - 1];
        for (int i = 1; i < args.Length; i++)
            clientArgs[i - 1] = args[i].Replace("{hwnd}", hwnd);
        MethodInfo main = Assembly.LoadFrom(exe).EntryPoint;
        int code = 0;
        try
        {
            object r = main.Invoke(null, main.GetParameters().Length == 0 ? null : new object[] { clientArgs });
            if (r is int) code = (int)r;
            Print("client ended " + code);
        }
        catch (TargetInvocationException e)
        {
            code = 1;
            Print("client ended with " + e.InnerException);
        }
        Environment.Exit(code);
        return code;
    }
}

/// <summary>
/// A file shown by ItemPanel: its title (tq), its file name (tr, which names the panel) and the
/// style of its progress bar (ts).
/// </summary>
public sealed class FileItem
{
    public string tq;
    public string tr;
    public System.Windows.Forms.ProgressBarStyle ts;
}

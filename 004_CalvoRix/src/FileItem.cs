/// <summary>
/// A file shown by ItemPanel: its title, its file name (which names the panel) and the style of
/// its progress bar.
/// </summary>
public sealed class FileItem
{
    public string Title;
    public string FileName;
    public System.Windows.Forms.ProgressBarStyle ProgressStyle;
}

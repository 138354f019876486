/// <summary>
/// Counts the bytes a DownloadTask has received.
/// </summary>
public abstract class SpeedSource
{
    public abstract long ReceivedBytes();
}

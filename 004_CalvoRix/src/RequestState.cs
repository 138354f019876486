/// <summary>
/// State of the web request a DownloadTask runs.
/// </summary>
public sealed class RequestState
{
}

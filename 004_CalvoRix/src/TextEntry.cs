/// <summary>
/// Holds one text string and reports entry kind 0, unlike SettingEntry's 1.
/// </summary>
internal sealed class TextEntry : EntryBase
{
    private string text;
    public TextEntry()
    {
    }
    public string GetText()
    {
        return text;
    }
    public void SetText(string value)
    {
        text = value;
    }
    public override byte EntryKind()
    {
        return 0;
    }
}

/// <summary>
/// Holds a scope, a name and an enabled flag, and reports entry kind 1.
/// </summary>
internal sealed class SettingEntry : EntryBase
{
    private SettingScope scope;
    private string name;
    private bool isEnabled;
    public SettingEntry()
    {
    }
    public SettingScope GetScope()
    {
        return scope;
    }
    public void SetScope(SettingScope value)
    {
        scope = value;
    }
    public string GetName()
    {
        return name;
    }
    public void SetName(string value)
    {
        name = value;
    }
    public bool GetIsEnabled()
    {
        return isEnabled;
    }
    public void SetIsEnabled(bool value)
    {
        isEnabled = value;
    }
    /// <summary>
    /// Kind 1 sets this apart from TextEntry, which returns 0.
    /// </summary>
    public override byte EntryKind()
    {
        return 1;
    }
}

/// <summary>
/// Scope of a SettingEntry; no value is named by the code.
/// </summary>
internal enum SettingScope
{
}

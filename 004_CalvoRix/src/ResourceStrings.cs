[System.CodeDom.Compiler.GeneratedCode("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
[System.Diagnostics.DebuggerNonUserCode]
internal sealed class ResourceStrings
{
    private static System.Resources.ResourceManager resourceManager;
    private static System.Globalization.CultureInfo culture;
    internal ResourceStrings()
    {
    }
    internal static System.Resources.ResourceManager GetResourceManager()
    {
        if (resourceManager == null)
        {
            resourceManager = new System.Resources.ResourceManager(ResourceLookup.GetString(-1375912955), typeof(ResourceStrings).Assembly);
        }
        return resourceManager;
    }
    internal static System.Globalization.CultureInfo GetCulture()
    {
        return culture;
    }
    internal static void SetCulture(System.Globalization.CultureInfo value)
    {
        culture = value;
    }
}

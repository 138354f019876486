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
        bool isMissing = resourceManager == null;
        System.Resources.ResourceManager created;
        if (isMissing)
        {
            created = new System.Resources.ResourceManager(ResourceLookup.GetString(-1375912955), typeof(ResourceStrings).Assembly);
            resourceManager = created;
        }
        System.Resources.ResourceManager result = resourceManager;
        return result;
    }
    internal static System.Globalization.CultureInfo GetCulture()
    {
        System.Globalization.CultureInfo result = culture;
        return result;
    }
    internal static void SetCulture(System.Globalization.CultureInfo value)
    {
        culture = value;
    }
}

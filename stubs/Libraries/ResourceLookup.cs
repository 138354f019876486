// Stand-in for the program's hidden-string accessor (strings kept encoded in the original build):
// it decodes nothing and gives an empty string for every id.
public static class ResourceLookup
{
    public static string GetString(int id)
    {
        return string.Empty;
    }

    public static string uf(int id)
    {
        return string.Empty;
    }
}

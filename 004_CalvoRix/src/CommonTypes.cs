/// <summary>
/// Caches common reflection handles and tests whether a type is some form of Nullable&lt;T&gt;.
/// </summary>
internal static class CommonTypes
{
    public static readonly System.Type ObjectType = typeof(object);
    public static readonly System.Type NullableType = typeof(System.Nullable<>);
    public static readonly System.Type EnumType = typeof(System.Enum);
    public static readonly System.Type ValueTypeReference = typeof(System.ValueType);
    public static readonly System.Reflection.Assembly CurrentAssembly = typeof(CommonTypes).Assembly;
    public static bool IsNullableType(System.Type type)
    {
        // The IsGenericType check runs first because GetGenericTypeDefinition throws on
        // non-generic types; int? yields true.
        return type.IsGenericType && type.GetGenericTypeDefinition() == NullableType;
    }
}

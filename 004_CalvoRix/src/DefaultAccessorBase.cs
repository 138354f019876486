/// <summary>
/// Base for a node that only reports a default; reading or writing its value always throws
/// InvalidOperationException.
/// </summary>
internal abstract class DefaultAccessorBase : ValueNode
{
    protected DefaultAccessorBase()
    {
    }
    [System.Runtime.CompilerServices.SpecialName]
    public override object GetValue()
    {
        throw new System.InvalidOperationException();
    }
    [System.Runtime.CompilerServices.SpecialName]
    public override void SetValue(object value)
    {
        throw new System.InvalidOperationException();
    }
    [System.Runtime.CompilerServices.SpecialName]
    public override bool IsDefault()
    {
        return true;
    }
}

/// <summary>
/// Base for value nodes that stand for a default: reading or writing throws
/// InvalidOperationException, and IsDefault always returns true.
/// </summary>
internal abstract class DefaultAccessorBase : ValueNode
{
    protected DefaultAccessorBase()
    {
    }
    public override object GetValue()
    {
        throw new System.InvalidOperationException();
    }
    public override void SetValue(object value)
    {
        throw new System.InvalidOperationException();
    }
    public override bool IsDefault()
    {
        return true;
    }
}

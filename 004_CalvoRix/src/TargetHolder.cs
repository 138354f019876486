/// <summary>
/// Wraps one ValueNode reference as a kind-14 node; assignment and cloning copy both that reference
/// and the awi value.
/// </summary>
internal sealed class TargetHolder : DefaultAccessorBase {
    private ValueNode target;

    public TargetHolder() {
    }

    public ValueNode GetTarget() {
        return target;
    }

    public void SetTarget(ValueNode value) {
        target = value;
    }

    public override int Kind() {
        return 14;
    }

    public override ValueNode AssignFrom(ValueNode other) {
        // This runs before the kind check, so awi changes even when the assignment then throws.
        awi(other.awi());
        int kind = other.Kind();
        if (kind == 14) {
            SetTarget(((TargetHolder)other).GetTarget());
        } else {
            throw new System.ArgumentOutOfRangeException();
        }

        return this;
    }

    public override ValueNode Clone() {
        TargetHolder copy = new TargetHolder();
        // The copy shares the same target reference; the target itself is not cloned.
        copy.SetTarget(GetTarget());
        copy.awi(awi());
        return copy;
    }
}

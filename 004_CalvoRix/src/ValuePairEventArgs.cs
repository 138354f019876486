/// <summary>
/// Event data carrying two strings in public fields, both set by the constructor.
/// </summary>
public sealed class ValuePairEventArgs : System.EventArgs
{
    public string FirstValue;
    public string SecondValue;
    public ValuePairEventArgs(string firstValue, string secondValue)
    {
        FirstValue = firstValue;
        SecondValue = secondValue;
    }
}

namespace Evaluant.Calculator.Domain
{
    // Declared here so that it wins over System.ValueType inside this namespace.
    public enum ValueType
    {
        Integer, String, DateTime, Float, Boolean
    }

    /// <summary>
    /// A literal: the token text (unquoted and unescaped for a string) and its type.
    /// </summary>
    public class Value : LogicalExpression
    {
        public Value(string text, ValueType type)
        {
            Text = text;
            Type = type;
        }

        public string Text { get; private set; }
        public ValueType Type { get; private set; }

        public override void Accept(LogicalExpressionVisitor visitor)
        {
            visitor.Visit(this);
        }
    }
}

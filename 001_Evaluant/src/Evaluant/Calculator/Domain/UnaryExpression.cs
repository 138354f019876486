namespace Evaluant.Calculator.Domain
{
    public enum UnaryExpressionType
    {
        Not, Negate
    }

    /// <summary>
    /// An operator with one operand: not, or the minus sign.
    /// </summary>
    public class UnaryExpression : LogicalExpression
    {
        public UnaryExpression(UnaryExpressionType type, LogicalExpression expression)
        {
            Type = type;
            Expression = expression;
        }

        public UnaryExpressionType Type { get; private set; }
        public LogicalExpression Expression { get; private set; }

        public override void Accept(LogicalExpressionVisitor visitor)
        {
            visitor.Visit(this);
        }
    }
}

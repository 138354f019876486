namespace Evaluant.Calculator.Domain
{
    public enum BinaryExpressionType
    {
        And, Or, NotEqual, LesserOrEqual, GreaterOrEqual, Lesser, Greater, Equal, Minus, Plus, Modulo, Div, Times, Pow
    }

    /// <summary>
    /// An operator with its two operands.
    /// </summary>
    public class BinaryExpresssion : LogicalExpression
    {
        public BinaryExpresssion(BinaryExpressionType type, LogicalExpression leftExpression, LogicalExpression rightExpression)
        {
            Type = type;
            LeftExpression = leftExpression;
            RightExpression = rightExpression;
        }

        public BinaryExpressionType Type { get; private set; }
        public LogicalExpression LeftExpression { get; private set; }
        public LogicalExpression RightExpression { get; private set; }

        public override void Accept(LogicalExpressionVisitor visitor)
        {
            visitor.Visit(this);
        }
    }
}

namespace Evaluant.Calculator.Domain
{
    /// <summary>
    /// A call name(arguments...), the arguments in order.
    /// </summary>
    public class Function : LogicalExpression
    {
        public Function(string name, LogicalExpression[] expressions)
        {
            Name = name;
            Expressions = expressions;
        }

        public string Name { get; private set; }
        public LogicalExpression[] Expressions { get; private set; }

        public override void Accept(LogicalExpressionVisitor visitor)
        {
            visitor.Visit(this);
        }
    }
}

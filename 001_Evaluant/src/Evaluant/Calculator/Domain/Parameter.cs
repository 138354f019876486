namespace Evaluant.Calculator.Domain
{
    /// <summary>
    /// A [name] whose value the EvaluateParameter handlers give at evaluation time.
    /// </summary>
    public class Parameter : LogicalExpression
    {
        public Parameter(string name)
        {
            Name = name;
        }

        public string Name { get; private set; }

        public override void Accept(LogicalExpressionVisitor visitor)
        {
            visitor.Visit(this);
        }
    }
}

/*
 * Declares one Visit overload per expression node type, and each concrete visitor implements them
 * to walk the tree that LogicalExpression.Create builds.
 */
namespace Evaluant.Calculator.Domain
{
    public abstract class LogicalExpressionVisitor
    {
        public abstract void Visit(LogicalExpression expression) ;
        public abstract void Visit(BinaryExpresssion expression) ;
        public abstract void Visit(UnaryExpression expression);
        public abstract void Visit(Value expression);
        public abstract void Visit(Function function);
        public abstract void Visit(Parameter parameter);
    }
}

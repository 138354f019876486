using System;

namespace Evaluant.Calculator
{
    public enum ErrorLevel
    {
        Error, Fatal
    }

    /// <summary>
    /// An expression that cannot be parsed or evaluated. Message is the given message.
    /// </summary>
    public class ExpressionException : Exception
    {
        public ExpressionException(ErrorLevel level, string message, string expression)
            : base(message)
        {
            Level = level;
            Expression = expression;
        }

        public ErrorLevel Level { get; private set; }
        public string Expression { get; private set; }
    }
}

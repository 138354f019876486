/*
 * Reports a parse failure with its expression text, always at fatal level.
 */
namespace Evaluant.Calculator
{
	public class ExpressionParserException : ExpressionException
	{
		public ExpressionParserException(string message, string expression)
			: base(ErrorLevel.Fatal, message,expression)
		{
		}
	}
}

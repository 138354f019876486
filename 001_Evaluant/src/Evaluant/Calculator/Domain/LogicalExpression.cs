/*
 * Turns the ANTLR syntax tree of a parsed expression into a tree of domain nodes, unescaping
 * string literals along the way. Create walks the tree recursively from the root. Literal tokens
 * become values that hold their raw text and a value type, operator tokens become unary or binary
 * nodes over their converted children, and function and parameter tokens become named nodes.
 * Evaluation then runs over the result through Accept and a visitor.
 */
using System;
using System.Text;
using Evaluant.Calculator.Domain;
using Evaluant.Calculator;
using Antlr.Runtime;
using Antlr.Runtime.Tree;

namespace Evaluant.Calculator.Domain
{
    /// <summary>
    /// Base class of a logical expression (value,function, binary or unary expression)
    /// </summary>
    public abstract class LogicalExpression
    {
        /// <summary>
        /// Converts one tree node and, through recursion, its descendants; the caller passes the
        /// root produced by the parser.
        /// </summary>
        public static LogicalExpression Create(CommonTree ast)
        {
            // A null node stops the conversion with an exception instead of producing a null node.
            if (ast == null)
                throw new ArgumentNullException("tree");
            switch (ast.Type)
            {
                case ExpressionParser.STRING:
                    // String tokens still carry their quotes and escapes in the token text, so
                    // they are unescaped here; every other literal passes its text on unparsed,
                    // together with the ValueType it was tagged with.
                    return new Value(extractString(ast.Text), ValueType.String);

                case ExpressionParser.INTEGER:
                    return new Value(ast.Text, ValueType.Integer);

                case ExpressionParser.BOOLEAN:
                    return new Value(ast.Text, ValueType.Boolean);

                case ExpressionParser.DATETIME:
                    return new Value(ast.Text, ValueType.DateTime);

                case ExpressionParser.REAL:
                    return new Value(ast.Text, ValueType.Float);

                case ExpressionParser.NOT:
                    // Unary operators take their single operand from the first child.
                    return new UnaryExpression(UnaryExpressionType.Not, Create((CommonTree)ast.GetChild(0)));

                case ExpressionParser.NEG:
                    return new UnaryExpression(UnaryExpressionType.Negate, Create((CommonTree)ast.GetChild(0)));

                case ExpressionParser.TIMES:
                    // Every binary operator takes child 0 as the left operand and child 1 as the
                    // right, so the order of the children fixes the operand order; for 8 - 3 the
                    // tree has MINUS with children 8 and 3.
                    return new BinaryExpresssion(BinaryExpressionType.Times, Create((CommonTree)ast.GetChild(0)), Create((CommonTree)ast.GetChild(1)));

                case ExpressionParser.POW:
                    return new BinaryExpresssion(BinaryExpressionType.Pow, Create((CommonTree)ast.GetChild(0)), Create((CommonTree)ast.GetChild(1)));

                case ExpressionParser.DIV:
                    return new BinaryExpresssion(BinaryExpressionType.Div, Create((CommonTree)ast.GetChild(0)), Create((CommonTree)ast.GetChild(1)));

                case ExpressionParser.MOD:
                    return new BinaryExpresssion(BinaryExpressionType.Modulo, Create((CommonTree)ast.GetChild(0)), Create((CommonTree)ast.GetChild(1)));

                case ExpressionParser.PLUSS:
                    return new BinaryExpresssion(BinaryExpressionType.Plus, Create((CommonTree)ast.GetChild(0)), Create((CommonTree)ast.GetChild(1)));

                case ExpressionParser.MINUS:
                    return new BinaryExpresssion(BinaryExpressionType.Minus, Create((CommonTree)ast.GetChild(0)), Create((CommonTree)ast.GetChild(1)));

                case ExpressionParser.LT:
                    return new BinaryExpresssion(BinaryExpressionType.Lesser, Create((CommonTree)ast.GetChild(0)), Create((CommonTree)ast.GetChild(1)));

                case ExpressionParser.LE:
                    return new BinaryExpresssion(BinaryExpressionType.LesserOrEqual, Create((CommonTree)ast.GetChild(0)), Create((CommonTree)ast.GetChild(1)));

                case ExpressionParser.GT:
                    return new BinaryExpresssion(BinaryExpressionType.Greater, Create((CommonTree)ast.GetChild(0)), Create((CommonTree)ast.GetChild(1)));

                case ExpressionParser.GE:
                    return new BinaryExpresssion(BinaryExpressionType.GreaterOrEqual, Create((CommonTree)ast.GetChild(0)), Create((CommonTree)ast.GetChild(1)));

                case ExpressionParser.EQ:
                    return new BinaryExpresssion(BinaryExpressionType.Equal, Create((CommonTree)ast.GetChild(0)), Create((CommonTree)ast.GetChild(1)));

                case ExpressionParser.NE:
                    return new BinaryExpresssion(BinaryExpressionType.NotEqual, Create((CommonTree)ast.GetChild(0)), Create((CommonTree)ast.GetChild(1)));

                case ExpressionParser.AND:
                    return new BinaryExpresssion(BinaryExpressionType.And, Create((CommonTree)ast.GetChild(0)), Create((CommonTree)ast.GetChild(1)));

                case ExpressionParser.OR:
                    return new BinaryExpresssion(BinaryExpressionType.Or, Create((CommonTree)ast.GetChild(0)), Create((CommonTree)ast.GetChild(1)));

                case ExpressionParser.FUNCTION:
                    // A function node carries its name in its own text and has one child per
                    // argument; a call with no arguments yields an empty array.
                    LogicalExpression[] parameters = new LogicalExpression[ast.ChildCount];
                    for (int i = 0; i < ast.ChildCount; i++)
                        parameters[i] = (Create((CommonTree)ast.GetChild(i)));

                    return new Function(ast.Text, parameters);

                case ExpressionParser.PARAM:
                    // A parameter node does not hold the name in its own text; the name comes from
                    // the text of its first child.
                    string parameter = ((CommonTree)ast.GetChild(0)).Text;
                    return new Parameter(parameter);

                default:
                    // Any other token type produces null, which becomes the result, or the operand
                    // of the parent node.
                    return null;
            }
        }

        private const char BS = '\\';

        /// <summary>
        /// Unescapes a string token whose first and last characters are the delimiting quotes: each
        /// backslash sequence is replaced in place, then both delimiters are dropped. For the token
        /// 'a\\b', the escaped backslash becomes one backslash and the result is a\b.
        /// </summary>
        private static string extractString(string text)
        {
            StringBuilder builder = new StringBuilder(text);

            // The scan starts after the opening quote.
            int i = 1;
            int pos = -1;
            // Each pass searches the current text again, because earlier replacements have
            // shortened it.
            while ((pos = builder.ToString().IndexOf(BS, i)) != -1)
            {
                char c = builder[pos + 1];
                switch (c)
                {
                    case 'u':
                        string high = ""+ builder[pos + 4]+ builder[pos + 5];
                        string low = ""+ builder[pos + 2] + builder[pos + 3];
                        char c2 = System.Text.Encoding.Unicode.GetChars(new byte[] { System.Convert.ToByte(high, 16), System.Convert.ToByte(low, 16) })[0];
                        // The six characters of the sequence collapse into the single decoded
                        // character.
                        builder.Remove(pos, 6).Insert(pos, c2);
                        break;
                    case 'n':
                        builder.Remove(pos, 2).Insert(pos, '\n');
                        break;
                    case 'r':
                        builder.Remove(pos, 2).Insert(pos, '\r');
                        break;
                    case 't':
                        builder.Remove(pos, 2).Insert(pos, '\t');
                        break;
                    case '\'':
                        builder.Remove(pos, 2).Insert(pos, '\'');
                        break;
                    case '\\':
                        builder.Remove(pos, 2).Insert(pos, '\\');
                        break;
                    default:
                        // Any other escaped character rejects the whole literal.
                        throw new ApplicationException("Unvalid escape sequence: " + BS + c);
                }
                // Resuming one past the inserted character keeps a backslash produced by \\ from
                // being read as the start of another escape.
                i = pos + 1;
            }

            // The quotes are stripped last, after all escapes are resolved, so the scan above can
            // rely on the opening quote sitting at index 0.
            builder.Remove(0, 1);
            builder.Remove(builder.Length - 1, 1);

            return builder.ToString();
        }

        /// <summary>
        /// In this base implementation, the static type of this selects the
        /// Visit(LogicalExpression) overload, so a node type that needs its own overload has to
        /// override Accept.
        /// </summary>
        public virtual void Accept(LogicalExpressionVisitor visitor)
        {
            visitor.Visit(this);
        }

		/// <summary>
		/// Protected, so only derived node types can be instantiated; the tree itself is built
		/// through Create.
		/// </summary>
		protected LogicalExpression()
		{
			
		}
    }
}

using System;
using System.Globalization;
using Evaluant.Calculator.Domain;

namespace Evaluant.Calculator
{
    /// <summary>
    /// Computes the value of a tree into Result: integers (int), reals (double), strings, booleans,
    /// dates, and parameters through the owner's EvaluateParameter event. An operation on values of
    /// the wrong type, or a function call (no function is known), throws an ExpressionException.
    /// </summary>
    public class EvaluationVisitor : LogicalExpressionVisitor
    {
        private readonly Expression _owner;

        public EvaluationVisitor(Expression owner)
        {
            _owner = owner;
        }

        public object Result { get; set; }

        private object Evaluate(LogicalExpression expression)
        {
            expression.Accept(this);
            return Result;
        }

        public override void Visit(LogicalExpression expression)
        {
            throw Error("Unknown expression: " + expression);
        }

        public override void Visit(BinaryExpresssion expression)
        {
            object left = Evaluate(expression.LeftExpression);

            // and/or evaluate their right side only when it decides the result.
            if (expression.Type == BinaryExpressionType.And)
            {
                Result = ToBoolean(left) && ToBoolean(Evaluate(expression.RightExpression));
                return;
            }
            if (expression.Type == BinaryExpressionType.Or)
            {
                Result = ToBoolean(left) || ToBoolean(Evaluate(expression.RightExpression));
                return;
            }

            object right = Evaluate(expression.RightExpression);
            switch (expression.Type)
            {
                case BinaryExpressionType.Equal:
                    Result = AreEqual(left, right);
                    break;
                case BinaryExpressionType.NotEqual:
                    Result = !AreEqual(left, right);
                    break;
                case BinaryExpressionType.Lesser:
                    Result = Compare(left, right) < 0;
                    break;
                case BinaryExpressionType.LesserOrEqual:
                    Result = Compare(left, right) <= 0;
                    break;
                case BinaryExpressionType.Greater:
                    Result = Compare(left, right) > 0;
                    break;
                case BinaryExpressionType.GreaterOrEqual:
                    Result = Compare(left, right) >= 0;
                    break;
                case BinaryExpressionType.Plus:
                    // A string on either side makes + a concatenation.
                    if (left is string || right is string)
                        Result = Convert.ToString(left, CultureInfo.InvariantCulture) + Convert.ToString(right, CultureInfo.InvariantCulture);
                    else
                        Result = Arithmetic(expression.Type, left, right);
                    break;
                default:
                    Result = Arithmetic(expression.Type, left, right);
                    break;
            }
        }

        /// <summary>
        /// Two integers give an integer, except / and ^ which, like any real operand, give a double.
        /// </summary>
        private object Arithmetic(BinaryExpressionType type, object left, object right)
        {
            if (left is int && right is int && type != BinaryExpressionType.Div && type != BinaryExpressionType.Pow)
            {
                int a = (int)left, b = (int)right;
                switch (type)
                {
                    case BinaryExpressionType.Minus: return a - b;
                    case BinaryExpressionType.Plus: return a + b;
                    case BinaryExpressionType.Times: return a * b;
                    case BinaryExpressionType.Modulo: return a % b;
                }
            }
            double x = ToNumber(left), y = ToNumber(right);
            switch (type)
            {
                case BinaryExpressionType.Minus: return x - y;
                case BinaryExpressionType.Plus: return x + y;
                case BinaryExpressionType.Times: return x * y;
                case BinaryExpressionType.Div: return x / y;
                case BinaryExpressionType.Modulo: return x % y;
                case BinaryExpressionType.Pow: return Math.Pow(x, y);
            }
            throw Error("Unknown operator: " + type);
        }

        public override void Visit(UnaryExpression expression)
        {
            object value = Evaluate(expression.Expression);
            if (expression.Type == UnaryExpressionType.Not)
                Result = !ToBoolean(value);
            else if (value is int)
                Result = -(int)value;
            else
                Result = -ToNumber(value);
        }

        public override void Visit(Value expression)
        {
            string text = expression.Text;
            switch (expression.Type)
            {
                case Domain.ValueType.Integer:
                    Result = int.Parse(text, NumberStyles.Integer, CultureInfo.InvariantCulture);
                    break;
                case Domain.ValueType.Float:
                    Result = double.Parse(text, NumberStyles.Float, CultureInfo.InvariantCulture);
                    break;
                case Domain.ValueType.Boolean:
                    Result = text == "true";
                    break;
                case Domain.ValueType.DateTime:
                    // The text keeps its # delimiters.
                    Result = DateTime.Parse(text.Substring(1, text.Length - 2), CultureInfo.InvariantCulture);
                    break;
                default:
                    Result = text;
                    break;
            }
        }

        public override void Visit(Function function)
        {
            throw Error("Unknown function: " + function.Name);
        }

        public override void Visit(Parameter parameter)
        {
            ParameterArgs args = new ParameterArgs();
            _owner.OnEvaluateParameter(parameter.Name, args);
            Result = args.Result;
        }

        private static bool IsNumber(object value)
        {
            return value is int || value is long || value is double || value is float || value is decimal;
        }

        private double ToNumber(object value)
        {
            if (!IsNumber(value))
                throw Error("A number is expected instead of '" + value + "'");
            return Convert.ToDouble(value, CultureInfo.InvariantCulture);
        }

        private bool ToBoolean(object value)
        {
            if (!(value is bool))
                throw Error("A boolean is expected instead of '" + value + "'");
            return (bool)value;
        }

        /// <summary>
        /// Numbers are equal by value; anything else only to a value of its own type (strings
        /// exactly, case included). A null parameter equals only null.
        /// </summary>
        private static bool AreEqual(object left, object right)
        {
            if (left == null || right == null)
                return left == right;
            if (IsNumber(left) && IsNumber(right))
                return Convert.ToDouble(left, CultureInfo.InvariantCulture) == Convert.ToDouble(right, CultureInfo.InvariantCulture);
            return left.Equals(right);
        }

        /// <summary>
        /// Orders two numbers, two strings (ordinal) or two dates.
        /// </summary>
        private int Compare(object left, object right)
        {
            if (IsNumber(left) && IsNumber(right))
                return Convert.ToDouble(left, CultureInfo.InvariantCulture).CompareTo(Convert.ToDouble(right, CultureInfo.InvariantCulture));
            if (left is string && right is string)
                return string.CompareOrdinal((string)left, (string)right);
            if (left is DateTime && right is DateTime)
                return ((DateTime)left).CompareTo((DateTime)right);
            throw Error("Cannot compare '" + left + "' and '" + right + "'");
        }

        private ExpressionException Error(string message)
        {
            return new ExpressionException(ErrorLevel.Error, message, _owner.ToString());
        }
    }
}

using System;
using Evaluant.Calculator;
using Xunit;

public class ExpressionTests
{
    static object Evaluate(string text)
    {
        var expression = new Expression(text);
        expression.EvaluateParameter += (name, args) =>
        {
            if (name == "Category") args.Result = "Sales";
            if (name == "count") args.Result = 3;
            if (name == "IsTrue") args.Result = 1;
        };
        return expression.Evaluate();
    }

    [Theory]
    [InlineData("1 + 2 * 3", 7)]
    [InlineData("(1 + 2) * 3", 9)]
    [InlineData("10 - 4 - 3", 3)]
    [InlineData("2 * 7 % 4", 2)]
    [InlineData("-2 ^ 2", -4.0)]
    [InlineData("2 ^ 3 ^ 2", 64.0)]
    [InlineData("1 + 2 = 3", true)]
    [InlineData("not 1 = 2", true)]
    [InlineData("! (1 < 2)", false)]
    [InlineData("true or false and false", true)]
    [InlineData("(true or false) and false", false)]
    public void Precedence(string text, object expected)
    {
        Assert.Equal(expected, Evaluate(text));
    }

    [Theory]
    [InlineData("7 / 2", 3.5)]
    [InlineData("7 % 3", 1)]
    [InlineData("1.5e1 + .5", 15.5)]
    [InlineData("-[count]", -3)]
    [InlineData("'n' + 1", "n1")]
    [InlineData("True && FALSE", false)]
    [InlineData("'True' + [IsTrue]", "True1")]
    [InlineData("#2024-01-02 08:00# > #2024-01-02#", true)]
    public void Types(string text, object expected)
    {
        Assert.Equal(expected, Evaluate(text));
    }

    [Theory]
    [InlineData("2 >= 2.0", true)]
    [InlineData("3 == 3", true)]
    [InlineData("1 <> 1", false)]
    [InlineData("1 != 2", true)]
    [InlineData("'abc' < 'abd'", true)]
    [InlineData("'Sales' = 'sales'", false)]
    [InlineData("1 = '1'", false)]
    public void Comparisons(string text, object expected)
    {
        Assert.Equal(expected, Evaluate(text));
    }

    [Theory]
    [InlineData(@"'l\'eau'", "l'eau")]
    [InlineData(@"'a\tb\nc\r'", "a\tb\nc\r")]
    [InlineData(@"'\u00e9t\u00E9'", "été")]
    [InlineData(@"'c:\\new'", @"c:\new")]
    public void StringsWithEscapes(string text, string expected)
    {
        Assert.Equal(expected, Evaluate(text));
    }

    [Theory]
    [InlineData("[Category] = 'Sales'", true)]
    [InlineData("[category] = 'Sales'", false)]
    [InlineData("[Contact] = 'Sales'", false)]
    [InlineData("[Contact] != 'Sales'", true)]
    [InlineData("[count] * 2 > 5", true)]
    public void ParametersComeFromTheHandlersAndStayNullWithout(string text, object expected)
    {
        Assert.Equal(expected, Evaluate(text));
    }

    [Theory]
    [InlineData("1 2")]
    [InlineData("1 $ 2")]
    [InlineData("1 +")]
    [InlineData("(1")]
    [InlineData("[a")]
    [InlineData("'open")]
    [InlineData(@"'a\qb'")]
    [InlineData("1 = = 2")]
    public void ParseErrorsThrow(string text)
    {
        Assert.Throws<ExpressionParserException>(() => new Expression(text));
    }

    [Theory]
    [InlineData("'a' * 2")]
    [InlineData("1 and true")]
    [InlineData("'a' < 1")]
    [InlineData("max(1, 2)")]
    public void EvaluationErrorsThrow(string text)
    {
        Assert.Throws<ExpressionException>(() => Evaluate(text));
    }
}

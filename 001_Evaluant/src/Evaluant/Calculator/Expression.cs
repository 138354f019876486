/*
 * Parses an expression string once and evaluates it on demand. The constructor lowercases boolean
 * words, runs the ANTLR lexer and parser, and converts the resulting tree into domain nodes. Any
 * failure while parsing surfaces as ExpressionParserException carrying the normalized text.
 * Evaluation reuses a single visitor and clears its Result before each run, and parameter values
 * come from subscribers of the EvaluateParameter event.
 */
using System;
using System.Text.RegularExpressions;
using Antlr.Runtime;
using Antlr.Runtime.Tree;
using Evaluant.Calculator.Domain;

namespace Evaluant.Calculator
{
    public class Expression
    {
        public Expression(string expression)
        {
            // Normalization happens before lexing, so the grammar needs only lowercase literals.
            // Only whole words outside strings, dates and [names] change: 'True' and Trueblood stay.
            expression = Normalize(expression);

            ICharStream input = new ANTLRStringStream(expression);
            ExpressionLexer lex = new ExpressionLexer(input);
            CommonTokenStream tokens = new CommonTokenStream(lex);
            ExpressionParser parser = new ExpressionParser(tokens);
            try
            {
                // Any exception thrown during parsing is rewrapped together with the normalized
                // expression text.
                parser.mainExpression();
            }
            catch (Exception e)
            {
                throw new ExpressionParserException(e.Message, expression);
            }

            CommonTree ast = parser.Tree;
            this._expression = LogicalExpression.Create(ast);
            this._evaluationVisitor = new EvaluationVisitor(this);
            this._expressionString = expression;
        }
        public override string ToString()
        {
            return this._expressionString;
        }

        public Object Evaluate()
        {
            // Evaluate and Accept share this visitor, so Result is cleared first; if a run leaves
            // Result unset, the call returns null rather than a stale value.
            _evaluationVisitor.Result = null;
            _expression.Accept(_evaluationVisitor);
            return _evaluationVisitor.Result;
        }
         
        /// <summary>
        /// Evaluates the given node tree instead of the parsed one, reusing the same visitor and
        /// the same Result reset.
        /// </summary>
        public Object Accept(LogicalExpression expression)
        {
            _evaluationVisitor.Result = null;
            expression.Accept(_evaluationVisitor);
            return _evaluationVisitor.Result;
        }

        /// <summary>
        /// The first three regex alternatives match single-quoted strings with escapes, #date#
        /// literals and [names], and return them unchanged; because they consume that text, a
        /// boolean word inside them is never rewritten. Only group 2, a whole-word boolean in one
        /// of the listed casings, is lowercased: True and [True] becomes true and [True], while
        /// tRUE is left as it is.
        /// </summary>
        private string Normalize(string expression)
        {
            // Cas 2 - n1 Case Insensitive
            expression = Regex.Replace(expression, @"'(\\.|[^'\\])*'|#[^#]*#|\[[^\]]*\]|\b(TRUE|true|True|FALSE|false|False)\b", m => m.Groups[2].Success ? m.Value.ToLowerInvariant() : m.Value);
            return expression;
        }

        public event EvaluateParameterHandler EvaluateParameter;
        //a method to ensure that the event has no null value.
        internal void OnEvaluateParameter(string name, ParameterArgs args)
        {
            // With no subscriber, the call does nothing and args.Result keeps whatever the caller
            // set.
            if (EvaluateParameter != null)
            {
                EvaluateParameter(name, args);
            }
        }
        
        private string _expressionString;
        private EvaluationVisitor _evaluationVisitor;
        private LogicalExpression _expression;
    }
}

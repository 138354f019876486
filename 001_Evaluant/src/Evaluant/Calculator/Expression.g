// Grammar of the expressions read by Expression. The build turns it into ExpressionLexer and
// ExpressionParser (antlr3, CSharp3 target); LogicalExpression.Create switches on the token names.
// Lowest to highest precedence: or, and, not, = != , < <= > >=, + -, * / %, unary -, ^.
grammar Expression;

options
{
    language = CSharp3;
    output = AST;
    ASTLabelType = CommonTree;
}

tokens
{
    NEG;
    PARAM;
    FUNCTION;
    TIMES = '*';
    DIV = '/';
    MOD = '%';
    POW = '^';
    PLUSS = '+';
    MINUS = '-';
    LT = '<';
    LE = '<=';
    GT = '>';
    GE = '>=';
}

@lexer::namespace { Evaluant.Calculator }
@parser::namespace { Evaluant.Calculator }

@lexer::members
{
    // Any lexing error stops the parse, so Expression reports it as an ExpressionParserException.
    public override void ReportError(RecognitionException e)
    {
        throw new System.InvalidOperationException(GetErrorHeader(e) + " " + GetErrorMessage(e, TokenNames), e);
    }
}

@parser::members
{
    // Tree of the last mainExpression call.
    public CommonTree Tree;

    // No silent recovery: any parsing error stops the parse.
    public override void ReportError(RecognitionException e)
    {
        throw new System.InvalidOperationException(GetErrorHeader(e) + " " + GetErrorMessage(e, TokenNames), e);
    }
}

public mainExpression
@after { Tree = $mainExpression.tree; }
    : orExpression EOF!
    ;

orExpression
    : andExpression (OR^ andExpression)*
    ;

andExpression
    : notExpression (AND^ notExpression)*
    ;

notExpression
    : NOT^ notExpression
    | equalityExpression
    ;

equalityExpression
    : relationalExpression ((EQ^ | NE^) relationalExpression)*
    ;

relationalExpression
    : additiveExpression ((LT^ | LE^ | GT^ | GE^) additiveExpression)*
    ;

additiveExpression
    : multiplicativeExpression ((PLUSS^ | MINUS^) multiplicativeExpression)*
    ;

multiplicativeExpression
    : unaryExpression ((TIMES^ | DIV^ | MOD^) unaryExpression)*
    ;

unaryExpression
    : MINUS unaryExpression -> ^(NEG unaryExpression)
    | powerExpression
    ;

powerExpression
    : primaryExpression (POW^ primaryExpression)*
    ;

primaryExpression
    : '('! orExpression ')'!
    | value
    ;

value
    : INTEGER
    | REAL
    | STRING
    | DATETIME
    | BOOLEAN
    | parameter
    | function
    ;

parameter
    : '[' ID ']' -> ^(PARAM ID)
    ;

function
    : ID '(' (orExpression (',' orExpression)*)? ')' -> ^(FUNCTION[$ID] orExpression*)
    ;

BOOLEAN : 'true' | 'false' ;
AND : 'and' | '&&' ;
OR : 'or' | '||' ;
NOT : 'not' | '!' ;
EQ : '=' | '==' ;
NE : '!=' | '<>' ;

ID : ('a'..'z' | 'A'..'Z' | '_') ('a'..'z' | 'A'..'Z' | '_' | '0'..'9')* ;

INTEGER : DIGIT+ ;
REAL : DIGIT* '.' DIGIT+ EXPONENT? | DIGIT+ EXPONENT ;

// The text keeps its quotes; LogicalExpression resolves the escapes it accepts.
STRING : '\'' (ESCAPE | ~('\\' | '\''))* '\'' ;

// A date between # signs, e.g. #2024-01-31# or #2024-01-31 12:30#.
DATETIME : '#' (~'#')* '#' ;

WS : (' ' | '\t' | '\r' | '\n')+ { Skip(); } ;

fragment DIGIT : '0'..'9' ;
fragment EXPONENT : ('e' | 'E') ('+' | '-')? DIGIT+ ;
fragment HEX : '0'..'9' | 'a'..'f' | 'A'..'F' ;
fragment ESCAPE : '\\' ('n' | 'r' | 't' | '\'' | '\\' | 'u' HEX HEX HEX HEX) ;

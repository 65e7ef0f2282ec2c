// Stand-in for the host IDE: its Structured Text scanner and expression parser, as the DocExport
// plug-in and the stand-in's compile (Compiler.cs) use them.
using System;
using System.Collections.Generic;
using System.Linq;
using PELTELOR.ElreVia.Core.LanguageModel;

namespace PELTELOR.ElreVia.LanguageModelManager
{
    /// <summary>
    /// A token of the scanner: its kind, where it stands in the text and, for keywords and
    /// operators, its Operator.
    /// </summary>
    internal sealed class Token : IToken
    {
        public Token(TokenType type, int nOffset, int nLength, Operator op)
        {
            Type = type;
            SourceOffset = nOffset;
            Length = nLength;
            Operator = op;
        }

        public TokenType Type { get; }

        public int SourceOffset { get; }

        public int Length { get; }

        public Operator Operator { get; }
    }

    /// <summary>
    /// Splits Structured Text into tokens. Comments, whitespace, pragmas and line ends are
    /// returned only when the constructor asks for them.
    /// </summary>
    public class Scanner : IScanner
    {
        private static readonly Dictionary<string, Operator> s_keywords = new Dictionary<string, Operator>(StringComparer.OrdinalIgnoreCase)
        {
            { "FUNCTION_BLOCK", Operator.FunctionBlock }, { "PROGRAM", Operator.Program }, { "FUNCTION", Operator.Function },
            { "METHOD", Operator.Method }, { "PROPERTY", Operator.Property }, { "INTERFACE", Operator.Interface },
            { "TYPE", Operator.Type }, { "STRUCT", Operator.Struct }, { "UNION", Operator.Union },
            { "EXTENDS", Operator.Extends }, { "IMPLEMENTS", Operator.Implements },
            { "END_FUNCTION", Operator.EndFunction }, { "END_FUNCTION_BLOCK", Operator.EndFunctionBlock },
            { "END_PROGRAM", Operator.EndProgram }, { "END_METHOD", Operator.EndMethod }, { "END_PROPERTY", Operator.EndProperty },
            { "END_INTERFACE", Operator.EndInterface }, { "END_TYPE", Operator.EndType }, { "END_STRUCT", Operator.EndStruct },
            { "END_UNION", Operator.EndUnion }, { "FINAL", Operator.Final }, { "ABSTRACT", Operator.Abstract },
            { "PUBLIC", Operator.Public }, { "INTERNAL", Operator.Internal }, { "PROTECTED", Operator.Protected },
            { "PRIVATE", Operator.Private }, { "VAR", Operator.Var }, { "VAR_INPUT", Operator.VarInput },
            { "VAR_OUTPUT", Operator.VarOutput }, { "VAR_IN_OUT", Operator.VarInOut }, { "VAR_TEMP", Operator.VarTemp },
            { "VAR_STAT", Operator.VarStat }, { "VAR_GLOBAL", Operator.VarGlobal }, { "VAR_EXTERNAL", Operator.VarExternal },
            { "VAR_ACCESS", Operator.VarAccess }, { "VAR_CONFIG", Operator.VarConfig }, { "VAR_GENERIC", Operator.VarGeneric },
            { "END_VAR", Operator.EndVar }, { "CONSTANT", Operator.Constant }, { "RETAIN", Operator.Retain },
            { "PERSISTENT", Operator.Persistent }, { "AT", Operator.At }, { "ARRAY", Operator.Array }, { "OF", Operator.Of },
            { "POINTER", Operator.Pointer }, { "REFERENCE", Operator.Reference }, { "TO", Operator.To },
        };

        /// <summary>
        /// Operators and punctuation, the longer ones first so that ":=" wins over ":".
        /// </summary>
        private static readonly KeyValuePair<string, Operator>[] s_operators =
        {
            new KeyValuePair<string, Operator>(":=", Operator.Assign), new KeyValuePair<string, Operator>("=>", Operator.OutputAssign),
            new KeyValuePair<string, Operator>("..", Operator.Range), new KeyValuePair<string, Operator>("<>", Operator.NotEqual),
            new KeyValuePair<string, Operator>("<=", Operator.LessEqual), new KeyValuePair<string, Operator>(">=", Operator.GreaterEqual),
            new KeyValuePair<string, Operator>(":", Operator.Colon), new KeyValuePair<string, Operator>(";", Operator.Semicolon),
            new KeyValuePair<string, Operator>(",", Operator.Comma), new KeyValuePair<string, Operator>(".", Operator.Dot),
            new KeyValuePair<string, Operator>("(", Operator.Parenthesis), new KeyValuePair<string, Operator>(")", Operator.ParenthesisClose),
            new KeyValuePair<string, Operator>("[", Operator.Bracket), new KeyValuePair<string, Operator>("]", Operator.BracketClose),
            new KeyValuePair<string, Operator>("+", Operator.Plus), new KeyValuePair<string, Operator>("-", Operator.Minus),
            new KeyValuePair<string, Operator>("*", Operator.Multiply), new KeyValuePair<string, Operator>("/", Operator.Divide),
            new KeyValuePair<string, Operator>("=", Operator.Equal), new KeyValuePair<string, Operator>("<", Operator.Less),
            new KeyValuePair<string, Operator>(">", Operator.Greater), new KeyValuePair<string, Operator>("#", Operator.Hash),
            new KeyValuePair<string, Operator>("^", Operator.Caret), new KeyValuePair<string, Operator>("&", Operator.Ampersand),
        };

        /// <summary>
        /// Prefixes of typed literals whose value may hold '-' and ':' (dates and times of day).
        /// </summary>
        private static readonly HashSet<string> s_datePrefixes = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            "D", "DATE", "LDATE", "DT", "DATE_AND_TIME", "LDT", "LDATE_AND_TIME", "TOD", "TIME_OF_DAY", "LTOD", "LTIME_OF_DAY",
        };

        private readonly bool _bComments;
        private readonly bool _bWhitespace;
        private readonly bool _bPragmas;
        private readonly bool _bLineEnds;
        private int _nPos;

        public Scanner(string stText, bool bComments, bool bWhitespace, bool bPragmas, bool bLineEnds)
        {
            Text = stText ?? string.Empty;
            _bComments = bComments;
            _bWhitespace = bWhitespace;
            _bPragmas = bPragmas;
            _bLineEnds = bLineEnds;
        }

        /// <summary>
        /// The scanned text.
        /// </summary>
        public string Text { get; }

        public TokenType GetNext(out IToken token)
        {
            while (true)
            {
                Token next = Scan();
                _nPos = next.SourceOffset + next.Length;
                bool bSkip = next.Type == TokenType.CommentPascal || next.Type == TokenType.CommentDoc ? !_bComments
                    : next.Type == TokenType.Whitespace ? !_bWhitespace
                    : next.Type == TokenType.Pragma ? !_bPragmas
                    : next.Type == TokenType.NewLine && !_bLineEnds;
                if (!bSkip)
                {
                    token = next;
                    return next.Type;
                }
            }
        }

        public Operator GetOperator(IToken token)
        {
            return token is Token t ? t.Operator : Operator.None;
        }

        public string GetTokenText(IToken token)
        {
            return token is Token t ? Text.Substring(t.SourceOffset, t.Length) : string.Empty;
        }

        /// <summary>
        /// The line (from 1) on which the given offset of the text stands.
        /// </summary>
        public int GetLine(int nOffset)
        {
            int nLine = 1;
            for (int i = 0; i < nOffset && i < Text.Length; i++)
            {
                if (Text[i] == '\n' || (Text[i] == '\r' && (i + 1 >= Text.Length || Text[i + 1] != '\n')))
                    nLine++;
            }
            return nLine;
        }

        /// <summary>
        /// Reads the token that starts at the current position.
        /// </summary>
        private Token Scan()
        {
            int nStart = _nPos;
            if (nStart >= Text.Length)
                return new Token(TokenType.End, Text.Length, 0, Operator.None);
            char c = Text[nStart];
            if (c == '\r' || c == '\n')
                return Make(TokenType.NewLine, nStart, c == '\r' && At(nStart + 1) == '\n' ? 2 : 1);
            if (char.IsWhiteSpace(c))
                return Make(TokenType.Whitespace, nStart, While(nStart, ch => ch != '\r' && ch != '\n' && char.IsWhiteSpace(ch)) - nStart);
            if (c == '(' && At(nStart + 1) == '*')
            {
                int nEnd = Text.IndexOf("*)", nStart + 2, StringComparison.Ordinal);
                return Make(TokenType.CommentPascal, nStart, (nEnd < 0 ? Text.Length : nEnd + 2) - nStart);
            }
            if (c == '/' && At(nStart + 1) == '/')
            {
                TokenType type = At(nStart + 2) == '/' ? TokenType.CommentDoc : TokenType.CommentPascal;
                return Make(type, nStart, While(nStart, ch => ch != '\r' && ch != '\n') - nStart);
            }
            if (c == '{')
            {
                int nEnd = Text.IndexOf('}', nStart);
                return Make(TokenType.Pragma, nStart, (nEnd < 0 ? Text.Length : nEnd + 1) - nStart);
            }
            if (c == '\'' || c == '"')
                return Make(TokenType.Literal, nStart, ScanString(nStart) - nStart);
            if (c == '%' && char.IsLetter(At(nStart + 1)))
            {
                int nEnd = ScanValue(nStart + 1, false, false);
                return Make(TokenType.Literal, nStart, (At(nEnd) == '*' ? nEnd + 1 : nEnd) - nStart);
            }
            if (char.IsDigit(c))
            {
                int nEnd = While(nStart, ch => char.IsDigit(ch) || ch == '_');
                if (At(nEnd) == '#')
                    nEnd = While(nEnd + 1, ch => char.IsLetterOrDigit(ch) || ch == '_');
                else
                    nEnd = ScanValue(nEnd, false, true);
                return Make(TokenType.Literal, nStart, nEnd - nStart);
            }
            if (char.IsLetter(c) || c == '_')
            {
                int nEnd = While(nStart, ch => char.IsLetterOrDigit(ch) || ch == '_');
                string stWord = Text.Substring(nStart, nEnd - nStart);
                if (s_keywords.TryGetValue(stWord, out Operator keyword))
                    return new Token(TokenType.Keyword, nStart, nEnd - nStart, keyword);
                if (At(nEnd) != '#')
                    return Make(TokenType.Identifier, nStart, nEnd - nStart);
                // A typed literal such as INT#5, T#1s, DT#2020-01-01-12:00:00 or E#Member.
                nEnd++;
                if (At(nEnd) == '\'' || At(nEnd) == '"')
                    nEnd = ScanString(nEnd);
                else
                    nEnd = ScanValue(At(nEnd) == '-' || At(nEnd) == '+' ? nEnd + 1 : nEnd, s_datePrefixes.Contains(stWord), true);
                return Make(TokenType.Literal, nStart, nEnd - nStart);
            }
            foreach (KeyValuePair<string, Operator> op in s_operators)
            {
                if (string.CompareOrdinal(Text, nStart, op.Key, 0, op.Key.Length) == 0)
                    return new Token(TokenType.Keyword, nStart, op.Key.Length, op.Value);
            }
            return Make(TokenType.Keyword, nStart, 1);
        }

        private static Token Make(TokenType type, int nStart, int nLength)
        {
            return new Token(type, nStart, nLength, Operator.None);
        }

        private char At(int nIndex)
        {
            return nIndex < Text.Length ? Text[nIndex] : '\0';
        }

        private int While(int nIndex, Func<char, bool> accept)
        {
            while (nIndex < Text.Length && accept(Text[nIndex]))
                nIndex++;
            return nIndex;
        }

        /// <summary>
        /// The end of a string literal that starts with its quote at nStart; '$' escapes the next
        /// character. An unclosed string ends at the line end.
        /// </summary>
        private int ScanString(int nStart)
        {
            char quote = Text[nStart];
            int i = nStart + 1;
            while (i < Text.Length && Text[i] != quote && Text[i] != '\r' && Text[i] != '\n')
                i += Text[i] == '$' ? 2 : 1;
            return Math.Min(Text.Length, i < Text.Length && Text[i] == quote ? i + 1 : i);
        }

        /// <summary>
        /// The end of a literal's value: letters, digits and '_', a '.' only before a letter or
        /// digit (so that ".." stays a range), the sign of an exponent, and for dates '-' and ':'.
        /// </summary>
        private int ScanValue(int nIndex, bool bDate, bool bExponent)
        {
            while (nIndex < Text.Length)
            {
                char c = Text[nIndex];
                bool bAccept = char.IsLetterOrDigit(c) || c == '_'
                    || (c == '.' && char.IsLetterOrDigit(At(nIndex + 1)))
                    || (bDate && (c == '-' || c == ':'))
                    || (bExponent && (c == '-' || c == '+') && nIndex >= 2 && (Text[nIndex - 1] == 'E' || Text[nIndex - 1] == 'e')
                        && char.IsDigit(Text[nIndex - 2]) && char.IsDigit(At(nIndex + 1)));
                if (!bAccept)
                    break;
                nIndex++;
            }
            return nIndex;
        }
    }

    /// <summary>
    /// The kinds of expressions that the Parser reads.
    /// </summary>
    public enum ExpressionKind
    {
        Literal,
        Name,
        Access,
        SystemScope,
        Unary,
        Binary,
        Parenthesis,
        Dereference,
        Call,
        Index,
        Repetition,
        ArrayInitialiser,
        StructInitialiser,
    }

    /// <summary>
    /// An expression read by the Parser. ToString gives its text as written in the source.
    /// </summary>
    public class Expression : IExpression
    {
        private readonly string _stText;

        public Expression(string stSource, int nStart, int nEnd, ExpressionKind kind)
        {
            _stText = stSource.Substring(nStart, nEnd - nStart).Trim();
            Start = nStart;
            End = nEnd;
            Kind = kind;
        }

        /// <summary>
        /// Offset of the expression's first character in the source.
        /// </summary>
        public int Start { get; }

        /// <summary>
        /// Offset just after the expression's last character in the source.
        /// </summary>
        public int End { get; }

        public ExpressionKind Kind { get; }

        public override string ToString()
        {
            return _stText;
        }
    }

    /// <summary>
    /// A qualified access "Left.Right"; "A.B.C" is (A.B).C.
    /// </summary>
    public class CompoAccessExpression : Expression, ICompoAccessExpression
    {
        public CompoAccessExpression(string stSource, Expression left, Expression right)
            : base(stSource, left.Start, right.End, ExpressionKind.Access)
        {
            Left = left;
            Right = right;
        }

        public IExpression Left { get; }

        public IExpression Right { get; }
    }

    /// <summary>
    /// "__SYSTEM.X": Base is the expression after "__SYSTEM.".
    /// </summary>
    public class SystemScopeExpression : Expression, ISystemScopeExpression
    {
        public SystemScopeExpression(string stSource, int nStart, Expression baseExpression)
            : base(stSource, nStart, baseExpression.End, ExpressionKind.SystemScope)
        {
            Base = baseExpression;
        }

        public IExpression Base { get; }
    }

    /// <summary>
    /// A direct address such as %IX0.0; ToString gives it as written.
    /// </summary>
    public class DirectVariable : IDirectVariable
    {
        private readonly string _stAddress;

        public DirectVariable(string stAddress)
        {
            _stAddress = stAddress;
        }

        public override string ToString()
        {
            return _stAddress;
        }
    }

    /// <summary>
    /// Reads expressions from the tokens of a Scanner. Over a token list and a position it reads
    /// in the middle of a token stream: ParseExpression or ParseName read one expression from
    /// Position on, skipping comments, pragmas and whitespace, and stop before the first token
    /// that cannot continue it (such as ',' ';' ')' ']' '..' ':=' or a keyword); Position is then
    /// the index just after its last token. Errors throw CompileException ("line n: ...").
    /// </summary>
    public class Parser : IParser2
    {
        /// <summary>
        /// Binary operators by precedence, the weakest first.
        /// </summary>
        private static readonly string[][] s_binaryLevels =
        {
            new[] { "OR" }, new[] { "XOR" }, new[] { "AND", "&" }, new[] { "=", "<>" }, new[] { "<", ">", "<=", ">=" },
            new[] { "+", "-" }, new[] { "*", "/", "MOD" },
        };

        private readonly Scanner _scanner;
        private readonly IList<IToken> _tokens;

        /// <summary>
        /// Reads the tokens that the scanner has left; the scanner must be a Scanner.
        /// </summary>
        public Parser(IScanner scanner)
            : this(scanner, ReadAll(scanner), 0)
        {
        }

        /// <summary>
        /// Reads from tokens[nPosition] on; the tokens are the scanner's.
        /// </summary>
        public Parser(IScanner scanner, IList<IToken> tokens, int nPosition)
        {
            _scanner = scanner as Scanner ?? throw new ArgumentException("The parser reads the tokens of a Scanner.", nameof(scanner));
            _tokens = tokens;
            Position = nPosition;
        }

        /// <summary>
        /// Index in the token list of the next token to read.
        /// </summary>
        public int Position { get; private set; }

        public IExpression ParseExpression()
        {
            return ParseBinary(0);
        }

        /// <summary>
        /// Reads a name: "A", "A.B.C" or "__SYSTEM.A".
        /// </summary>
        public IExpression ParseName()
        {
            return ReadName();
        }

        private static List<IToken> ReadAll(IScanner scanner)
        {
            var tokens = new List<IToken>();
            while (scanner.GetNext(out IToken token) != TokenType.End)
                tokens.Add(token);
            return tokens;
        }

        private Expression ReadName()
        {
            IToken first = Next();
            if (first.Type != TokenType.Identifier)
                throw Error(first, "a name");
            if (IsSystem(first))
            {
                Next();
                return new SystemScopeExpression(_scanner.Text, first.SourceOffset, ReadName());
            }
            Expression name = Single(first, ExpressionKind.Name);
            while (Is(Peek(0), Operator.Dot) && Peek(1).Type == TokenType.Identifier)
            {
                Next();
                name = new CompoAccessExpression(_scanner.Text, name, Single(Next(), ExpressionKind.Name));
            }
            return name;
        }

        private Expression ParseBinary(int nLevel)
        {
            if (nLevel == s_binaryLevels.Length)
                return ParseUnary();
            Expression left = ParseBinary(nLevel + 1);
            while (true)
            {
                IToken op = Peek(0);
                string stOp = _scanner.GetTokenText(op).ToUpperInvariant();
                if (!(op.Type == TokenType.Identifier || _scanner.GetOperator(op) != Operator.None) || !s_binaryLevels[nLevel].Contains(stOp))
                    return left;
                Next();
                Expression right = ParseBinary(nLevel + 1);
                left = new Expression(_scanner.Text, left.Start, right.End, ExpressionKind.Binary);
            }
        }

        private Expression ParseUnary()
        {
            IToken op = Peek(0);
            if (Is(op, Operator.Minus) || Is(op, Operator.Plus) || (op.Type == TokenType.Identifier && _scanner.GetTokenText(op).Equals("NOT", StringComparison.OrdinalIgnoreCase)))
            {
                Next();
                Expression operand = ParseUnary();
                return new Expression(_scanner.Text, op.SourceOffset, operand.End, ExpressionKind.Unary);
            }
            return ParsePostfix(ParsePrimary());
        }

        private Expression ParsePrimary()
        {
            IToken first = Next();
            if (first.Type == TokenType.Literal)
                return Single(first, ExpressionKind.Literal);
            if (first.Type == TokenType.Identifier)
            {
                if (!IsSystem(first))
                    return Single(first, ExpressionKind.Name);
                Next();
                return new SystemScopeExpression(_scanner.Text, first.SourceOffset, ParsePostfix(ParsePrimary()));
            }
            if (Is(first, Operator.Bracket))
                return List(first, null, ExpressionKind.ArrayInitialiser, Operator.BracketClose, false);
            if (Is(first, Operator.Parenthesis))
            {
                if (Peek(0).Type == TokenType.Identifier && Is(Peek(1), Operator.Assign))
                    return List(first, null, ExpressionKind.StructInitialiser, Operator.ParenthesisClose, true);
                Expression inner = ParseBinary(0);
                IToken close = Expect(Operator.ParenthesisClose, "')'");
                return new Expression(_scanner.Text, first.SourceOffset, close.SourceOffset + 1, ExpressionKind.Parenthesis);
            }
            throw Error(first, "an expression");
        }

        private Expression ParsePostfix(Expression expression)
        {
            while (true)
            {
                IToken next = Peek(0);
                if (Is(next, Operator.Dot) && (Peek(1).Type == TokenType.Identifier || Peek(1).Type == TokenType.Literal))
                {
                    Next();
                    IToken right = Next();
                    expression = new CompoAccessExpression(_scanner.Text, expression,
                        Single(right, right.Type == TokenType.Literal ? ExpressionKind.Literal : ExpressionKind.Name));
                }
                else if (Is(next, Operator.Parenthesis))
                {
                    // "3(0)" in an array initialiser repeats 0 three times.
                    ExpressionKind kind = expression.Kind == ExpressionKind.Literal ? ExpressionKind.Repetition : ExpressionKind.Call;
                    expression = List(Next(), expression, kind, Operator.ParenthesisClose, kind == ExpressionKind.Call);
                }
                else if (Is(next, Operator.Bracket))
                {
                    expression = List(Next(), expression, ExpressionKind.Index, Operator.BracketClose, false);
                }
                else if (Is(next, Operator.Caret))
                {
                    Next();
                    expression = new Expression(_scanner.Text, expression.Start, next.SourceOffset + 1, ExpressionKind.Dereference);
                }
                else
                {
                    return expression;
                }
            }
        }

        /// <summary>
        /// Reads the items of a list up to its closing token; the opening token is read. With
        /// bAssignments an item may be "name := value" or "name => value".
        /// </summary>
        private Expression List(IToken open, Expression head, ExpressionKind kind, Operator close, bool bAssignments)
        {
            IToken end = Peek(0);
            while (!Is(end, close))
            {
                IToken first = Peek(0);
                if (bAssignments && first.Type == TokenType.Identifier && (Is(Peek(1), Operator.Assign) || Is(Peek(1), Operator.OutputAssign)))
                {
                    // "name :=" or "name =>" before the value
                    Next();
                    Next();
                }
                ParseBinary(0);
                end = Peek(0);
                if (Is(end, Operator.Comma))
                    Next();
                else if (!Is(end, close))
                    throw Error(end, "',' or '" + (close == Operator.BracketClose ? "]" : ")") + "'");
            }
            Next();
            int nStart = head != null ? head.Start : open.SourceOffset;
            return new Expression(_scanner.Text, nStart, end.SourceOffset + 1, kind);
        }

        private Expression Single(IToken token, ExpressionKind kind)
        {
            return new Expression(_scanner.Text, token.SourceOffset, token.SourceOffset + _scanner.GetTokenText(token).Length, kind);
        }

        private bool IsSystem(IToken token)
        {
            return _scanner.GetTokenText(token).Equals("__SYSTEM", StringComparison.OrdinalIgnoreCase) && Is(Peek(0), Operator.Dot);
        }

        private bool Is(IToken token, Operator op)
        {
            return token.Type == TokenType.Keyword && _scanner.GetOperator(token) == op;
        }

        private static bool IsTrivia(IToken token)
        {
            return token.Type >= TokenType.CommentPascal;
        }

        /// <summary>
        /// Index of the n-th token ahead that is no comment, pragma or whitespace (the End token
        /// and what follows the list count as the end).
        /// </summary>
        private int PeekIndex(int nAhead)
        {
            for (int i = Position; i < _tokens.Count; i++)
            {
                if (!IsTrivia(_tokens[i]) && (_tokens[i].Type == TokenType.End || nAhead-- == 0))
                    return i;
            }
            return _tokens.Count;
        }

        private IToken Peek(int nAhead)
        {
            int i = PeekIndex(nAhead);
            return i < _tokens.Count ? _tokens[i] : new Token(TokenType.End, _scanner.Text.Length, 0, Operator.None);
        }

        private IToken Next()
        {
            IToken token = Peek(0);
            if (token.Type != TokenType.End)
                Position = PeekIndex(0) + 1;
            return token;
        }

        private IToken Expect(Operator op, string stWhat)
        {
            IToken token = Next();
            if (!Is(token, op))
                throw Error(token, stWhat);
            return token;
        }

        private CompileException Error(IToken found, string stExpected)
        {
            string stFound = found.Type == TokenType.End ? "the end of the text" : "'" + _scanner.GetTokenText(found) + "'";
            return new CompileException("line " + _scanner.GetLine(found.SourceOffset) + ": expected " + stExpected + ", found " + stFound);
        }
    }
}

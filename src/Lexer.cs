using System;
using System.Globalization;
using System.Text;

namespace LitJson
{
    /// <summary>
    /// Splits JSON text into tokens. It runs as a state machine: each state is a step that reads
    /// the current character through the FsmContext and names the state that runs next, until a
    /// step completes a token.
    /// </summary>
    internal class Lexer
    {
        /// <summary>
        /// The token of a string; the punctuation tokens are their own characters.
        /// </summary>
        public const char StringToken = '"';
        /// <summary>
        /// The token of a number, true, false or null.
        /// </summary>
        public const char ValueToken = 'v';
        public const char EndToken = '\0';

        private delegate void StateHandler(FsmContext ctx);

        private const int StartState = 0;
        private const int StringState = 1;
        private const int EscapeState = 2;
        private const int UnicodeState = 3;
        private const int LiteralState = 4;
        private const int DigitState = 5;
        private const int DigitsState = 6;
        private const int PointState = 7;
        private const int ExponentMarkState = 8;
        private const int ExponentSignState = 9;
        private const int NumberEndState = 10;

        private static readonly StateHandler[] steps =
        {
            Start, InString, Escape, Unicode, Literal, Digit, Digits, Point, ExponentMark, ExponentSign,
            NumberEnd
        };

        private readonly FsmContext context;
        private readonly string text;
        private readonly StringBuilder buffer = new StringBuilder();
        private int index;
        private string literal;
        private int unicode;
        private int hexDigits;

        /// <summary>
        /// The last token read: a punctuation character, StringToken, ValueToken or EndToken.
        /// </summary>
        public char Token;
        /// <summary>
        /// The string, long, double or bool of the last string or value token; null for null.
        /// </summary>
        public object Value;
        /// <summary>
        /// Where the last token starts in the text.
        /// </summary>
        public int Position;

        public Lexer(string text)
        {
            this.text = text;
            context = new FsmContext();
            context.L = this;
        }

        /// <summary>
        /// Reads the next token, skipping white space, and returns it.
        /// </summary>
        public char NextToken()
        {
            context.Return = false;
            context.NextState = StartState;
            while (!context.Return)
            {
                steps[context.NextState](context);
            }
            return Token;
        }

        /// <summary>
        /// Makes the exception for malformed text, saying what is wrong and where.
        /// </summary>
        public FormatException Error(string what, int position)
        {
            return new FormatException(string.Format("Malformed JSON at position {0}{1}: {2}", position,
                position >= text.Length ? " (the end of the text)" : "", what));
        }

        // The current character, or -1 at the end of the text.
        private int Current
        {
            get { return index < text.Length ? text[index] : -1; }
        }

        private static bool IsDigit(int c)
        {
            return c >= '0' && c <= '9';
        }

        private void Take()
        {
            buffer.Append(text[index++]);
        }

        private void Emit(char token, object value)
        {
            Token = token;
            Value = value;
            context.Return = true;
        }

        private static void Start(FsmContext ctx)
        {
            Lexer lexer = ctx.L;
            int c = lexer.Current;
            lexer.Position = lexer.index;
            lexer.buffer.Length = 0;
            if (c == ' ' || c == '\t' || c == '\n' || c == '\r')
                lexer.index++;
            else if (c == -1)
                lexer.Emit(EndToken, null);
            else if ("{}[]:,".IndexOf((char)c) >= 0)
            {
                lexer.index++;
                lexer.Emit((char)c, null);
            }
            else if (c == '"')
            {
                lexer.index++;
                ctx.NextState = StringState;
            }
            else if (c == '-' || IsDigit(c))
            {
                if (c == '-') lexer.Take();
                ctx.StateStack = PointState;
                ctx.NextState = DigitState;
            }
            else if (c == 't' || c == 'f' || c == 'n')
            {
                lexer.literal = c == 't' ? "true" : c == 'f' ? "false" : "null";
                ctx.NextState = LiteralState;
            }
            else
                throw lexer.Error("unexpected character '" + (char)c + "'", lexer.index);
        }

        private static void InString(FsmContext ctx)
        {
            Lexer lexer = ctx.L;
            int c = lexer.Current;
            if (c == '"')
            {
                lexer.index++;
                lexer.Emit(StringToken, lexer.buffer.ToString());
            }
            else if (c == '\\')
            {
                lexer.index++;
                ctx.StateStack = StringState;
                ctx.NextState = EscapeState;
            }
            else if (c == -1)
                throw lexer.Error("unclosed string", lexer.index);
            else if (c < ' ')
                throw lexer.Error("control character in a string", lexer.index);
            else
                lexer.Take();
        }

        private static void Escape(FsmContext ctx)
        {
            Lexer lexer = ctx.L;
            int c = lexer.Current;
            int escape = "\"\\/bfnrt".IndexOf((char)c);
            if (c == 'u')
            {
                lexer.index++;
                lexer.unicode = 0;
                lexer.hexDigits = 0;
                ctx.NextState = UnicodeState;
            }
            else if (escape >= 0)
            {
                lexer.index++;
                lexer.buffer.Append("\"\\/\b\f\n\r\t"[escape]);
                ctx.NextState = ctx.StateStack;
            }
            else
                throw lexer.Error("bad escape", lexer.index - 1);
        }

        // One of the four hex digits of a \u escape.
        private static void Unicode(FsmContext ctx)
        {
            Lexer lexer = ctx.L;
            int digit = "0123456789abcdef".IndexOf(char.ToLowerInvariant((char)lexer.Current));
            if (digit < 0)
                throw lexer.Error("bad \\u escape", lexer.index);
            lexer.index++;
            lexer.unicode = lexer.unicode * 16 + digit;
            if (++lexer.hexDigits == 4)
            {
                lexer.buffer.Append((char)lexer.unicode);
                ctx.NextState = ctx.StateStack;
            }
        }

        private static void Literal(FsmContext ctx)
        {
            Lexer lexer = ctx.L;
            if (lexer.buffer.Length == lexer.literal.Length)
                lexer.Emit(ValueToken, lexer.literal == "null" ? null : (object)(lexer.literal == "true"));
            else if (lexer.Current == lexer.literal[lexer.buffer.Length])
                lexer.Take();
            else
                throw lexer.Error("bad literal, expected " + lexer.literal, lexer.Position);
        }

        // The one digit that must come after a sign, a point or an exponent mark, or first in the
        // number; the digits that follow run until StateStack.
        private static void Digit(FsmContext ctx)
        {
            Lexer lexer = ctx.L;
            int c = lexer.Current;
            if (!IsDigit(c))
                throw lexer.Error("digit expected in a number", lexer.index);
            lexer.Take();
            // An integer part that starts with 0 has no more digits.
            ctx.NextState = c == '0' && ctx.StateStack == PointState ? PointState : DigitsState;
        }

        private static void Digits(FsmContext ctx)
        {
            Lexer lexer = ctx.L;
            if (IsDigit(lexer.Current))
                lexer.Take();
            else
                ctx.NextState = ctx.StateStack;
        }

        private static void Point(FsmContext ctx)
        {
            Lexer lexer = ctx.L;
            if (lexer.Current == '.')
            {
                lexer.Take();
                ctx.StateStack = ExponentMarkState;
                ctx.NextState = DigitState;
            }
            else
                ctx.NextState = ExponentMarkState;
        }

        private static void ExponentMark(FsmContext ctx)
        {
            Lexer lexer = ctx.L;
            if (lexer.Current == 'e' || lexer.Current == 'E')
            {
                lexer.Take();
                ctx.NextState = ExponentSignState;
            }
            else
                ctx.NextState = NumberEndState;
        }

        private static void ExponentSign(FsmContext ctx)
        {
            Lexer lexer = ctx.L;
            if (lexer.Current == '+' || lexer.Current == '-')
                lexer.Take();
            ctx.StateStack = NumberEndState;
            ctx.NextState = DigitState;
        }

        // An integral number is kept exactly as a long, any other as a double.
        private static void NumberEnd(FsmContext ctx)
        {
            Lexer lexer = ctx.L;
            string number = lexer.buffer.ToString();
            long integral;
            if (long.TryParse(number, NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture, out integral))
                lexer.Emit(ValueToken, integral);
            else
                lexer.Emit(ValueToken, double.Parse(number, CultureInfo.InvariantCulture));
        }
    }
}

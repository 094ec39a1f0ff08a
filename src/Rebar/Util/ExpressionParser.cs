/*
 * Turns text into EvaluatorExpression trees by two routes that share the operator table,
 * MakeBinary, NameExpression and the Tokenize scanner. For infix text, Parse tokenizes, then a
 * Parser descends from ParseAssignment through the binary levels and ParseUnary to ParsePrimary,
 * and the result counts only if every token up to End was used. For RPN text, each
 * whitespace-separated word is classified on its own and pushed onto an operand stack, with a
 * parallel list holding variable names. ParseInfixToFunction wraps the infix tree in a closure.
 * Parser.ContainsRandomness is set by MakeFunction and reported back through the out parameter.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Rebar.Util {
    /// <summary>
    /// Builds evaluator trees from text. Infix, loosest binding first:
    ///   name = expr                     assignment into the context (right to left)
    ///   name ?? expr                    the variable if any scope has it, else expr
    ///   a || b, a &amp;&amp; b                short-circuit, giving 1 or 0
    ///   == !=, &lt; &lt;= &gt; &gt;=                comparisons, giving 1 or 0
    ///   + -, * / %                      arithmetic
    ///   -a, +a, !a                      sign and not
    ///   a ^ b                           power (right to left)
    ///   numbers, true/false, 'text' or "text", dotted.variable.names, f(a, b, ...),
    ///   @f(raw text, ...) whose arguments are passed as text, and (expr).
    /// RPN: words separated by spaces, operands first ("level 2 * 1 +"); a function word takes
    /// as many arguments as it has parameters, or N when written name:N; '=' and '??' take a
    /// variable name then a value.
    /// Unknown variables read 0; unknown functions, stray symbols and unbalanced text fail.
    /// </summary>
    public static class ExpressionParser {
        /// <summary>
        /// Both routes look operators up here by their text, and the RPN route also uses the keys
        /// to recognise operator words. Comparisons return 1.0 or 0.0 so they can feed arithmetic,
        /// e.g. "(a &gt; 2) * 10" gives 10 when a is 3. Division and remainder follow double rules,
        /// so "7 % 3" gives 1.
        /// </summary>
        private static readonly Dictionary<string, Func<double, double, double>> BinaryOperators = new Dictionary<string, Func<double, double, double>> {
            { "+", (a, b) => a + b },
            { "-", (a, b) => a - b },
            { "*", (a, b) => a * b },
            { "/", (a, b) => a / b },
            { "%", (a, b) => a % b },
            { "^", Math.Pow },
            { "<", (a, b) => a < b ? 1.0 : 0.0 },
            { "<=", (a, b) => a <= b ? 1.0 : 0.0 },
            { ">", (a, b) => a > b ? 1.0 : 0.0 },
            { ">=", (a, b) => a >= b ? 1.0 : 0.0 },
            { "==", (a, b) => a == b ? 1.0 : 0.0 },
            { "!=", (a, b) => a != b ? 1.0 : 0.0 },
        };

        /// <summary>
        /// The infix and RPN routes both build '!' from this. It gives 0.0 where IsNonZero holds
        /// for the operand and 1.0 otherwise.
        /// </summary>
        private static readonly Func<double, double> Not = a => a.IsNonZero() ? 0.0 : 1.0;

        // Binary operator levels of the infix grammar, loosest first; '^' is handled apart.
        private static readonly string[][] Levels = {
            new[] { "||" },
            new[] { "&&" },
            new[] { "==", "!=" },
            new[] { "<", "<=", ">", ">=" },
            new[] { "+", "-" },
            new[] { "*", "/", "%" },
        };

        /// <summary>
        /// Tokenize takes the first entry that matches at the current position, so every
        /// two-character symbol must come before its one-character prefix. With this order,
        /// "a&lt;=b" yields "&lt;=" rather than "&lt;" then "=". A character found in no entry,
        /// such as a lone '?' or '&amp;', makes tokenizing fail.
        /// </summary>
        private static readonly string[] Symbols = { "<=", ">=", "==", "!=", "&&", "||", "??", "+", "-", "*", "/", "%", "^", "!", "<", ">", "=", "(", ")", "," };

        /// <summary>
        /// Parses infix text into a function of the context. Bad text logs a warning and gives a
        /// function that returns 0. containsRandomness tells whether a random function is called.
        /// With condense, constant parts are folded once here (for functions kept and reused).
        /// </summary>
        public static EvaluatorFunc ParseInfixToFunction(string text, out bool containsRandomness, bool condense = false) {
            var expression = Parse(text, out containsRandomness);
            // On failure the caller still gets a usable function, one that returns 0 instead of
            // null.
            if (expression == null) {
                Log.W("Couldn't parse expression \"" + text + "\"");
                expression = new EvaluatorConstantExpression(0.0);
            } else if (condense) {
                expression = expression.Condense();
            }
            // The lambda captures this one tree, so every call of the returned function evaluates
            // the same nodes against the context it is given.
            return context => expression.GetValue(context);
        }

        /// <summary>
        /// Parses infix text into an expression tree, or null if the text is not a valid expression.
        /// </summary>
        public static EvaluatorExpression ParseInfixToExpression(string text) {
            bool containsRandomness;
            return Parse(text, out containsRandomness);
        }

        private static EvaluatorExpression Parse(string text, out bool containsRandomness) {
            containsRandomness = false;
            // Null text is treated like unparsable text.
            var tokens = text == null ? null : Tokenize(text);
            if (tokens == null) {
                return null;
            }
            var parser = new Parser(tokens);
            // Parsing starts at the loosest rule. Each rule returns as soon as the next token does
            // not fit, leaving that token unread.
            var expression = parser.ParseAssignment();
            containsRandomness = parser.ContainsRandomness;
            // Leftover tokens mean the text held more than one expression or a stray symbol. For
            // example, "1 2" parses "1", then finds a number where End should be, and gives null.
            return parser.Peek().Kind == TokenKind.End ? expression : null;
        }

        /// <summary>
        /// Parses RPN text into an expression tree, or null if the text is not a valid expression.
        /// </summary>
        public static EvaluatorExpression ParseRPNToExpression(string text) {
            if (text == null) {
                return null;
            }
            // This parser has no tokens. It is only used for MakeFunction and FixedArgumentCount,
            // which never read tokens.
            var parser = new Parser(null);
            var stack = new List<EvaluatorExpression>();
            // The variable name of each stack entry that is a plain variable, for '=' and '??'.
            var names = new List<string>();
            // Words are split on any whitespace, with empty entries dropped. As a result, a quoted
            // text or an @call must contain no whitespace to stay a single word.
            foreach (var word in text.Split((char[])null, StringSplitOptions.RemoveEmptyEntries)) {
                EvaluatorExpression expression;
                string name = null;
                double number;
                // -1 means the word had no ":N" suffix.
                int count = -1;
                // Numbers are tried first, so "-1" is read as a constant. A lone "-" fails to
                // parse as a number and falls through to the operator case.
                if (double.TryParse(word, NumberStyles.Float, CultureInfo.InvariantCulture, out number)) {
                    expression = new EvaluatorConstantExpression(number);
                } else if (BinaryOperators.ContainsKey(word) || word == "&&" || word == "||") {
                    if (stack.Count < 2) {
                        return null;
                    }
                    // The entry below the top is the left operand, so "10 2 -" builds 10 - 2.
                    expression = MakeBinary(word, stack[stack.Count - 2], stack[stack.Count - 1]);
                    Pop(stack, names, 2);
                } else if (word == "!") {
                    if (stack.Count < 1) {
                        return null;
                    }
                    expression = new EvaluatorUnaryExpression(Not, stack[stack.Count - 1]);
                    Pop(stack, names, 1);
                } else if (word == "=" || word == "??") {
                    // The left operand must have come from a bare name word. "x 5 =" assigns 5 to
                    // x, while "3 5 =" fails. Only the name is kept, and the variable node pushed
                    // for it is dropped.
                    if (stack.Count < 2 || names[names.Count - 2] == null) {
                        return null;
                    }
                    var target = names[names.Count - 2];
                    var value = stack[stack.Count - 1];
                    expression = word == "=" ? (EvaluatorExpression)new EvaluatorAssignmentExpression(target, value) : new EvaluatorNullCoalescingExpression(target, value);
                    Pop(stack, names, 2);
                } else {
                    // '@' words are never split on ':', because their raw arguments may contain
                    // one. For other words, the last colon separates the name from the count, so
                    // "max:3" gives the name "max" and a count of 3. A colon in the first position
                    // is not treated as a count separator.
                    var colon = word.StartsWith("@") ? -1 : word.LastIndexOf(':');
                    // A suffix that is not an integer, such as ":x", fails the whole parse.
                    if (colon > 0 && !int.TryParse(word.Substring(colon + 1), out count)) {
                        return null;
                    }
                    var tokens = Tokenize(colon > 0 ? word.Substring(0, colon) : word);
                    // Each RPN word must scan to exactly one token plus End. A word like "a+b"
                    // scans to four tokens and is rejected.
                    if (tokens == null || tokens.Count != 2) {
                        return null;
                    }
                    var token = tokens[0];
                    if (token.Kind == TokenKind.Text) {
                        expression = new EvaluatorStringExpression(token.Text);
                    } else if (token.Kind == TokenKind.AtCall) {
                        // An @call takes nothing from the stack, because its arguments come from
                        // its own text.
                        expression = parser.MakeFunction(token.Text, token.Args.Select(a => (EvaluatorExpression)new EvaluatorStringExpression(a)).ToArray());
                    } else if (token.Kind == TokenKind.Name && EvaluatorFunctions.HasFunction(token.Text)) {
                        if (count < 0) {
                            count = parser.FixedArgumentCount(token.Text);
                        }
                        if (stack.Count < count) {
                            return null;
                        }
                        // The top count entries are passed in push order. A two-parameter function
                        // word after "1 2" receives (1, 2).
                        expression = parser.MakeFunction(token.Text, stack.Skip(stack.Count - count).ToArray());
                        Pop(stack, names, count);
                    } else if (token.Kind == TokenKind.Name && count < 0) {
                        expression = NameExpression(token.Text);
                        // Recording the name lets a later '=' or '??' use this entry as its
                        // target.
                        name = token.Text;
                    } else {
                        return null;
                    }
                }
                // MakeFunction returns null for an unknown function or for surplus arguments.
                if (expression == null) {
                    return null;
                }
                stack.Add(expression);
                names.Add(name);
            }
            // Exactly one value must remain. Empty text leaves none, and "1 2" leaves two, so both
            // give null.
            return stack.Count == 1 ? stack[0] : null;
        }

        private static void Pop(List<EvaluatorExpression> stack, List<string> names, int count) {
            // The stack and names lists always shrink together, which keeps their indexes aligned.
            stack.RemoveRange(stack.Count - count, count);
            names.RemoveRange(names.Count - count, count);
        }

        /// <summary>
        /// '&amp;&amp;' and '||' get dedicated nodes because an operator-table entry receives both
        /// operands already evaluated. Any other op must be a key of BinaryOperators.
        /// </summary>
        private static EvaluatorExpression MakeBinary(string op, EvaluatorExpression a, EvaluatorExpression b) {
            if (op == "&&") {
                return new ShortCircuitAndExpression(a, b);
            } else if (op == "||") {
                return new ShortCircuitOrExpression(a, b);
            }
            return new EvaluatorBinaryExpression(BinaryOperators[op], a, b);
        }

        // A bare name: true/false (any case, as catalog booleans print) or a variable.
        private static EvaluatorExpression NameExpression(string name) {
            // The match ignores case, so "TRUE" and "False" become constants, and no variable with
            // those names in any case can be read.
            if (string.Equals(name, "true", StringComparison.OrdinalIgnoreCase)) {
                return new EvaluatorConstantExpression(1.0);
            } else if (string.Equals(name, "false", StringComparison.OrdinalIgnoreCase)) {
                return new EvaluatorConstantExpression(0.0);
            }
            return new EvaluatorVariableExpression(name);
        }

        /// <summary>
        /// The End token marks the end of the input. Peek returns it for any position past the last
        /// real token.
        /// </summary>
        private enum TokenKind { Number, Name, AtCall, Text, Symbol, End }

        /// <summary>
        /// Which fields a token fills depends on its Kind. Number tokens use Number, AtCall tokens
        /// use Text and Args, and Name, Text and Symbol tokens use Text.
        /// </summary>
        private class Token {
            public TokenKind Kind;
            public string Text;
            public double Number;
            public string[] Args;
        }

        private static bool IsNameStart(char c) {
            return char.IsLetter(c) || c == '_';
        }

        /// <summary>
        /// Dots count as name characters, so "a.b.c" is a single name. A digit cannot start a name,
        /// so "2x" scans as the number 2 followed by the name x.
        /// </summary>
        private static bool IsNameChar(char c) {
            return char.IsLetterOrDigit(c) || c == '_' || c == '.';
        }

        /// <summary>
        /// Splits text into tokens ending with an End token, or null on a character that starts
        /// no token, an unclosed quote or @call, or a malformed number.
        /// </summary>
        private static List<Token> Tokenize(string text) {
            var tokens = new List<Token>();
            var i = 0;
            for (;;) {
                while (i < text.Length && char.IsWhiteSpace(text[i])) {
                    i++;
                }
                if (i >= text.Length) {
                    break;
                }
                var c = text[i];
                var start = i;
                // A number may begin with '.' only when a digit follows, so ".5" is valid. A lone
                // "." falls through to the symbol case and fails.
                if (char.IsDigit(c) || (c == '.' && i + 1 < text.Length && char.IsDigit(text[i + 1]))) {
                    // Digits and dots are taken greedily, so "1.2.3" becomes one chunk that
                    // TryParse rejects, failing the tokenize.
                    while (i < text.Length && (char.IsDigit(text[i]) || text[i] == '.')) {
                        i++;
                    }
                    // The exponent is taken only if digits follow the 'e' and its optional sign.
                    // "1e-3" gives 0.001, while "2e" gives the number 2 followed by the name "e".
                    if (i < text.Length && (text[i] == 'e' || text[i] == 'E')) {
                        var j = i + 1;
                        if (j < text.Length && (text[j] == '+' || text[j] == '-')) {
                            j++;
                        }
                        if (j < text.Length && char.IsDigit(text[j])) {
                            i = j;
                            while (i < text.Length && char.IsDigit(text[i])) {
                                i++;
                            }
                        }
                    }
                    double number;
                    // Parsing uses the invariant culture, so '.' is always the decimal separator
                    // whatever the device locale. The chunk never carries a sign, so "-3" scans as
                    // a symbol then a number.
                    if (!double.TryParse(text.Substring(start, i - start), NumberStyles.Float, CultureInfo.InvariantCulture, out number)) {
                        return null;
                    }
                    tokens.Add(new Token { Kind = TokenKind.Number, Number = number });
                } else if (IsNameStart(c) || c == '@') {
                    i++;
                    while (i < text.Length && IsNameChar(text[i])) {
                        i++;
                    }
                    var name = text.Substring(start, i - start);
                    if (c != '@') {
                        tokens.Add(new Token { Kind = TokenKind.Name, Text = name });
                        continue;
                    }
                    // @name(raw, text): arguments run to the next ',' or ')', trimmed and unquoted.
                    while (i < text.Length && char.IsWhiteSpace(text[i])) {
                        i++;
                    }
                    // The argument list ends at the first ')' after '(', so a raw argument cannot
                    // contain ')', and quotes do not protect commas or ')'. Whitespace is allowed
                    // between the name and '('.
                    var close = i < text.Length && text[i] == '(' ? text.IndexOf(')', i) : -1;
                    // Length 1 means a bare "@" with no name after it.
                    if (name.Length == 1 || close < 0) {
                        return null;
                    }
                    var inner = text.Substring(i + 1, close - i - 1);
                    // "@f()" gives no arguments, and "@f( 'a' , b )" gives "a" and "b". A trailing
                    // comma adds an empty argument.
                    var args = inner.Trim().Length == 0 ? new string[0] : inner.Split(',').Select(a => Unquote(a.Trim())).ToArray();
                    // The token's Text keeps the leading '@', so the function lookup uses the name
                    // with the '@'.
                    tokens.Add(new Token { Kind = TokenKind.AtCall, Text = name, Args = args });
                    i = close + 1;
                } else if (c == '\'' || c == '"') {
                    // The literal runs to the next quote of the same kind, with no escapes. Text
                    // in single quotes may therefore contain double quotes, and the reverse.
                    var close = text.IndexOf(c, i + 1);
                    if (close < 0) {
                        return null;
                    }
                    tokens.Add(new Token { Kind = TokenKind.Text, Text = text.Substring(i + 1, close - i - 1) });
                    i = close + 1;
                } else {
                    var symbol = Symbols.FirstOrDefault(s => string.CompareOrdinal(text, i, s, 0, s.Length) == 0);
                    if (symbol == null) {
                        return null;
                    }
                    tokens.Add(new Token { Kind = TokenKind.Symbol, Text = symbol });
                    i += symbol.Length;
                }
            }
            // The End sentinel lets Peek clamp to it and lets Parse confirm that all input was
            // used.
            tokens.Add(new Token { Kind = TokenKind.End });
            return tokens;
        }

        private static string Unquote(string text) {
            // Only one matching pair of quotes at both ends is removed. Mismatched quotes, or a
            // single quote character on its own, leave the text unchanged.
            if (text.Length >= 2 && (text[0] == '\'' || text[0] == '"') && text[text.Length - 1] == text[0]) {
                return text.Substring(1, text.Length - 2);
            }
            return text;
        }

        /// <summary>
        /// Recursive descent over the tokens; every Parse method returns null on bad text.
        /// </summary>
        private class Parser {
            private readonly List<Token> tokens;
            private int position;
            /// <summary>
            /// This is set by MakeFunction as nodes are built, so it may already be true when the
            /// parse later fails.
            /// </summary>
            public bool ContainsRandomness;

            public Parser(List<Token> tokens) {
                this.tokens = tokens;
            }

            public Token Peek(int ahead = 0) {
                // Clamping means lookahead past the end returns End instead of throwing. This
                // relies on the token list never being empty.
                return tokens[Math.Min(position + ahead, tokens.Count - 1)];
            }

            private bool IsSymbol(string symbol, int ahead = 0) {
                var token = Peek(ahead);
                return token.Kind == TokenKind.Symbol && token.Text == symbol;
            }

            public EvaluatorExpression ParseAssignment() {
                // The rule looks two tokens ahead. "==" scans as its own symbol, so "a == b" is
                // never taken for an assignment. "(a) = 1" parses "(a)" and then fails on the
                // leftover '='.
                if (Peek().Kind == TokenKind.Name && IsSymbol("=", 1)) {
                    var name = Peek().Text;
                    position += 2;
                    var value = ParseAssignment();
                    return value == null ? null : new EvaluatorAssignmentExpression(name, value);
                }
                return ParseCoalescing();
            }

            private EvaluatorExpression ParseCoalescing() {
                if (Peek().Kind == TokenKind.Name && IsSymbol("??", 1)) {
                    var name = Peek().Text;
                    position += 2;
                    // The fallback recurses here, so "a ?? b ?? 1" chains. The fallback never
                    // reaches ParseAssignment, so "a ?? b = 1" fails on the leftover '=' unless it
                    // is written with parentheses.
                    var fallback = ParseCoalescing();
                    return fallback == null ? null : new EvaluatorNullCoalescingExpression(name, fallback);
                }
                return ParseBinary(0);
            }

            /// <summary>
            /// The level indexes Levels, and each level loops to stay left-associative. "8 - 3 - 2"
            /// gives (8 - 3) - 2 = 3, and "1 + 2 * 3" gives 7. A null right operand makes left
            /// null, which ends the loop and passes the failure up.
            /// </summary>
            private EvaluatorExpression ParseBinary(int level) {
                if (level == Levels.Length) {
                    return ParseUnary();
                }
                var left = ParseBinary(level + 1);
                while (left != null && Peek().Kind == TokenKind.Symbol && Levels[level].Contains(Peek().Text)) {
                    var op = Peek().Text;
                    position++;
                    var right = ParseBinary(level + 1);
                    left = right == null ? null : MakeBinary(op, left, right);
                }
                return left;
            }

            private EvaluatorExpression ParseUnary() {
                // A sign binds looser than '^', so "-2 ^ 2" negates 2 ^ 2 and gives -4. A unary
                // '+' adds no node.
                if (IsSymbol("-") || IsSymbol("+") || IsSymbol("!")) {
                    var op = Peek().Text;
                    position++;
                    var arg = ParseUnary();
                    if (arg == null || op == "+") {
                        return arg;
                    }
                    return op == "-" ? EvaluatorSignExpression.WithSign(arg, -1) : new EvaluatorUnaryExpression(Not, arg);
                }
                var value = ParsePrimary();
                if (value != null && IsSymbol("^")) {
                    position++;
                    // The exponent is parsed as a unary, so "2 ^ -1" is valid, and "2 ^ 3 ^ 2"
                    // gives 2 ^ 9 = 512.
                    var exponent = ParseUnary();
                    return exponent == null ? null : MakeBinary("^", value, exponent);
                }
                return value;
            }

            private EvaluatorExpression ParsePrimary() {
                var token = Peek();
                // The position advances before the switch, so each case starts past its token.
                // Running off the end is harmless because Peek clamps to End.
                position++;
                switch (token.Kind) {
                case TokenKind.Number:
                    return new EvaluatorConstantExpression(token.Number);
                case TokenKind.Text:
                    return new EvaluatorStringExpression(token.Text);
                case TokenKind.AtCall:
                    return MakeFunction(token.Text, token.Args.Select(a => (EvaluatorExpression)new EvaluatorStringExpression(a)).ToArray());
                case TokenKind.Name:
                    if (!IsSymbol("(")) {
                        return NameExpression(token.Text);
                    }
                    position++;
                    var args = new List<EvaluatorExpression>();
                    if (!IsSymbol(")")) {
                        for (;;) {
                            // Each argument is a full expression, assignments included. A trailing
                            // comma, as in "f(1,)", meets ')' where an expression should start and
                            // fails.
                            var arg = ParseAssignment();
                            if (arg == null) {
                                return null;
                            }
                            args.Add(arg);
                            if (!IsSymbol(",")) {
                                break;
                            }
                            position++;
                        }
                    }
                    if (!IsSymbol(")")) {
                        return null;
                    }
                    position++;
                    return MakeFunction(token.Text, args.ToArray());
                case TokenKind.Symbol:
                    if (token.Text != "(") {
                        return null;
                    }
                    // Parentheses restart at the loosest rule, so "(a = 2) + 1" is valid.
                    var inner = ParseAssignment();
                    if (inner == null || !IsSymbol(")")) {
                        return null;
                    }
                    position++;
                    return inner;
                }
                // End is one of the tokens that reach this and give null.
                return null;
            }

            /// <summary>
            /// The parameter count of a registered function, less the context and any varargs.
            /// </summary>
            public int FixedArgumentCount(string name) {
                bool constant, isRandom;
                // This reads the parameters of the registered delegate's method, so callers must
                // pass a registered name. A method taking (EvaluatorVariables, double, double)
                // counts as 2.
                var parameters = EvaluatorFunctions.GetFunction(name, out constant, out isRandom).Method.GetParameters();
                return parameters.Count(p => p.ParameterType != typeof(EvaluatorVariables) && p.ParameterType != typeof(double[]));
            }

            /// <summary>
            /// Null for an unknown function or surplus arguments to one without varargs (which the
            /// fixed-arity nodes cannot take); other mismatches give the 0.0 node that
            /// CreateFunctionExpression makes.
            /// </summary>
            public EvaluatorExpression MakeFunction(string name, EvaluatorExpression[] args) {
                bool constant, isRandom;
                var function = EvaluatorFunctions.GetFunction(name, out constant, out isRandom);
                if (function == null) {
                    return null;
                }
                var parameters = function.Method.GetParameters();
                var varargs = parameters.Any(p => p.ParameterType == typeof(double[]));
                // For @calls, the argument count is the number of raw texts, so an @call with more
                // texts than fixed parameters also fails here.
                if (!varargs && args.Length > FixedArgumentCount(name)) {
                    return null;
                }
                // Randomness is recorded only for function nodes that are actually built.
                ContainsRandomness |= isRandom;
                return EvaluatorFunctionExpression.CreateFunctionExpression(function, true, constant, args);
            }
        }
    }
}

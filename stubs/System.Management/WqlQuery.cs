// Stand-in for Windows WMI (System.Management), used when not on Windows:
// parses the WQL the stand-in evaluates: SELECT * FROM Class [WHERE Prop = 'value' [AND Prop2 = 'value2' ...]].
using System.Collections.Generic;
using System.Text;

namespace System.Management
{
    internal class WqlQuery
    {
        public string ClassName { get; private set; }

        /// <summary>
        /// Equality tests, all of which an instance must pass (property name, value).
        /// </summary>
        public List<KeyValuePair<string, string>> Conditions { get; } = new List<KeyValuePair<string, string>>();

        private enum TokenKind
        {
            Word,
            Text,
            Symbol,
        }

        private struct Token
        {
            public TokenKind Kind;
            public string Value;
        }

        public static WqlQuery Parse(string queryString)
        {
            List<Token> tokens = Tokenize(queryString ?? string.Empty);
            int position = 0;
            WqlQuery query = new WqlQuery();

            ExpectWord(tokens, ref position, "select");
            if (position < tokens.Count && tokens[position].Kind == TokenKind.Word)
            {
                throw new ManagementException("Not supported: this WMI stand-in answers SELECT * only");
            }
            ExpectSymbol(tokens, ref position, "*");
            ExpectWord(tokens, ref position, "from");
            query.ClassName = ExpectName(tokens, ref position);

            if (position < tokens.Count)
            {
                ExpectWord(tokens, ref position, "where");
                while (true)
                {
                    string property = ExpectName(tokens, ref position);
                    ExpectSymbol(tokens, ref position, "=");
                    if (position >= tokens.Count || tokens[position].Kind == TokenKind.Symbol)
                    {
                        throw InvalidQuery();
                    }
                    query.Conditions.Add(new KeyValuePair<string, string>(property, tokens[position++].Value));

                    if (position == tokens.Count)
                    {
                        break;
                    }
                    ExpectWord(tokens, ref position, "and");
                }
            }

            return query;
        }

        private static ManagementException InvalidQuery()
        {
            return new ManagementException("Invalid query");
        }

        private static void ExpectWord(List<Token> tokens, ref int position, string word)
        {
            if (position >= tokens.Count || tokens[position].Kind != TokenKind.Word
                || !string.Equals(tokens[position].Value, word, StringComparison.OrdinalIgnoreCase))
            {
                throw InvalidQuery();
            }
            position++;
        }

        private static void ExpectSymbol(List<Token> tokens, ref int position, string symbol)
        {
            if (position >= tokens.Count || tokens[position].Kind != TokenKind.Symbol || tokens[position].Value != symbol)
            {
                throw InvalidQuery();
            }
            position++;
        }

        private static string ExpectName(List<Token> tokens, ref int position)
        {
            if (position >= tokens.Count || tokens[position].Kind != TokenKind.Word)
            {
                throw InvalidQuery();
            }
            string name = tokens[position].Value;
            if (!(char.IsLetter(name[0]) || name[0] == '_'))
            {
                throw InvalidQuery();
            }
            foreach (char c in name)
            {
                if (!(char.IsLetterOrDigit(c) || c == '_'))
                {
                    throw InvalidQuery();
                }
            }
            position++;
            return name;
        }

        /// <summary>
        /// Splits the query into words, quoted texts ('...' or "..." with backslash escapes) and the symbols * = ,
        /// </summary>
        private static List<Token> Tokenize(string text)
        {
            List<Token> tokens = new List<Token>();
            int i = 0;
            while (i < text.Length)
            {
                char c = text[i];
                if (char.IsWhiteSpace(c))
                {
                    i++;
                }
                else if (c == '*' || c == '=' || c == ',')
                {
                    tokens.Add(new Token { Kind = TokenKind.Symbol, Value = c.ToString() });
                    i++;
                }
                else if (c == '\'' || c == '"')
                {
                    StringBuilder value = new StringBuilder();
                    i++;
                    while (true)
                    {
                        if (i >= text.Length)
                        {
                            throw InvalidQuery();
                        }
                        if (text[i] == c)
                        {
                            i++;
                            break;
                        }
                        if (text[i] == '\\')
                        {
                            i++;
                            if (i >= text.Length)
                            {
                                throw InvalidQuery();
                            }
                        }
                        value.Append(text[i]);
                        i++;
                    }
                    tokens.Add(new Token { Kind = TokenKind.Text, Value = value.ToString() });
                }
                else
                {
                    int start = i;
                    while (i < text.Length && !char.IsWhiteSpace(text[i]) && "*=,'\"".IndexOf(text[i]) < 0)
                    {
                        i++;
                    }
                    tokens.Add(new Token { Kind = TokenKind.Word, Value = text.Substring(start, i - start) });
                }
            }
            return tokens;
        }
    }
}

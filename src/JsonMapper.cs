/*
 * Parses JSON text into a JsonData tree by recursive descent over the tokens from Lexer. ToObject
 * reads one value and then requires the end token. ReadValue turns a string or value token into a
 * leaf, and a brace or bracket into an object or array node. ReadMember reads one key, colon and
 * value into an object. Each helper receives a token that has already been read and pulls any
 * further tokens itself.
 */
namespace LitJson
{
    /// <summary>
    /// Reads JSON text into a tree of JsonData.
    /// </summary>
    public class JsonMapper
    {
        /// <summary>
        /// Parses the whole text; a JSON null becomes a null entry. Malformed text throws a
        /// FormatException that says what is wrong and where.
        /// </summary>
        public static JsonData ToObject(string json)
        {
            Lexer lexer = new Lexer(json);
            JsonData data = ReadValue(lexer, lexer.NextToken());
            // Any token other than EndToken after the value is an error, as in "{} {}", so exactly
            // one top-level value is accepted.
            if (lexer.NextToken() != Lexer.EndToken)
                throw lexer.Error("text after the value", lexer.Position);
            return data;
        }

        private static JsonData ReadValue(Lexer lexer, char token)
        {
            if (token == Lexer.StringToken || token == Lexer.ValueToken)
                return lexer.Value == null ? null : new JsonData(lexer.Value);
            JsonData data = new JsonData();
            if (token == '{')
            {
                // The node becomes an object before any member is read, so "{}" gives a node with
                // IsObject true rather than a node with nothing set; EnsureArray does the same for
                // "[]".
                data.EnsureObject();
                if ((token = lexer.NextToken()) != '}')
                {
                    ReadMember(lexer, data, token);
                    while ((token = lexer.NextToken()) == ',')
                        ReadMember(lexer, data, lexer.NextToken());
                    if (token != '}')
                        throw lexer.Error("expected ',' or '}'", lexer.Position);
                }
            }
            else if (token == '[')
            {
                data.EnsureArray();
                if ((token = lexer.NextToken()) != ']')
                {
                    // A JSON null comes back as null, and Add stores it as a null element.
                    data.Add(ReadValue(lexer, token));
                    while ((token = lexer.NextToken()) == ',')
                        data.Add(ReadValue(lexer, lexer.NextToken()));
                    if (token != ']')
                        throw lexer.Error("expected ',' or ']'", lexer.Position);
                }
            }
            else
                throw lexer.Error("expected a value", lexer.Position);
            return data;
        }

        private static void ReadMember(Lexer lexer, JsonData data, char token)
        {
            if (token != Lexer.StringToken)
                throw lexer.Error("expected a key in quotes", lexer.Position);
            string key = (string)lexer.Value;
            if (lexer.NextToken() != ':')
                throw lexer.Error("expected ':'", lexer.Position);
            // Setting by key keeps a repeated key at its first position but takes the last value
            // given.
            data[key] = ReadValue(lexer, lexer.NextToken());
        }
    }
}

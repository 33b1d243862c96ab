/*
 * Decides which characters may appear in an HTTP token, using a 128-entry lookup table filled once
 * by the static constructor. IsValidToken reads that table for one character. IsValid and
 * ReplaceInvalidTokens apply it across a whole string, and both reject a null or empty string.
 */
using System.Text;


namespace Autodesk.Dorvanex.Net.Http
{
    public static class HttpCharacters
    {
        private static readonly bool[] _validTokenChars;

        static HttpCharacters()
        {
            _validTokenChars = new bool[128];
            // Only printable ASCII is allowed: the range stops before 0x7F (DEL) and starts after
            // 0x20 (space), so control characters stay false.
            for (int i = 0x21; i < 0x7F; i++)
            {
                _validTokenChars[i] = true;
            }

            // remove the separators: "(),/:;<=>?@[\]{}
            _validTokenChars['('] = false;
            _validTokenChars[')'] = false;
            _validTokenChars['<'] = false;
            _validTokenChars['>'] = false;
            _validTokenChars['@'] = false;
            _validTokenChars[','] = false;
            _validTokenChars[';'] = false;
            _validTokenChars[':'] = false;
            _validTokenChars['\\'] = false;
            _validTokenChars['"'] = false;
            _validTokenChars['/'] = false;
            _validTokenChars['['] = false;
            _validTokenChars[']'] = false;
            _validTokenChars['?'] = false;
            _validTokenChars['='] = false;
            _validTokenChars['{'] = false;
            _validTokenChars['}'] = false;
        }

        public static bool IsValidToken(char c)
        {
            // The range check comes first, so a character above 127 such as 'é' (233) returns
            // false instead of indexing past the table.
            return c <= 127 && _validTokenChars[c];
        }

        public static bool IsValid(string s)
        {
            if (string.IsNullOrEmpty(s))
            {
                throw Exceptions.Argument(nameof(s));
            }


            foreach (char c in s)
            {
                if (!IsValidToken(c))
                {
                    return false;
                }
            }

            return true;
        }

        public static string ReplaceInvalidTokens(string s, char newChar)
        {
            if (string.IsNullOrEmpty(s))
            {
                throw Exceptions.Argument(nameof(s));
            }

            // Checking the replacement keeps the result a valid token, so "a b" with '_' becomes
            // "a_b".
            if (!IsValidToken(newChar))
            {
                throw Exceptions.Argument(nameof(newChar));
            }

            var sb = new StringBuilder();

            foreach (char c in s)
            {
                if (!IsValidToken(c))
                {
                    sb.Append(newChar);
                }
                else
                {
                    sb.Append(c);
                }
            }

            return sb.ToString();
        }
    }
}

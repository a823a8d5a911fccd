/*
 * Splits a search string into lowercase tokens in the shape SearchTreeNode.ParseTokens reads.
 * GetTokens normalises '=' and the parentheses, pulls tokens one at a time from GetNext, and
 * inserts 'and' between adjacent terms. GetNext consumes tail from the front, and insideQuote
 * persists between calls while a quoted run is read. Unquoted tokens are wrapped in %, and quoted
 * ones are not, so a quoted phrase is not widened into a substring match.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Globalization;

namespace TelveVo.ModelDb
{
    internal class Tokenizer
    {
        string tail;
        char[] delims;
        char[] quotationChars;
        char[] wildcardChars;
        /// <summary>
        /// The constructor sets both flags true and nothing changes them, so every unquoted token
        /// gets % on both sides.
        /// </summary>
        bool startTokenWithWildcard;
        bool endTokenWithWildcard;
        bool insideQuote;

        internal static char sqlWildcardChar = '%';


        public Tokenizer(string str, char[] delims, char[] quotationChars, char[] wildcardChars)
        {
            tail = str;
            this.delims = delims;
            this.quotationChars = quotationChars;
            this.wildcardChars = wildcardChars;
            this.startTokenWithWildcard = true;
            this.endTokenWithWildcard = true;
        }


        public static List<string> GetTokens(string str, char[] delims, char[] quotationChars, char[] wildcardChars)
        {
            // Spaces around '=' are removed, so 'name = foo' stays one field=value token.
            // Parentheses are padded with spaces so they split off as their own tokens when space
            // is a delimiter.
            Regex r = new Regex(@"\s*=\s*");
            str = r.Replace(str, "=");

            str = str.Replace("(", " ( ").Replace(")", " ) ");
            Tokenizer tok = new Tokenizer(str, delims, quotationChars, wildcardChars);
            string nextToken = tok.GetNext();
            List<string> tokenList = new List<string>();

            while(nextToken != null)
            {
                tokenList.Add(nextToken);
                nextToken = tok.GetNext();
            }

            // Inserts an implicit 'and' between adjacent operands, comparing tokens with %
            // stripped. Example: %foo% %bar% becomes %foo% and %bar%, and ) followed by ( also
            // gets one. The loop reads Count on every pass, so the inserted token is visited next
            // and skipped as an operator.
            for (int i = 0; i < tokenList.Count - 1; i++)
            {
                string thisString = tokenList[i].Replace(sqlWildcardChar.ToString(), "");
                string nextString = tokenList[i + 1].Replace(sqlWildcardChar.ToString(), "");

                if (!thisString.Equals("and") && !thisString.Equals("or") &&
                   !thisString.Equals("(") &&  !nextString.Equals(")") &&
                   !nextString.Equals("and") && !nextString.Equals("or"))
                {
                    tokenList.Insert(i + 1, "and");
                }
            }

            return tokenList;
        }// GetTokens


        public string GetNext()
        {
            string nextToken = null;
            bool textInQuotes = false;

            if (tail != null)
            {
                tail = tail.TrimStart(delims);
            }

            if (tail != null && tail.Length > 0)
            {
                if (tail.IndexOfAny(quotationChars) == 0)
                {
                    insideQuote = true;
                }

                int delimInd = tail.IndexOfAny(delims);
                int quotInd = tail.IndexOfAny(quotationChars);
                string substr = tail.Substring(quotInd + 1);
                int quotInd2;

                // Make sure the second quotation char index is never -1.
                if (substr.Length > 0)
                {
                    // quotInd2 is one less than the index of the closing quote, and the search
                    // starts two characters past the opening quote. Example: in ab"c d" e the
                    // quotes sit at 2 and 6, so quotInd2 is 5 and the token taken below is ab"c
                    // d".
                    quotInd2 = tail.Substring(quotInd + 1).IndexOfAny(quotationChars, 1)
                               + quotInd;
                }
                else
                {
                    quotInd2 = -1;
                }
                if (!insideQuote)
                {
                    if (delimInd >= 0)
                    {
                        // A quote before the next delimiter switches to quoted mode and re-enters,
                        // so the token runs to the closing quote, even past delimiters.
                        if (quotInd >= 0 && quotInd < delimInd)
                        {
                            insideQuote = true;
                            nextToken = GetNext();

                        }
                        else
                        {
                            nextToken = tail.Substring(0, delimInd);
                            tail = tail.Substring(delimInd);
                        }
                    }
                    else
                    {
                        if (quotInd >= 0)
                        {
                            insideQuote = true;
                            nextToken = GetNext();
                        }
                        else
                        {
                            // The last token leaves tail null, so the next call returns null and
                            // the GetTokens loop ends.
                            nextToken = tail;
                            tail = null;
                        }
                        
                    }
                }
                else
                {
                    if(quotInd >= 0 && quotInd2 >= 0) 
                    {
                        
                        nextToken = tail.Substring(0, quotInd2+2);
                        tail = tail.Substring(quotInd2+2);
                        insideQuote = false;
                        textInQuotes = true;
                    }
                    else
                    {
                        // When quotInd2 is negative, such as a leading quote with no closing
                        // quote, the rest of the input becomes one token.
                        nextToken = tail;
                        tail = null;
                    }
                }
            }

            // Quote characters are removed, caller wildcards become %, and the token is trimmed
            // and lowercased. For example, ab"c d" yields abc d with no added %.
            if (nextToken != null)
            {
                foreach(char c in quotationChars)
                {
                    nextToken = nextToken.Replace(c.ToString(), "");
                }

                foreach (char c in wildcardChars)
                {
                    nextToken = nextToken.Replace(c, sqlWildcardChar);
                }

                nextToken = nextToken.Trim().ToLower(CultureInfo.InvariantCulture);

                if (endTokenWithWildcard && !textInQuotes)
                {
                    nextToken = nextToken + sqlWildcardChar;
                }
                if (startTokenWithWildcard && !textInQuotes)
                {
                    nextToken = sqlWildcardChar + nextToken;
                }


            }

            return nextToken;

        }// GetNext

    }// class Tokenizer

}// namespace

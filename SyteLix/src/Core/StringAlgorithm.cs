/*
 * Splits a string into tokens separated by whitespace, keeps each double-quoted span as one token
 * without its quotes, and appends the tokens to the caller's list.
 */
using System;
using System.Collections.Generic;
using SyteLix.Core;

namespace SyteLix.Core
{
    public class StringAlgorithm
    {
        /// <summary>
        /// The state machine uses 0 between tokens, 1 inside a bare token and 2 inside quotes. For
        /// a "b c" d, 'a' enters state 1 and the space adds "a". The quote opens state 2 and the
        /// closing quote adds "b c". Then d is flushed at the end.
        /// </summary>
        public static void Split(string str, List<string> elements)
        {
            int strPos = 0;
            int state = 0;
            for (int i = 0; i < str.Length; ++i)
            {
                switch (state)
                {
                    case 0:
                        // A quote opens a quoted token only at the start of a token; a quote
                        // inside a bare token is kept as part of it.
                        if (str[i] == '"')
                        {
                            strPos = i + 1;
                            state = 2;
                        }
                        else if (!Char.IsWhiteSpace(str[i]))
                        {
                            strPos = i;
                            state = 1;
                        }
                        break;
                    case 1:
                        if (Char.IsWhiteSpace(str[i]))
                        {
                            string s = str.Substring(strPos, i - strPos);
                            elements.Add(s);
                            state = 0;
                        }
                        break;
                    case 2:
                        // "" adds an empty string. An unclosed quote reaches the end still in
                        // state 2 and is not added.
                        if (str[i] == '"')
                        {
                            string s = str.Substring(strPos, i - strPos);
                            elements.Add(s);
                            state = 0;
                        }
                        break;
                }
            }
            // A bare token that runs to the end of the string has no trailing whitespace to close
            // it, so it is added here.
            if (state == 1)
            {
                string s = str.Substring(strPos, str.Length - strPos);
                elements.Add(s);
            }
        }
    }
}

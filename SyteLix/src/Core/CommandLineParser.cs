/*
 * Turns one raw command-line string into a list of name/value options and answers lookups on that
 * list. Init first splits the string into tokens with SplitIntoString, which honours double
 * quotes. It then skips the first token, checks each later token and stores it. GetValue,
 * HasOption and GetArray only read the list Init built, so Init must run before them. Init stops
 * at the first bad token and leaves the reason in ErrorMessage.
 */
using System;
using System.Collections.Generic;

namespace SyteLix.Core
{
    public class CommandLineParser
    {
        /// <summary>
        /// One parsed option. optionName keeps its leading slash, so "/port:COM3" is stored under
        /// "/port", and every lookup must pass the name with the slash.
        /// </summary>
        private struct Command
        {
            public string optionName;
            public string optionValue;
        }

        /// <summary>
        /// Init creates this list anew on each call, so a second Init discards earlier options. The
        /// list stays null until Init first runs.
        /// </summary>
        private List<Command> commandLineArg;
        private string errorMessage;

        public string ErrorMessage
        {
            get
            {
                return this.errorMessage;
            }
        }

        /// <summary>
        /// Returns false on the first invalid token, and the options accepted before it stay in the
        /// list. A string holding only the program name gives an empty list and true.
        /// </summary>
        public bool Init(string args)
        {
            Command command;
            string name;
            string token;
            string value;
            int index;
            
            List<string> arguments = new List<string>();
            
            commandLineArg = new List<Command>();
            SplitIntoString(args, arguments);
            errorMessage = string.Empty;

            // Überspringe erstes Argument (Dateiname der Applikation)
            for (int i = 1; i < arguments.Count; i++)
            {
                token = arguments[i];
                // "/?" is the only token accepted without a colon, and it is stored with an empty
                // value.
                if (token == "/?")
                {
                    command.optionName = "/?";
                    command.optionValue = string.Empty;
                    commandLineArg.Add(command);
                }
                else
                {
                    // Fehlt das einleitende Slashzeichen, dann FEHLER
                    if (string.IsNullOrEmpty(token) || token[0] != '/')
                    {
                        errorMessage = string.Format("Das Kommando {0} faengt nicht mit einem Slashzeichen an.", token);
                        // The message names the offending token, and Init reports the failure
                        // through the return value instead of throwing.
                        return false;
                    }

                    // Option überprüfen

                    // Option aufteilen 
                    index = token.IndexOf(":");
                    if (index < 0)
                    {
                        errorMessage = string.Format("Unbekannte Option: {0}", token);
                        return false;
                    }
                    // The token is split at the first colon only, so "/f:C:\x" gives the name "/f"
                    // and the value "C:\x".
                    name = token.Substring(0, index);
                    value = token.Substring(index + 1);
                    // Fehlt der Wert bei der Option, dann FEHLER
                    if (string.IsNullOrEmpty(value))
                    {
                        errorMessage = string.Format("Das Kommando {0} besitzt keinen Wert.", name);
                        return false;
                    }
                    // Surrounding quotes are stripped only when both the first and last characters
                    // are quotes; a lone quote is kept as the value.
                    if ((value.Length > 1) && (value[0] == '\"') && (value[value.Length - 1] == '\"'))
                    {
                        value = value.Substring(1, value.Length - 2);
                    }
                    // Gebe die gelesene Option an die Optionsliste zurück
                    command.optionName = name;
                    command.optionValue = value;
                    commandLineArg.Add(command);
                }
            } // Of For
            return true;
        }

        /// <summary>
        /// Returns the value of the first matching option, compared case-sensitively, or null when
        /// there is none. Repeated options need GetArray.
        /// </summary>
        public string GetValue(string optionName)
        {
            foreach (Command command in this.commandLineArg)
            {
                if (command.optionName == optionName)
                {
                    return command.optionValue;
                }
            }
            return null;
        }

        public bool HasOption(string optionName)
        {
            foreach (Command command in this.commandLineArg)
            {
                if (command.optionName == optionName)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Makes two passes: one counts the matches to size the array, the other fills it in
        /// command-line order. Returns null, not an empty array, when nothing matches.
        /// </summary>
        public string[] GetArray(string optionName)
        {
            Int32 count = 0;
            Int32 i = 0;

            foreach (Command command in this.commandLineArg)
            {
                if (command.optionName == optionName)
                {
                    count++;
                }
            }
            if (count == 0)
            {
                return null;
            }

            string[] result = new string[count];

            foreach (Command command in this.commandLineArg)
            {
                if (command.optionName == optionName)
                {
                    result[i++] = command.optionValue;
                }
            }

            return result;
        }

        /// <summary>
        /// A token that starts with a quote runs to the next quote, and the quotes are dropped. A
        /// quote inside a plain token protects whitespace up to its partner, and those quotes are
        /// kept. Example: app /f:"a b" "c d" gives app, /f:"a b" and c d.
        /// </summary>
        private void SplitIntoString(string str, List<string> elements)
        {
            Int32 start = 0;
            Int32 state = 0;    // 0 .. Start, 1 .. Text ohne '"', 2 .. Text mit '"', 3 .. Escape Char
            
            for (Int32 i = 0; i < str.Length; i++)
            {
                if (state == 0)
                {
                    if (str[i] == '"')
                    {
                        start = i + 1;  // Erst nach '"' anfangen
                        state = 2;      // String hat am Anfang ein '"'
                    }
                    else if (!Char.IsWhiteSpace(str[i]))
                    {
                        start = i;      // Kein Whitespace am Anfang
                        state = 1;      // String hat am Anfang kein '"'
                    }
                }
                else if (state == 1)
                {
                    if (Char.IsWhiteSpace(str[i]))
                    {
                        string element = str.Substring(start, i - start);
                        elements.Add(element);
                        state = 0;
                    }
                    else if (str[i] == '"')
                    {
                        state = 3;
                    }
                }
                else if (state == 2)
                {
                    if (str[i] == '"')
                    {
                        string element = str.Substring(start, i - start);
                        elements.Add(element);
                        state = 0;
                    }
                }
                else if (state == 3)
                {
                    if (str[i] == '"')
                    {
                        state = 1;
                    }
                }
            } // Of For
            // Only a plain token is flushed at the end of the string. A token whose quote never
            // closes (state 2 or 3) is dropped.
            if (state == 1)
            {
                string element = str.Substring(start, str.Length - start);
                elements.Add(element);
            }
        }

    }
}

/*
 * Translates keypad keyword strings such as "{ENTER}" or "+" into the form that WinForms SendKeys
 * expects, or into channel command characters, and sends keys to a control. One keyword table
 * drives both translations. SendKey focuses the target when it is visible, maps the string through
 * the table and passes it to SendKeys, which sends keystrokes to the active application.
 */
using System;

namespace Jalvador.HMI.Controls
{
    public static class KeyDisdpatcher
    {
        /// <summary>
        /// One table row holds the keypad keyword, the text passed to SendKeys, and the string used
        /// as a channel command.
        /// </summary>
        private class KeywordVk
        {
            public string keyword;
            public object textBoxChr;
            public string channelCmd;

            public KeywordVk(string key, object objectChr, string channelCommand)
            {
                this.keyword = key;
                this.textBoxChr = objectChr;
                this.channelCmd = channelCommand;
            }
        };

        /// <summary>
        /// SendKeys treats + ^ % ~ ( ) { } as special, so these are wrapped in braces to be typed
        /// literally. {LEFT}, {RIGHT} and {BS} pass to SendKeys unchanged, while {ENTER}, {ESC} and
        /// {CLEAR} become KeyCode characters.
        /// </summary>
        private static KeywordVk[] keywords = {
                                              new KeywordVk("{ENTER}", KeyCode.Enter.ToString(), KeyCode.Enter.ToString()),
                                              new KeywordVk("{ESC}", KeyCode.Esc.ToString(), KeyCode.Esc.ToString()),
                                              new KeywordVk("{CLEAR}", KeyCode.Clear.ToString(), KeyCode.Clear.ToString()),

                                              new KeywordVk("{LEFT}", "{LEFT}", KeyCode.CaretLeft.ToString()),
                                              new KeywordVk("{RIGHT}", "{RIGHT}", KeyCode.CaretRight.ToString()),
                                              new KeywordVk("{BS}", "{BS}", KeyCode.BackSpace.ToString()),

                                              new KeywordVk("(", "{(}", "("),
                                              new KeywordVk(")", "{)}", ")"),
                                              new KeywordVk("{", "{{}", "{"),
                                              new KeywordVk("}", "{}}", "}"),
                                              new KeywordVk("~", "{~}", "~"),
                                              new KeywordVk("+", "{+}", "+"),
                                              new KeywordVk("^", "{^}", "^"),
                                              new KeywordVk("%", "{%}", "%"),
                                          };

        /// <summary>
        /// The match is case-insensitive and covers the whole string; anything not in the table is
        /// returned unchanged, so plain text passes straight through.
        /// </summary>
        private static object ToTextBoxCommand(string cmd)
        {
            for (int i = 0; i < keywords.Length; i++)
            {
                if (string.Equals(keywords[i].keyword, cmd, StringComparison.OrdinalIgnoreCase))
                {
                    return keywords[i].textBoxChr;
                }
            }

            return cmd;
        }

        /// <summary>
        /// Uses the same lookup but returns the channel form: "{left}" gives KeyCode.CaretLeft as a
        /// string, and "abc" returns "abc".
        /// </summary>
        public static string ToChannelCommand(string cmd)
        {
            for (int i = 0; i < keywords.Length; i++)
            {
                if (string.Equals(keywords[i].keyword, cmd, StringComparison.OrdinalIgnoreCase))
                {
                    return keywords[i].channelCmd;
                }
            }

            return cmd;
        }

        public static void SendKey(string chars, System.Windows.Forms.Control target)
        {
            // The flag is taken from Visible, and focus is requested only for a visible target.
            bool targetFocused = target.Visible;
            if (targetFocused)
            {
                target.Focus();
            }

            // replace our chars form storyboard with the ones WinForm gets
            if (KeypadBase.StrCmd.GetSpecialCommand(chars) > 0)
            {
                // A string that starts with {ENTER} is dropped when the target is hidden; any
                // other string is sent either way.
                if (targetFocused || !chars.StartsWith("{ENTER}", StringComparison.OrdinalIgnoreCase))
                {
                    // Only an exact keyword match is replaced; any other text reaches SendKeys as
                    // given.
                    object repl = ToTextBoxCommand(chars);

                    //send to windows all buttons / keys
                    System.Windows.Forms.SendKeys.Send(repl.ToString());
                }
            }
            else
            {
                if (targetFocused || !chars.StartsWith("{ENTER}", StringComparison.OrdinalIgnoreCase))
                {
                    object repl = ToTextBoxCommand(chars);

                    //send to windows all buttons / keys
                    System.Windows.Forms.SendKeys.Send(repl.ToString());
                }
            }
        }
    }
}

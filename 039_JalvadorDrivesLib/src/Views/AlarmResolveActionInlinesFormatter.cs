/*
 * Turns an alarm's suggested-action string into TextBlock inlines: ordinary text stays as plain
 * runs, while parameter names and <function> tags become bold hyperlinks that raise the routed
 * commands declared on Alarms. It works as an attached property. XAML sets FormattedText on a
 * TextBlock, and the change callback rebuilds that TextBlock's Inlines from the new value. This
 * class only builds the links and their command parameters; Alarms' static command handlers act on
 * them.
 */
using System;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace Jalvador.DrivesLib.Views
{

    /// See http://social.msdn.microsoft.com/Forums/en-US/32676348-a1c1-4e90-af21-d90f312429dc/binding-to-an-inlinecollection1-infinite-loop
    public class AlarmResolveActionInlinesFormatter
    {

        /// <summary>
        /// Matches a parameter name such as "Pn102" or "Pn102.1". The optional ".digit" suffix
        /// stays part of both the link text and the command parameter.
        /// </summary>
        private static readonly string pattern_PnName = @"(?<pn_name>(?<main>Pn\d\d\d)(?<sub>\.\d)?)";
        /// <summary>
        /// Matches a &lt;function id="..."&gt; tag with optional confirm and message attributes, in
        /// that order. The lazy text group stops at the first closing tag. None of the attribute
        /// character classes allow a comma, so the comma-joined command parameter built below stays
        /// unambiguous.
        /// </summary>
        private static readonly string pattern_Fn = @"(?<fn><function id=""(?<function>[\w\..]+)""" +
                                                        @"(?<confirm> confirm=""(?<description>[\w\..]+)"")?" +
                                                        @"(?<message> message=""(?<messageValue>[\w\.]+)"")?" +
                                                        @">(?<text>.+?)</function>" +
                                                        ")";
        /// <summary>
        /// IgnoreCase lets "pn102" or "&lt;FUNCTION ...&gt;" match as well. At each position the
        /// parameter-name alternative is tried before the function tag.
        /// </summary>
        private static readonly Regex s_regex = new Regex(pattern_PnName + "|" + pattern_Fn, RegexOptions.IgnoreCase | RegexOptions.Compiled);

        public static readonly DependencyProperty FormattedTextProperty =
                                             DependencyProperty.RegisterAttached("FormattedText",
                                                             typeof(string),
                                                             typeof(AlarmResolveActionInlinesFormatter),
                                                             new PropertyMetadata(null, FormattedTextPropertyChanged)
                                                             );

        public static void SetFormattedText(DependencyObject textBlock, string value)
        {
            textBlock.SetValue(FormattedTextProperty, value);
        }

        public static string GetFormattedText(DependencyObject textBlock)
        {
            return (string)textBlock.GetValue(FormattedTextProperty);
        }

        private static void FormattedTextPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            TextBlock textBlock = d as TextBlock;

            // https://stackoverflow.com/questions/41966581/wpf-inconsistent-texeditorobject-initialized-as-inline-or-as-block
            textBlock.ClearValue(TextBlock.TextProperty);

            textBlock.Inlines.Clear();
            // A null value becomes empty, which leaves the TextBlock with no inlines at all.
            string txt = (string)e.NewValue ?? string.Empty;

            if (!string.IsNullOrEmpty(txt))
            {
                Match match = s_regex.Match(txt);
                if (match.Success)
                {
                    // pos is the end of the last consumed match. The gap between pos and the next
                    // match is copied as a plain run. Example: "Check Pn102 now" yields "Check ",
                    // then a link for "Pn102", then " now".
                    int pos = 0;
                    while (match.Success)
                    {
                        if(pos < match.Index)
                            textBlock.Inlines.Add(txt.Substring(pos, match.Index - pos));

                        Hyperlink link = null;
                        if(match.Groups["pn_name"].Success)
                        {
                            // PN_XXX Hyperlink
                            link = new Hyperlink();
                            // The whole matched text is used, including any ".digit" suffix, and
                            // it becomes the key that Cmd_OpenPn_Execute looks up.
                            var pn = txt.Substring(match.Index, match.Length);
                            link.Inlines.Add(new TextBlock() { Text = pn, FontWeight = FontWeights.Bold });
                            link.Command = Alarms.Cmd_OpenPn;
                            link.CommandParameter = pn;
                            link.ToolTip = string.Format(Properties.Localizable.StrClickToEdit_0_, pn);
                        }
                        else if(match.Groups["fn"].Success)
                        {
                            // Function call Hyperlink
                            var fn = match.Groups["function"].Value;
                            var text = match.Groups["text"].Value;
                            var description = match.Groups["description"].Success ? match.Groups["description"].Value : string.Empty;
                            var message = match.Groups["messageValue"].Success ? match.Groups["messageValue"].Value : string.Empty;

                            link = new Hyperlink();
                            link.Inlines.Add(new TextBlock() { Text = text, FontWeight = FontWeights.Bold });
                            link.Command = Alarms.Cmd_ExecuteFunction;
                            // Packs three values as "id,confirm,message". Absent attributes leave
                            // empty fields, for example "A.B,,", and Cmd_ExecuteFunction_Execute
                            // splits them back on commas.
                            link.CommandParameter = $"{fn},{description},{message}";
                            link.ToolTip = string.Format(Properties.Localizable.StrClickTo_0_, text);
                        }

                        if(link != null)
                        {
                            textBlock.Inlines.Add(link);
                        }

                        // Moves past the match, so the next gap starts right after it.
                        pos = match.Index + match.Length;
                        match = match.NextMatch();
                    }

                    // Copies whatever text follows the last match.
                    if (pos < txt.Length)
                        textBlock.Inlines.Add(txt.Substring(pos));
                }
                else
                {
                    // With no match, the whole string becomes a single plain run.
                    textBlock.Inlines.Add(txt);
                }
            }
        }
    }
}

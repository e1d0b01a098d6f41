/*
 * Generates an alarm server program section from a text template and the project's alarm list, and
 * writes it into a project program only when something has changed. UpdateAlarmServerProgram
 * builds a fingerprint from the alarm file CRC, the template CRC16, a metadata CRC and the package
 * version, and compares it with the header values GetStoredAttributes reads back from the program.
 * On a mismatch it may stop a running program, calls UpdateCodeIn, and may restart the program.
 * GenerateCode fills a case-insensitive variable table and hands the template to the recursive
 * ProcessBlock and DoForeach pair. GetClosingBracketPos finds brace spans, and GetLineNumber turns
 * offsets into error positions.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Pelrorix.Windows.Controls;
using Jalvador.CommunicationsLibrary;
using Jalvador.SharedLibrary;
using Jalvador.SharedLibrary.XSD;

namespace Jalvador.PlugIns.AlarmSupport.BAS
{
    /// <summary>
    /// Every public field is readonly and set once in the constructor, so one instance holds one
    /// fixed set of program and generation settings.
    /// </summary>
    public class AlarmServerGenerator
    {
        public readonly string ProgramName;
        public readonly ProgramType_t ProgramType;
        public readonly bool AutoRun;
        /// <summary>
        /// Process argument passed to Run when AutoRun is set; otherwise Run gets -1.
        /// </summary>
        public readonly int AutoRunProcess;
        public readonly string TemplateFile;
        public readonly bool RunOnUpload;
        public readonly bool PeriodicAlarmWatch;
        /// <summary>
        /// Used only as the $alarm_watch_ms value, and only when PeriodicAlarmWatch is true;
        /// otherwise that variable is empty.
        /// </summary>
        public readonly uint WatchIntervalMs;
        /// <summary>
        /// When empty, $alarm_count_object is empty; otherwise it becomes VR(target), so "Cnt"
        /// gives "VR(Cnt)".
        /// </summary>
        public readonly string ActiveAlarmsCountTarget;

        /// <summary>
        /// The only section of the program that UpdateCodeIn removes and rewrites.
        /// </summary>
        private const string ProgSectionServer= "AlarmServerSection";
        /// <summary>
        /// Used both as the $alarm_pkg_id value and as the key of the version header that
        /// s_rxPackage_Version searches for.
        /// </summary>
        private const string ALARM_PACKAGE_ID = "923cd270-95d4-4d20-923a-e2496da44fd3";
        
        public AlarmServerGenerator(string programName, ProgramType_t programType, 
            bool autoRunEnabled, int autoRunOnProcess, string templateFile,
            bool runOnUpload, bool periodicAlarmWatch, uint watchIntervalMs, string activeAlarmsCountTarget)
        {
            ProgramName = programName;
            ProgramType = programType;
            AutoRun = autoRunEnabled;
            AutoRunProcess = autoRunOnProcess;
            TemplateFile = templateFile;
            RunOnUpload = runOnUpload;
            PeriodicAlarmWatch = periodicAlarmWatch;
            WatchIntervalMs = watchIntervalMs;
            ActiveAlarmsCountTarget = activeAlarmsCountTarget;
        }

        /// <summary>
        /// Resolves TemplateFile against the folder of this plug-in's assembly and returns the
        /// whole file text, or null when the file does not exist, in which case GenerateCode also
        /// returns null.
        /// </summary>
        public string GetCodeTemplate()
        {
            var pluginAssembly = GetType().Assembly.Location;
            pluginAssembly = Path.GetDirectoryName(pluginAssembly);
            pluginAssembly = Path.Combine(pluginAssembly, TemplateFile);
            if (File.Exists(pluginAssembly))
            {
                return File.ReadAllText(pluginAssembly);
            }
            return null;
        }

        /// <summary>
        /// Gives ordinal, case-insensitive key matching, so {$Alarms.Count} and {$alarms.count}
        /// resolve to the same entry.
        /// </summary>
        private class DictComparer : IEqualityComparer<string>
        {
            public bool Equals(string x, string y)
            {
                return string.Equals(x, y, StringComparison.OrdinalIgnoreCase);
            }

            public int GetHashCode(string obj)
            {
                return StringComparer.OrdinalIgnoreCase.GetHashCode(obj);
            }
        }

        /// <summary>
        /// Header-line patterns used by GetStoredAttributes: optional whitespace, an apostrophe
        /// comment, then $code, $meta or $&lt;package id&gt;, an '=', and a captured value token.
        /// </summary>
        static Regex s_rxCRC_Code = new Regex(@"^\s*'\s*\$code\s*=\s*([a-zA-Z-0-9]+)",  RegexOptions.Compiled);
        static Regex s_rxCRC_Meta = new Regex(@"^\s*'\s*\$meta\s*=\s*([a-zA-Z-0-9]+)", RegexOptions.Compiled);
        /// <summary>
        /// The package id is spliced into the pattern after an escaped '$'; its hyphens are literal
        /// because they are outside a character class.
        /// </summary>
        static Regex s_rxPackage_Version = new Regex($@"^\s*'\s*\${ALARM_PACKAGE_ID}\s*=\s*([\S]+)", RegexOptions.Compiled);

        /// <summary>
        /// Returns null when there is no template; otherwise it returns the expanded text, split by
        /// Parser_BAS.SplitLongLines with maxBytesPerLine measured in UTF-8.
        /// </summary>
        public string GenerateCode(IList<ValueSetBase> alarms, ushort alarmItemFileCRC, string codeTemplate, 
            ulong metaCRC,
            int maxBytesPerLine)
        {
            if (codeTemplate != null)
            {
                // CRC16 of the raw template text; UpdateAlarmServerProgram runs the same
                // computation to detect a template change.
                ushort templateCrc = CRC16.Compute(codeTemplate);
                StringBuilder sb = new StringBuilder(codeTemplate.Length);

                // Top-level variables, which DoForeach copies and extends per alarm. X8 pads each
                // ushort CRC to 8 hex digits (0x1A2B becomes 00001A2B), so $alarms.crc followed by
                // $template.crc reads back as one 16-digit hex number equal to alarmsCRC << 32 |
                // templateCRC, the value UpdateAlarmServerProgram compares.
                var values = new Dictionary<string, string>(new DictComparer())
                {
                    {"$alarms.count", alarms.Count.ToString()},
                    {"$alarms.crc", alarmItemFileCRC.ToString("X8")},
                    {"$template.crc", templateCrc.ToString("X8")},
                    {"$alarm_pkg_id", ALARM_PACKAGE_ID},
                    {"$alarm_pkg_ver", ProjectItemBase.GetPackageVersion(ALARM_PACKAGE_ID) ?? string.Empty},
                    {"$alarm_count_object", string.IsNullOrEmpty(ActiveAlarmsCountTarget) ? string.Empty : $"VR({ActiveAlarmsCountTarget})"},
                    {"$alarm_watch_ms", PeriodicAlarmWatch ? WatchIntervalMs.ToString() : string.Empty},
                    {"$meta.crc", metaCRC.ToString("X") },
                };
                // Treats the whole template as one text block, and all output accumulates in sb.
                ProcessBlock(codeTemplate, 0, codeTemplate.Length, alarms, sb, values);

                int lineCount = 0;
                return Parser_BAS.SplitLongLines(sb.ToString(), maxBytesPerLine, Encoding.UTF8, out lineCount);
            }
            return null;
        }

        #region Parsing

        private static int GetLineNumber(string text, int textPos, out int posInLine)
        {
            int prevEol = 0;

            int lineStartPos = textPos;
            int lineNumber = 1;
            while (lineStartPos >= 0)
            {
                lineStartPos = text.LastIndexOf("\n", lineStartPos);
                if (lineStartPos >= 0)
                {
                    // Only the first newline found, the one nearest textPos, fixes the start of
                    // the line.
                    if (prevEol == 0)
                    {
                        prevEol = lineStartPos + 1;
                    }

                    lineNumber++;
                    // Stepping one before the found newline keeps LastIndexOf from finding it
                    // again; a newline at index 0 yields -1 and ends the loop.
                    lineStartPos--;
                }
            }

            posInLine = textPos - prevEol;
            return lineNumber;
        }


        /// <summary>
        /// Expects template[pos] to be '{', and treats the whole text up to its matching brace as
        /// the variable name. When the name is in values, the replacement is appended, len covers
        /// both braces, and the method returns true. When pos is not '{' or the name is unknown,
        /// nothing is appended and it returns false; in the unknown case varToReplace still holds
        /// the name for the error message. An unclosed brace throws.
        /// </summary>
        private bool ReplaceVar(string template, int pos, out int len, out string varToReplace, StringBuilder sb, Dictionary<string, string> values, string templateFileName)
        {
            varToReplace = null;
            len = 0;
            if (template[pos] == '{')
            {
                var closingBracket = GetClosingBracketPos(template, pos);
                if (closingBracket < 0)
                {
                    int lineNoUnused;
                    int lineNo = GetLineNumber(template, pos, out lineNoUnused);
                    throw new ApplicationException(string.Format(Properties.Localizable.Str_0_TemplateErrorAtLine_1_, templateFileName, lineNo, lineNoUnused));
                }

                varToReplace = template.Substring(pos + 1, closingBracket - pos - 1);
                string replacement;
                if (values.TryGetValue(varToReplace, out replacement))
                {
                    sb.Append(replacement);
                    len = closingBracket - pos + 1;
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Returns the length of the run of non-whitespace characters from start, stopping at end;
        /// for "$ifempty {$x}" starting at '$' it is 8.
        /// </summary>
        private static int GatVarNameAt(string str, int start, int end)
        {
            int i;
            for (i = start; i < end; i++)
            {
                if (char.IsWhiteSpace(str[i]))
                {
                    break;
                }
            }

            return i- start;
        }

        /// <summary>
        /// Works in two modes. When blockStart is a '$' directly after '{', the block is a
        /// directive or variable: $ifnotempty, $ifempty, $alarms.foreach, or a plain {$name}
        /// replaced from values. Otherwise the range is text: literal runs are copied, and each
        /// top-level brace block is processed recursively without its own braces being written to
        /// sb. Template errors throw ApplicationException with the file, line and column.
        /// </summary>
        private void ProcessBlock(string template, int blockStart, int blockEnd, IList<ValueSetBase> alarms, StringBuilder sb, 
            Dictionary<string, string> values)
        {
            // The blockStart > 0 test keeps the blockStart-1 lookup in range.
            if (blockStart > 0 && template[blockStart] == '$' && template[blockStart-1] == '{')
            {
                var tagLen = GatVarNameAt(template, blockStart, blockEnd);
                if (tagLen > 0)
                {
                    // Compares the tag with the directive names, ignoring case.
                    bool isIfNotEmpty = string.Compare(template, blockStart, "$ifnotempty", 0, tagLen, StringComparison.OrdinalIgnoreCase) == 0;
                    bool isIfEmpty = string.Compare(template, blockStart, "$ifempty", 0, tagLen, StringComparison.OrdinalIgnoreCase) == 0;
                    if (isIfNotEmpty || isIfEmpty)
                    {
                        // Exactly one separator character is skipped after the tag, so the
                        // argument brace must follow it directly, as in {$ifempty {$x} body}.
                        var argStart = blockStart + tagLen + 1;
                        int lineNoIgnore;
                        if (argStart >= blockEnd || template[argStart] != '{')
                        {
                            throw new ApplicationException(string.Format(Properties.Localizable.Str_0_TemplateErrorAtLine_1_2_3_, TemplateFile, GetLineNumber(template, blockStart, out lineNoIgnore), lineNoIgnore, Properties.Localizable.Str_variable_Expected_));
                        }

                        var argEnd = GetClosingBracketPos(template, argStart);
                        if (argEnd < 0)
                        {
                            int lineNo = GetLineNumber(template, blockStart, out lineNoIgnore);
                            throw new ApplicationException(string.Format(Properties.Localizable.Str_0_TemplateErrorAtLine_1_2_3_, TemplateFile, lineNo, lineNoIgnore, Properties.Localizable.StrBracketNotClosed_));
                        }

                        // The argument name without its braces, for example $x.
                        var argName = template.Substring(argStart + 1, argEnd - argStart - 1);
                        string argValue;
                        if (values.TryGetValue(argName, out argValue))
                        {
                            // $ifnotempty renders its body when the value is non-empty, and
                            // $ifempty renders it when the value is null or empty. The body runs
                            // from after the argument's closing brace to blockEnd, and because the
                            // character before it is '}', it is processed in text mode.
                            if (isIfNotEmpty && !string.IsNullOrEmpty(argValue) || !isIfNotEmpty && string.IsNullOrEmpty(argValue))
                            {
                                ProcessBlock(template, argEnd+1, blockEnd, alarms, sb, values);
                            }
                        }
                        else
                        {
                            // An unknown argument variable is an error even when the condition
                            // would only have skipped the body.
                            int lineNo = GetLineNumber(template, argStart, out lineNoIgnore);
                            throw new ApplicationException(string.Format(Properties.Localizable.Str_0_TemplateErrorAtLine_1_2_3_, TemplateFile, lineNo, lineNoIgnore, string.Format(Properties.Localizable.StrVariable_0_NotFound_, argName)));
                        }

                        return;
                    }

                    // The foreach body starts one character after the tag and is rendered once per
                    // alarm.
                    if (string.Compare(template, blockStart, "$alarms.foreach", 0, tagLen, StringComparison.OrdinalIgnoreCase) == 0)
                    {
                        DoForeach(template, blockStart + tagLen + 1, blockEnd, alarms, sb, values);
                        return;
                    }

                    {
                        int lineNoIgnore;
                        // Any other {$...} is a plain variable: its brace at blockStart-1 must be
                        // closed, and the whole brace content must be a known key.
                        if (GetClosingBracketPos(template, blockStart-1) < 0)
                        {
                            int lineNo = GetLineNumber(template, blockStart, out lineNoIgnore);
                            throw new ApplicationException(string.Format(Properties.Localizable.Str_0_TemplateErrorAtLine_1_2_3_, TemplateFile, lineNo, lineNoIgnore, Properties.Localizable.StrBracketNotClosed_));
                        }

                        int unused;
                        string varName;
                        if (!ReplaceVar(template, blockStart-1, out unused, out varName, sb, values, TemplateFile))
                        {
                            int lineNo = GetLineNumber(template, blockStart, out lineNoIgnore);
                            throw new ApplicationException(string.Format(Properties.Localizable.Str_0_TemplateErrorAtLine_1_2_3_, TemplateFile, lineNo, lineNoIgnore, string.Format(Properties.Localizable.StrValue_0_NotFound_, varName)));

                        }
                    }
                        
                    return;
                }
            }
            else
            {
                // We're at the start of a block, need to copy the text and check for the remaining parts

                for (int pos = blockStart; pos < blockEnd; )
                {
                    int textLen = 0;
                    // The search is bounded to [pos, blockEnd), so text after this block is not
                    // touched.
                    int i = template.IndexOf('{', pos, blockEnd - pos);
                    if (i < 0)
                    {
                        textLen = blockEnd - pos;
                    }
                    else
                    {
                        textLen = i - pos;
                    }

                    if (textLen > 0)
                    { 
                        // We have plain text to copy
                        sb.Append(template, pos, textLen);
                        pos += textLen;
                    }


                    if (i >= 0)
                    {
                        // We found the start of a block, copy the text till the matching closing bracket
                        int closingPos = GetClosingBracketPos(template, i);
                        if (closingPos < 0)
                        {
                            int lineIgnore;
                            int lineNo = GetLineNumber(template, pos, out lineIgnore);
                            throw new ApplicationException(string.Format(Properties.Localizable.Str_0_TemplateErrorAtLine_1_2_3_, TemplateFile, lineNo, lineIgnore, Properties.Localizable.StrBracketNotClosed_));
                        }

                        // The content inside the braces is processed on its own: if it starts with
                        // '$' it is a directive or variable, otherwise it is copied as text.
                        ProcessBlock(template, i + 1, closingPos, alarms, sb, values);

                        // Resumes after the matching brace; for "a{$x}b", pos goes 0, then 1, then
                        // 5, where b is copied.
                        pos = closingPos + 1;
                    }
                }
            }
        }


        private void DoForeach(string template, int blockStart, int blockEnd, IList<ValueSetBase> alarms, StringBuilder sb,
            Dictionary<string, string> values)
        {
            var newValues = new Dictionary<string, string>(values, new DictComparer());
            for (var index = 0; index < alarms.Count; index++)
            {
                var alarm = alarms[index];
                foreach (var fieldValue in alarm.Values)
                {
                    newValues[$"$alarm.{fieldValue.DataField.Name.RawValue}"] = fieldValue.RawValue;
                }

                newValues[$"$alarm.index"] = index.ToString();

                // This field-name match is case-sensitive, unlike the variable lookup.
                DataValue indicatorValue = alarm.Values.FirstOrDefault(x => x.DataField.Name.RawValue == "@indicator");
                if (indicatorValue != null && !string.IsNullOrEmpty(indicatorValue.RawValue))
                {
                    newValues["$alarm.@indicator_write_1"] = Indicator_ValueValidator.ConvertToWriteExpression(indicatorValue.RawValue, "1");
                    newValues["$alarm.@indicator_write_0"] = Indicator_ValueValidator.ConvertToWriteExpression(indicatorValue.RawValue, "0");
                }

                // The full alarms list is passed on, so a nested $alarms.foreach iterates the
                // whole list again.
                ProcessBlock(template, blockStart, blockEnd, alarms, sb, newValues);
            }
        }

        /// <summary>
        /// Returns the index of the '}' that matches the '{' at start, or -1 if there is none.
        /// Braces count only while an even number of double quotes has been seen, so in {a "}" b}
        /// the quoted brace is skipped. A '//' skips to the end of the line whatever the quote
        /// count, and a '//' with no later newline returns -1. The scan runs to the end of data,
        /// not to the end of any block.
        /// </summary>
        private static int GetClosingBracketPos(string data, int start)
        {
            int quotes = 0;
            int nesting = 0;
            for (int i = start, len = data.Length; i < len; i++)
            {
                switch (data[i])
                {
                    case '"':
                        quotes++;
                        break;

                    case '/':
                        if (i + 1 < len && data[i + 1] == '/')
                        {
                            // rest of the line is a comment, skip it
                            int eol = data.IndexOf('\n', i + 1);
                            if (eol < 0)
                            {
                                return -1;
                            }

                            i = eol;
                        }

                        break;

                    case '{':
                        // An odd quote count means the position is inside a string literal.
                        if ((quotes & 1) != 1)
                        {
                            nesting++;
                        }
                        break;

                    case '}':
                        if ((quotes & 1) != 1)
                        {
                            if (--nesting == 0)
                            {
                                return i;
                            }
                        }

                        break;

                }

                
            }

            return -1;
        }


        /// <summary>
        /// Runs in the UI context: opens the program section read-write, removes
        /// AlarmServerSection, generates fresh code with the controller's MaxCharsPerLine as the
        /// line limit, writes the section and saves. The using block disposes the helper after
        /// saving.
        /// </summary>
        internal void UpdateCodeIn(IProjectItem progServer, 
            IList<ValueSetBase> alarms, ushort dataCRC, string codeTemplate, ulong metaCRC)
        {
            Jalvador.SharedLibrary.CancelableOperation.ExecuteInUIContext((uiContext) =>
                {
                    using (var seh = ProgramSectionEditHelper.Create(MPSingletons.MainWindow, progServer.ItemName,
                               progServer.Type,
                               ProgramSectionAccessMode.ReadWrite))
                    {
                        seh.RemoveSection(ProgSectionServer);
                        string code = GenerateCode(alarms, dataCRC, codeTemplate, metaCRC, progServer.Project.Controller.StaticData.Programs.MaxCharsPerLine);
                        seh.SetSectionContent(ProgSectionServer, code);
                        seh.SaveChanges();
                    }
                }, 500
            );
        }

        /// <summary>
        /// Reads the header values from a generated program: $code as hex (the combined alarm and
        /// template CRC), the package version, and $meta as hex. A null program yields 0, 0 and an
        /// empty version. Unmatched or unparsable values stay 0 or empty, and a stored CRC of 0
        /// forces regeneration in UpdateAlarmServerProgram.
        /// </summary>
        public static void GetStoredAttributes(IProjectItem program, out ulong templateCrc, out string packageVer, out ulong metaCrc)
        {
            if (program == null)
            {
                templateCrc = metaCrc = 0;
                packageVer = string.Empty;
                return;
            }
            ulong crc = 0;
            ulong mcrc = 0;
            string pVer = string.Empty;

            // The lambda writes its results to captured locals, which are copied to the out
            // parameters after the UI call returns.
            CancelableOperation.ExecuteWithResultInUIContext<bool>((uiContext) => 
                {
                    using (var seh = ProgramSectionEditHelper.Create(MPSingletons.MainWindow, program.ItemName, program.Type, ProgramSectionAccessMode.Read))
                    {
                        if (seh != null)
                        {
                            // Counts the headers still to be found; the scan stops as soon as all
                            // three are found.
                            int lookForSearchCount = 3;
                            int lineCount = seh.CodeLinesCount;
                            // Only the first 50 lines are searched, so the headers must sit near
                            // the top of the program.
                            lineCount = Math.Min(lineCount, 50);
                            if (lineCount > 0)
                            {
                                bool searchCode = false;
                                bool searchVersion = false;
                                bool searchMeta = false;
                                for (int i = 0; i < lineCount; i++)
                                {
                                    string lineCode = seh.GetLineCode(i);
                                    // Each header is taken from its first matching line, and later
                                    // matches are ignored.
                                    if (!searchCode)
                                    {
                                        Match match = s_rxCRC_Code.Match(lineCode);

                                        if (match.Success)
                                        {
                                            // A value the hex parser rejects is stored as 0.
                                            if (!ulong.TryParse(match.Groups[1].Value, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out crc))
                                            {
                                                crc = 0;
                                            }

                                            searchCode = true;
                                            if (--lookForSearchCount == 0)
                                            {
                                                 break;
                                            }
                                        }
                                    }

                                    if (!searchVersion)
                                    {
                                        Match match = s_rxPackage_Version.Match(lineCode);
                                        if (match.Success)
                                        {
                                            pVer = match.Groups[1].Value;
                                            searchVersion = true;
                                            if (--lookForSearchCount == 0)
                                            {
                                                break;
                                            }
                                        }
                                    }

                                    if (!searchMeta)
                                    {
                                        Match match = s_rxCRC_Meta.Match(lineCode);

                                        if (match.Success)
                                        {
                                            if (!ulong.TryParse(match.Groups[1].Value, NumberStyles.HexNumber, CultureInfo.InvariantCulture,
                                                    out mcrc))
                                            {
                                                mcrc = 0;
                                            }

                                            searchMeta = true;
                                            if (--lookForSearchCount == 0)
                                            {
                                                break;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }

                    return true;
                }, 500
            );

            templateCrc = crc;
            packageVer = pVer;
            metaCrc = mcrc;

        }

        /// <summary>
        /// Updates the generated alarm server if it is changed!
        /// </summary>
        public IProjectItem UpdateAlarmServerProgram(bool force, AlarmsItem alarms, object uiReference)
        {
            // No need to insert this fragment in the Alarm Unit Tests application
            if (AlarmsItemEditor.IsInTestApp)
            {
                return null;
            }

            var prj = alarms.Project;
            // The lookup does not create the program, so an unforced check never adds one.
            var progServer = GetAlarmServerProgram(ProgramName, ProgramType, false, prj);
            string codeTemplate = GetCodeTemplate();
            // The metadata CRC is compared with the stored $meta value and is also passed on as
            // $meta.crc.
            var metaCRC = alarms.MetaData.GenerationRelatedCRC();

            if (!force && progServer!=null)
            { 
                // Get Template CRC 16 and CRC 16 of the Alarms.Items XML file
                ushort alarmsCRC = alarms.FileCRC;
                ushort templateCRC = CRC16.Compute(codeTemplate);
                // Puts the alarm CRC in the upper 32 bits and the template CRC16 in the lower
                // bits; 0x1234 and 0xABCD give 0x000012340000ABCD.
                ulong crcOfBoth = (ulong)alarmsCRC << 32 | templateCRC;

                // Get CRC stored in the generated fragment
                GetStoredAttributes(progServer, out ulong storedCrcOfBoth, out string pkgVer, out ulong metaCrc);
                // A stored CRC of 0 means no readable header, so the program is regenerated.
                if (storedCrcOfBoth != 0 && crcOfBoth == storedCrcOfBoth && metaCrc == metaCRC)
                {
                    string currentVer = ProjectItemBase.GetPackageVersion(ALARM_PACKAGE_ID);
                    // pkgVer is never null, so a null current package version also leads to
                    // regeneration.
                    if (pkgVer == currentVer)
                    {
                        // Nothing has changed --> do nothing
                        return progServer;
                    }
                }
            }


            // The program is created only here, once code will be written, and it may still be
            // null if no descriptor exists for ProgramType.
            progServer = progServer ?? GetAlarmServerProgram(ProgramName, ProgramType, true, prj);
            var runningProgram = progServer as IRunnableItem;

            // If it's a runnable item, we check if its currently running, and stop it
            if (runningProgram != null)
            {
                if (runningProgram.IsRunning)
                {
                    // With AutoRun set, the program is stopped without asking; otherwise the user
                    // must choose the stop button, or the update is abandoned.
                    if (!AutoRun)
                    {
                        string[] buttons = { Properties.Localizable.StrStopTheProgram, Jalvador.SharedLibrary.Properties.Localizable.StrCancel };
                        var result = MPMessageBox.Show(MPMessageBox.Outlook.Warning, uiReference,
                            Properties.Localizable.StrTheProgramIsRunning,
                            string.Format(Properties.Localizable.Str_0_ProgramIsRunning, progServer.DisplayName), buttons,
                            TaskDialogResult.Custom1, true);

                        if (result != TaskDialogResult.Custom1)
                            return progServer;
                    }


                    // Stop(-1) is called before rewriting; if it fails, the error is shown and the
                    // program is left unchanged.
                    try
                    {
                        // Stop if running
                        runningProgram.Stop(-1);
                    }
                    catch (Exception ex)
                    {
                        MPMessageBox.Show(MPMessageBox.Outlook.Error, uiReference, Jalvador.SharedLibrary.Properties.Localizable.StrError,
                            ex.Message, true);
                        return progServer;
                    }
                }
                else if (progServer.IsEditableItem)
                {
                    // if it's not running check if we can modify the program
                    if (runningProgram.RemoteState != null && !runningProgram.RemoteState.IsEditable)
                    {
                        // The program is not running, but its remote state says it cannot be
                        // edited, so the user is warned and nothing is changed.
                        MPMessageBox.Show(MPMessageBox.Outlook.Warning, uiReference,
                            Properties.Localizable.StrTheProgramCannotBeModified,
                            string.Format(Properties.Localizable
                                .Str_0_ProgramCannotBeModified_ItMayBeRunningOrReferencedByARunningProgram_, progServer.DisplayName),
                            TaskDialogButton.Ok, TaskDialogResult.Ok, true);
                        return progServer;
                    }
                }
            }
           
            // Errors from generation, including template errors thrown by ProcessBlock, are shown
            // in a message box, and the program item is still returned.
            try
            {
                // update the code
                UpdateCodeIn(progServer, alarms.Data.Alarms, alarms.FileCRC, codeTemplate, metaCRC);

                // Restarts only when RunOnUpload is set, the item is runnable and CanRun is true;
                // AutoRunProcess is passed when AutoRun is set, otherwise -1.
                if (RunOnUpload && runningProgram != null && runningProgram.CanRun)
                {
                    runningProgram.Run(AutoRun ? AutoRunProcess : -1);
                }
            }
            catch (Exception ex)
            {
                MPMessageBox.Show(MPMessageBox.Outlook.Error, uiReference, Jalvador.SharedLibrary.Properties.Localizable.StrError,
                    ex.Message, true);
            }
            return progServer;
        }

        /// <summary>
        /// Alarm Server
        /// </summary>
        public static IProjectItem GetAlarmServerProgram(string programName, ProgramType_t programType, 
            bool createIfNonExisting, IProject prj)
        {
            // Returns null when the name is absent and creation is not requested, or when no
            // descriptor exists for the program type.
            var progServer = prj.FindItemByName<IProjectItem>(programName);
            if (progServer == null && createIfNonExisting)
            {
                var progDescriptor = RegistryProjectItemDescriptors.GetDescriptorByProgramType(programType, programName);
                if (progDescriptor != null)
                {
                    progServer = prj.CreateAndAddItem(programName, progDescriptor);
                }
            }

            return progServer;
        }

        #endregion
    }
}

/*
 * Parses Structured Text declaration blocks (VAR…END_VAR and its variants, STRUCT, UNION and TYPE)
 * for an object group, validates them against the project, and turns them into project variables,
 * XML or text again. ParseVariablesCore finds each block by its start and end tags. Each Scope
 * then matches its declarations with s_RegexDefinition into Definition objects, and falls back to
 * a token-by-token SyntaxCheck to locate the first bad token. ValidateVariables next checks names,
 * types, bindings and auto-binding space, and GenerateVariable creates the IECObjectVariable
 * entries used by ImportVariables and UpdateVariables; SerializeVariables writes a group back out.
 * ParseTypes builds enum, bit-field and struct/union definitions that serialize to XML, and static
 * helpers tokenize text, skip comments and quoted strings, and match brackets and parameters at a
 * caret. Every segment is a position and length in one shared source string, so all segments built
 * during a parse must refer to the same text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Jalvador.SharedLibrary;
using System.Text.RegularExpressions;
using Jalvador.CommunicationsLibrary;
using static Jalvador.SharedLibrary.GlobalDataManager;
using Jalvador.SharedLibrary.XSD;
using Jalvador.BaseLib;
using Jalvador.PlugIns.IEC61131_3.NativeAPI;
using System.Xml.Linq;
using Jalvador.SharedLibrary.Global;
using Binding = Jalvador.SharedLibrary.Global.Binding;
using Jalvador.PlugIns.IEC61131_3.Properties;

namespace Jalvador.PlugIns.IEC61131_3.Models
{
    /// <summary>
    /// Every member is static or a nested type, so the class itself holds no state; parse results
    /// live in the nested Scope, Definition and TypeDefinition objects, each a TextSegment that
    /// points into the text being parsed.
    /// </summary>
    public class STParser
    {
        /// <summary>
        /// Describes one kind of declaration block: the tag that opens it, the tag that closes it
        /// and the flags the block passes on to its variables. ScopeTags holds one template per
        /// tag, and ParseVariablesCore copies a template into a new Scope when it finds that tag in
        /// the text.
        /// </summary>
        public class ScopeInfo : TextSegment
        {
            /// <summary>
            /// The opening keyword. On a Scope, ParseVariablesCore appends " RETAIN", " PERSISTENT"
            /// or " CONSTANT" to it when those words follow the tag on the same line, and
            /// Scope.ParseVariables uses its length to find where the body starts.
            /// </summary>
            public string StartTag { get; set; }

            /// <summary>
            /// The closing keyword. Its length is subtracted from the scope length so the body
            /// stops before it, and ParseVariablesCore closes the block only on this exact word,
            /// compared without case.
            /// </summary>
            public string EndTag { get; set; }

            /// <summary>
            /// True only for VAR_GLOBAL. CanBeScopeOf uses it to keep global blocks out of task,
            /// retain, sub-program and plain groups, and ValidateVariables uses it to choose the
            /// global auto-binding segment size.
            /// </summary>
            public bool IsGlobal { get; set; }

            /// <summary>
            /// True for VAR_INPUT and VAR_IN_OUT; copied to each Definition's IsInput.
            /// </summary>
            public bool IsInput { get; set; }

            /// <summary>
            /// True for VAR_OUTPUT and VAR_IN_OUT; copied to each Definition's IsOutput.
            /// </summary>
            public bool IsOutput { get; set; }

            /// <summary>
            /// True for STRUCT and UNION blocks, which CanBeScopeOf pairs only with structure or
            /// union groups.
            /// </summary>
            public bool IsStructOrUnion { get; set; }

            /// <summary>
            /// Set when RETAIN or PERSISTENT follows the start tag. Declarations in the block that
            /// lack their own RETAIN then get a retain segment that points at the start tag, so
            /// errors about them are reported there.
            /// </summary>
            public bool IsRetain { get; set; }

            /// <summary>
            /// Set when CONSTANT follows the start tag; every declaration in the block that is not
            /// already constant is then marked constant.
            /// </summary>
            public bool IsConstant { get; set; }    
            /// <summary>
            /// Used for a block found in the text: the segment starts at the tag with length 0
            /// until SetLength is called at the end tag.
            /// </summary>
            public ScopeInfo(string text, int offset)
                : base(text, offset, 0)
            { }

            /// <summary>
            /// Used only to build the ScopeTags templates. The templates have empty text, and
            /// IsRetain and IsConstant stay false on them.
            /// </summary>
            public ScopeInfo(string startTag, string endTag, bool isGlobal, bool isInput, bool isOutput, bool isStruct)
                : base(String.Empty, 0, 0)
            {
                this.StartTag = startTag;
                this.EndTag = endTag;
                this.IsGlobal = isGlobal;
                this.IsInput = isInput;
                this.IsOutput = isOutput;
                this.IsStructOrUnion = isStruct;
            }

            /// <summary>
            /// Decides whether this kind of block may appear in the given group. The group kinds
            /// are tested in a fixed order and the first one that applies decides, so a group that
            /// is both global and a task is judged by the global rule.
            /// </summary>
            public bool CanBeScopeOf(IECObjectGroup group)
            {
                // Global groups accept VAR, VAR_GLOBAL and TYPE but no inputs, outputs or
                // structure bodies.
                if (group.IsGlobal)
                    return !this.IsInput && !this.IsOutput && !this.IsStructOrUnion;
                // Task groups accept only non-global blocks without inputs, outputs or structure
                // bodies, that is VAR and TYPE.
                if (group.IsTask)
                    return !this.IsGlobal && !this.IsInput && !this.IsOutput && !this.IsStructOrUnion;
                if (group.IsRetain)
                    return !this.IsGlobal && !this.IsInput && !this.IsOutput && !this.IsStructOrUnion;
                // Structure and union groups accept only STRUCT and UNION bodies; for example, a
                // VAR block in a structure group is refused.
                if (group.IsStructureOrUnion)
                    return this.IsStructOrUnion;
                // Sub-program and function-block groups also accept VAR_INPUT, VAR_OUTPUT and
                // VAR_IN_OUT, since they refuse only global and structure blocks.
                if (group.IsSubProgGroup || group.IsUDFBGroup)
                    return !this.IsGlobal && !this.IsStructOrUnion;

                // Any other group accepts only VAR and TYPE.
                return !this.IsGlobal && !this.IsInput && !this.IsOutput && !this.IsStructOrUnion;
            }
        }

        /// <summary>
        /// A declaration block found in the text, together with the group it belongs to and the
        /// declarations parsed from its body.
        /// </summary>
        public class Scope : ScopeInfo
        {
            /// <summary>
            /// Set by ParseVariablesCore from the group being parsed; it is null when ParseTypes
            /// parses a structure body. GenerateVariable creates variables through it.
            /// </summary>
            public IECObjectGroup Group { get; set; }

            /// <summary>
            /// Filled by ParseVariables, one Definition per declaration in source order; each
            /// Definition points back here through its Scope property.
            /// </summary>
            public List<Definition> Variables { get; private set; }

            public Scope(string text, int offset)
                : base(text, offset)
            {
                Variables = new List<Definition>();
            }

            /// <summary>
            /// Called by ParseVariablesCore when it finds the end tag. The length runs from the
            /// first character of the start tag through the last character of the end tag.
            /// </summary>
            public void SetLength(int length)
            {
                SegmentLength = length;
            }

            /// <summary>
            /// Splits the block body into Definition objects. A regex match consumes one whole
            /// declaration and the comments right after it. Comments that stand before a
            /// declaration wait in a list until that declaration is matched. When nothing matches
            /// and no comment starts at that point, SyntaxCheck is run on the rest of the body to
            /// report the error. The project and warnings arguments turn on the name checks, and
            /// the type lists are passed through to SyntaxCheck.
            /// </summary>
            public void ParseVariables(string text, IList<ParserException> warnings, IEnumerable<string> allTypes,
                            IEnumerable<string> supportedTypes, IECContainer project, IECObjectGroup group)
            {
                // Cleared first so that parsing the same scope again does not add each declaration
                // twice.
                Variables.Clear();

                // The body is the scope text without its start and end tags. For example, "VAR x :
                // INT; END_VAR" at position 0 has length 20, so startAt is 3 and length is 20 - (3
                // + 7) = 10, which covers " x : INT; ".
                int startAt = SegmentPos + StartTag.Length;
                int length = SegmentLength - (StartTag.Length + EndTag.Length);
                // Holds comments read between declarations until the next declaration is matched;
                // they are then added to that declaration after its own trailing comments.
                List<TextSegment> comments = new List<TextSegment>();

                // The pattern starts with ^, and with this overload ^ is tied to startAt, so a
                // match must begin at the current position, with leading whitespace allowed.
                Match match = Definition.s_RegexDefinition.Match(text, startAt, length);
                // Each pass consumes a declaration or a comment and moves startAt and length
                // forward through RecalcLength; the loop ends when the body is used up or
                // SyntaxCheck has run.
                while (length > 0)
                {
                    if (match.Success)
                    {
                        Definition definition = new Definition(text, match.Index, match.Length) { Scope = this };
                        // A RETAIN written on the declaration takes priority. Otherwise a retain
                        // scope marks the declaration with the start-tag segment, so IsRetain is
                        // never null inside a retain scope.
                        if (match.Groups["retain"].Success)
                            definition.IsRetain = new TextSegment(text, match.Groups["retain"].Index, match.Groups["retain"].Length);
                        else if (this.IsRetain)
                            definition.IsRetain = new TextSegment(text, SegmentPos, StartTag.Length);
                        // The captured RW, R or W text is kept as a segment;
                        // getProperty_UnifiedAPIAccess turns it into an apiaccess_t later.
                        if (match.Groups["unified_api_access"].Success)
                            definition.UnifiedApiAccess = new TextSegment(text, match.Groups["unified_api_access"].Index, match.Groups["unified_api_access"].Length);
                        if (match.Groups["const"].Success)
                            definition.IsConstant = true;
                        // The name group may be empty because its pattern is lazy. For example, ":
                        // INT;" matches with an empty name, and the error is placed at that
                        // position with length 1.
                        if (match.Groups["name"].Success)
                        {
                            if (match.Groups["name"].Length == 0)
                                throw new ParserException(Localizable.StrVariableNameExpected, text, match.Groups["name"].Index, 1);
                            definition.Name = new TextSegment(text, match.Groups["name"].Index, match.Groups["name"].Length);

                            // Name checks run only when both a container and a warnings list are
                            // given. ParseTypes passes neither for structure bodies, so member
                            // names are then checked only later, in ValidateVariables.
                            if (project != null && warnings != null)
                                ValidateName(definition.Name, allTypes, project, group);
                        }
                        else
                            throw new ParserException(Localizable.StrVariableNameNotSpecified, text, match.Index, match.Length);

                        // Only the location after AT is stored (for example "%MW10"); the AT
                        // keyword is left out of the segment.
                        if (match.Groups["binding_location"].Success)
                            definition.Binding = new TextSegment(text, match.Groups["binding_location"].Index, match.Groups["binding_location"].Length);

                        // The regex captures ARRAY together with its dimension text, so a missing
                        // dimension group means the bracket contents did not match digits, commas,
                        // dots and spaces.
                        if (match.Groups["array"].Success)
                        {
                            definition.IsArray = true;
                            if (match.Groups["array_dim"].Success)
                                definition.Dimensions = new TextSegment(text, match.Groups["array_dim"].Index, match.Groups["array_dim"].Length);
                            else
                                throw new ParserException(Localizable.StrInvalidArrayDimensionsSpecified, text, match.Groups["array"].Index, match.Groups["array"].Length);
                        }
                        if (match.Groups["type"].Success)
                            definition.Type = new TextSegment(text, match.Groups["type"].Index, match.Groups["type"].Length);
                        else
                            throw new ParserException(Localizable.StrTypeNotSpecified, text, match.Index, match.Length);

                        // A ":=" with no value the regex can accept, for example "x : INT := ;",
                        // fails here at the ":=" position.
                        if (match.Groups["initialisation"].Success)
                        {
                            if (!match.Groups["initial_value"].Success)
                                throw new ParserException(Localizable.StrInitialValueNotSpecified, text, match.Groups["initialisation"].Index, match.Groups["initialisation"].Length);
                            definition.InitialValue = new TextSegment(text, match.Groups["initial_value"].Index, match.Groups["initial_value"].Length);
                        }

                        // The input, output and constant flags come from the block. A CONSTANT
                        // written on the declaration itself is kept even when the block is not
                        // constant.
                        definition.IsInput = this.IsInput;
                        definition.IsOutput = this.IsOutput;
                        if (!definition.IsConstant)
                            definition.IsConstant = this.IsConstant;
                        Variables.Add(definition);

                        // Moves past the declaration, including the whitespace the regex consumed
                        // after the ";".
                        RecalcLength(match.Index + match.Length, ref length, ref startAt);

                        // Comments right after a declaration belong to it, for example a "(* … *)"
                        // on the same line. The comment regex is also tied to startAt, so the loop
                        // stops at the first text that is not a comment.
                        Match comment = Definition.s_RegexComment.Match(text, startAt, length);
                        while (comment.Success)
                        {
                            if (comment.Groups["comment_text"].Success)
                            {
                                definition.Comments.Add(new TextSegment(text, comment.Groups["comment_text"].Index, comment.Groups["comment_text"].Length));
                                RecalcLength(comment.Index + comment.Length, ref length, ref startAt);
                            }
                            comment = Definition.s_RegexComment.Match(text, startAt, length);
                        }
                        // Comments gathered before the declaration come after its trailing
                        // comments in Comments, and the pending list is emptied for the next
                        // declaration.
                        definition.Comments.AddRange(comments);
                        comments.Clear();

                        // A new match is attempted only while body text remains; at length 0 the
                        // outer loop ends.
                        if (length > 0)
                            match = Definition.s_RegexDefinition.Match(text, startAt, length);
                    }
                    else
                    {
                        // The regex failed here, so the next word is read with comment markers as
                        // stop tokens to tell a comment apart from bad syntax.
                        int wordStart = 0, wordLength = 0;
                        bool isStopToken = false;
                        string word = STParser.EatWord(text, startAt, length, out wordStart, out wordLength, out isStopToken, IsCommentToken);
                        // Only an opening marker starts a comment here. A lone "*)" or any other
                        // word goes to SyntaxCheck instead.
                        if (!String.IsNullOrEmpty(word) && (word == STParser.COMMENT || word == "(*"))
                        {
                            string comment = STParser.EatComment(text, wordStart,
                                                           length - (wordStart - startAt));
                            // The stored segment starts after the comment marker, so wordStart +
                            // wordLength skips "//" or "(*", and its length leaves out both the
                            // opening and the closing marker.
                            string closer = word == "(*" ? "*)" : "\n";
                            int closerLength = comment.EndsWith(closer) ? closer.Length : 0;
                            comments.Add(new TextSegment(text, wordStart + wordLength, Math.Max(0, comment.Length - wordLength - closerLength)));
                            // The position moves past the whole comment, markers included, even
                            // though the stored segment leaves them out.
                            RecalcLength(wordStart + comment.Length, ref length, ref startAt);
                            if (length > 0)
                                match = Definition.s_RegexDefinition.Match(text, startAt, length);
                        }
                        else
                        {
                            // SyntaxCheck throws a ParserException at the first token it cannot
                            // accept. If it returns without throwing, parsing stops here and the
                            // rest of the body is not read.
                            SyntaxCheck(text, startAt, length, allTypes, supportedTypes, project, group);
                            break;
                        }
                    }
                }
            }

            // Skip the expression in brackets.
            // Return true if this is done.
            // Precondition : currentOffset is just after the open bracket to be processed.
            // Postcondition : currentOffset is the end of the expression in the brackets.
            private bool EatExpressionInBrackets(string text, ref int currentOffset, ref int remainingLength,
                                                   char openBracket, char closeBracket)
            {
                // With isAfterOpenBracket the count starts at 1, so the result is the bracket that
                // balances the one already consumed. For example, in "(1, (2))" with currentOffset
                // 1, the result is 7; currentOffset becomes 8 and remainingLength drops by 7.
                int closeBracketPos = FindCloseBracket(text, currentOffset, openBracket, closeBracket, true);
                // FindCloseBracket returns -1 when the brackets never balance, and the caller then
                // reports a missing initial value.
                if (closeBracketPos >= currentOffset)
                {
                    int saveCurrentOffset = currentOffset;
                    currentOffset = closeBracketPos + 1;
                    remainingLength -= (currentOffset - saveCurrentOffset);
                    return true;
                }
                return false;
            }

            /// <summary>
            /// A token state machine over one declaration, used only to produce a precise error
            /// after the regex has failed. Flags record which modifiers have been seen, whether the
            /// name and type have been read, whether a value must follow ":=", and whether a
            /// separator (":" or ";") is the next legal token. It stops at the first ";", so only
            /// the first unmatched declaration is checked.
            /// </summary>
            private void SyntaxCheck(string text, int offset, int length, IEnumerable<string> allTypes, IEnumerable<string> supportedTypes, IECContainer project, IECObjectGroup group)
            {
                bool isRetainEncountered = false;
                bool isConstEncountered = false;
                bool isVariableNameEncountered = false;
                bool isVariableTypeEncountered = false;
                bool isARRAYEncountered = false;
                bool isInitialisationValueEncountered = false;
                // Set after ":=", so that the next token must be the initial value.
                bool isEqualsExpected = false;
                // Set after the name, after the type and after a value; the next plain word is
                // then out of place, and only ":", ":=" or ";" may follow.
                bool isColonExpected = false;
                bool isUnifiedAPIAccessSpecified = false;

                // tempLength and currentOffset move together, so currentOffset + tempLength stays
                // equal to offset + length.
                int tempLength = length;
                int currentOffset = offset;

                while (tempLength > 0)
                {
                    int wordStart = 0, wordLength = 0;
                    bool isStopToken = false;
                    // The stop set covers comment markers, ":=", ":", ";", "(", ")", "[" and "]".
                    // ":=" is tested before ":", so an assignment comes back as one token.
                    string word = STParser.EatWord(text, currentOffset, tempLength, out wordStart, out wordLength, out isStopToken, IsCommentSeparatorArrayOrBracketToken);
                    // An empty word means only whitespace is left; the checks after the loop then
                    // decide whether the declaration was complete.
                    if (String.IsNullOrEmpty(word))
                        break;

                    // Moves past the word just read.
                    int saveOffset = currentOffset;
                    currentOffset = wordStart + wordLength;
                    tempLength -= (currentOffset - saveOffset);

                    if (isStopToken)
                    {
                        // After ":=", a bracket starts a bracketed value that is skipped whole,
                        // for example "(1, 2)" or "[1, 2]". Any other stop token, such as ";"
                        // right after ":=", is reported as a missing value.
                        if (isEqualsExpected)
                        {
                            if ((word == OPENBRACKET && EatExpressionInBrackets(text, ref currentOffset, ref tempLength, '(', ')'))
                                || (word == OPENARRAYBRACKET && EatExpressionInBrackets(text, ref currentOffset, ref tempLength, '[', ']')))
                            {
                                isInitialisationValueEncountered = true;
                                isEqualsExpected = false;
                                isColonExpected = true;
                            }
                            else
                                throw new ParserException(Localizable.StrExpectingInitialValue, text, wordStart, wordLength);
                        }
                        else if (word == COLON)
                        {
                            // A ":" where none is expected. The message names the first missing
                            // part: the name, then the type, then the generic separator error.
                            if (!isColonExpected)
                            {
                                if (!isVariableNameEncountered)
                                    throw new ParserException(Localizable.StrVariableNameExpected, text, wordStart, wordLength);
                                if (!isVariableTypeEncountered)
                                    throw new ParserException(Localizable.StrVariableTypeExpected, text, wordStart, wordLength);
                                throw new ParserException(Localizable.Str_Expected, text, wordStart, wordLength);
                            }
                            // After both the name and the type, a second ":" is not accepted, even
                            // where a separator would be. Otherwise the flag is cleared so that
                            // the type can follow.
                            if (isVariableNameEncountered & isVariableTypeEncountered)
                                throw new ParserException(Localizable.Str_Or_Expected, text, wordStart, wordLength);
                            isColonExpected = false;
                        }
                        else if (word == SEPARATOR)
                        {
                            // ";" ends the declaration and requires a name and a type. The loop
                            // stops here, so a later declaration in the body is never checked.
                            if (!isVariableNameEncountered)
                                throw new ParserException(Localizable.StrVariableNameExpected, text, wordStart, wordLength);
                            if (!isVariableTypeEncountered)
                                throw new ParserException(Localizable.StrVariableTypeExpected, text, wordStart, wordLength);
                            isColonExpected = false;
                            break;
                        }
                        else if (word == EQUALS)
                        {
                            // ":=" before the type has been read reports the missing part. A
                            // second ":=" after a value reports the value as already given.
                            if (!isColonExpected)
                            {
                                if (!isVariableNameEncountered)
                                    throw new ParserException(Localizable.StrVariableNameExpected, text, wordStart, wordLength);
                                if (!isVariableTypeEncountered)
                                    throw new ParserException(Localizable.StrVariableTypeExpected, text, wordStart, wordLength);
                            }
                            else if (isInitialisationValueEncountered)
                                throw new ParserException(Localizable.StrInitialValueAlreadySpecified, text, wordStart, wordLength);
                            // From here the next token must be the initial value, either as a word
                            // or in brackets.
                            isEqualsExpected = true;
                        }
                        else
                            throw new ParserException(Localizable.StrUnrecognizedVariableDeclarationSyntax, text, offset, length);
                    }
                    else
                    {
                        // A plain word where a separator is expected, as in "x INT;", fails at the
                        // word "INT".
                        if (isColonExpected)
                            throw new ParserException(Localizable.Str_Expected, text, wordStart, wordLength);
                        // Check for RETAIN.
                        if (String.Equals(word, RETAIN, StringComparison.OrdinalIgnoreCase)
                            || String.Equals(word, PERSISTENT, StringComparison.OrdinalIgnoreCase))
                        {
                            // RETAIN and PERSISTENT are accepted in any case. A repeat is skipped
                            // without an error, unlike a repeated CONSTANT or ARRAY.
                            if (!isRetainEncountered)
                            {
                                isRetainEncountered = true;
                                isColonExpected = false;
                            }
                            continue;
                        }
                        // UAPI may be given only once. The access mode after it is matched with
                        // s_RegexUAPI, starting from the first letter of "UAPI".
                        if (String.Equals(word, "UAPI", StringComparison.OrdinalIgnoreCase))
                        {
                            if (isUnifiedAPIAccessSpecified)
                                throw new ParserException("UAPI modifier already specified!", text, wordStart, wordLength);
                            // currentOffset - wordLength is wordStart, because currentOffset was
                            // set to the end of the word above.
                            Match matchunified = Definition.s_RegexUAPI.Match(text, currentOffset - wordLength, tempLength + wordLength);
                            // On a match, the position jumps to the end of the match; when there
                            // is no match, the word is skipped and the flag stays clear.
                            if (matchunified.Success)
                            {
                                isUnifiedAPIAccessSpecified = true;
                                saveOffset = currentOffset;
                                currentOffset = matchunified.Index + matchunified.Length;
                                tempLength -= (currentOffset - saveOffset);
                                isColonExpected = false;
                            }
                            continue;
                        }
                        // Check for CONSTANT.
                        if (String.Equals(word, CONSTANT, StringComparison.OrdinalIgnoreCase))
                        {
                            // CONSTANT may appear only once per declaration.
                            if (!isConstEncountered)
                            {
                                isConstEncountered = true;
                                isColonExpected = false;
                            }
                            else
                                throw new ParserException(Localizable.StrCONSTANTModifierAlreadySpecified, text, wordStart, wordLength);
                            continue;
                        }
                        // Check for ARRAY.
                        if (String.Equals(word, ARRAY, StringComparison.OrdinalIgnoreCase))
                        {
                            // ARRAY must be followed by "[lower..upper, …] OF ". The anchored
                            // s_RegexArray consumes that whole prefix, so the type word comes
                            // next.
                            if (isARRAYEncountered)
                                throw new ParserException(Localizable.StrARRAYModifiedAlreadySpecified, text, wordStart, wordLength);

                            // The match starts again at the word start so that the pattern's ^
                            // lines up with "ARRAY".
                            Match match = Definition.s_RegexArray.Match(text, currentOffset - wordLength, tempLength + wordLength);
                            if (match.Success)
                            {
                                isARRAYEncountered = true;
                                saveOffset = currentOffset;
                                currentOffset = match.Index + match.Length;
                                tempLength -= (currentOffset - saveOffset);
                                isColonExpected = false;
                            }
                            else
                                throw new ParserException(Localizable.StrInvalidARRAYDefinition, text, wordStart, wordLength);
                            continue;
                        }
                        // Check for the variable name.
                        if (!isVariableNameEncountered && allTypes != null)
                        {
                            // ValidateName throws for keywords, names already used, type names
                            // and, in global groups, names that are not global symbols.
                            ValidateName(new TextSegment(text, wordStart, wordLength), allTypes, project, group);
                            isVariableNameEncountered = true;
                            isColonExpected = true;
                            continue;
                        }
                        // Check for the variable type.
                        if (!isVariableTypeEncountered && allTypes != null)
                        {
                            // Null warnings means only an unknown type or a bad STRING length
                            // throws here; the unsupported-type warnings are not produced.
                            ValidateType(new TextSegment(text, wordStart, wordLength), allTypes, supportedTypes, null);
                            isVariableTypeEncountered = true;
                            isColonExpected = true;
                            continue;
                        }
                        // A third plain word is accepted as the value only after ":=", as in "x :
                        // INT := 5". Without ":=" it reports that ":=" must come before the value.
                        if (!isInitialisationValueEncountered)
                        {
                            if (isEqualsExpected)
                            {
                                isInitialisationValueEncountered = true;
                                isEqualsExpected = false;
                                isColonExpected = true;
                                continue;
                            }
                            else
                                throw new ParserException(Localizable.Str_ExpectedBeforeInitialValue, text, wordStart, wordLength);
                        }
                        // Any word after name, type and value cannot be placed, for example "x :
                        // INT := 5 6;".
                        throw new ParserException(String.Format(Localizable.StrUnrecognizedToken_0_, word), text, wordStart, wordLength);
                    }
                }
                // The body ended within a declaration: a ":=" still waits for its value, or a
                // separator is still due after the last word.
                if (isEqualsExpected)
                    throw new ParserException(Localizable.StrInitialValueExpected, text, currentOffset, tempLength);
                if (isColonExpected)
                    throw new ParserException(Localizable.Str_Expected, text, currentOffset, tempLength);
            }


            /// <summary>
            /// Checks a declared name and returns its text. The checks run in order: keyword,
            /// constant or invalid identifier; symbol already used; clash with a type name; and,
            /// for global groups, presence among the global project symbols. Whenever project is
            /// given, group must be given too, because group is read to build the symbol query.
            /// </summary>
            private static string ValidateName(TextSegment segment, IEnumerable<string> types, IECContainer project, IECObjectGroup group)
            {
                // The name is the raw segment text, without trimming or case folding.
                string name = getProperty_Name(segment);

                bool validName;
                // CompilerNode reports both whether the word is reserved and whether it is a valid
                // identifier; either result rejects the name.
                if (CompilerNode.IsConstantOrKeyword(name, out validName) || !validName)
                    throw new ParserException(Localizable.StrErrVariableName, segment.Text, segment.SegmentPos, segment.SegmentLength);

                // The delegate narrows which existing symbols count as a clash: variables of this
                // same group, or any symbol when the group is global.
                if (project != null
                    && project.IsProjectSymbol(name, group.IsGlobalTaskOrRetain,
                                               delegate(IECObject v)
                                               {
                                                   return (v is IECObjectVariable && (v as IECObjectVariable).Group == group) || group.IsGlobal;
                                               }
                    )
                 )
                    throw new ParserException(Localizable.IDSTL_SYMBOLALREADYUSED, segment.Text, segment.SegmentPos, segment.SegmentLength);

                // A variable may not share a name with a known type, compared without case; for
                // example "int" clashes with "INT".
                if (types != null && types.FirstOrDefault(t => String.Equals(t, name, StringComparison.InvariantCultureIgnoreCase)) != null)
                    throw new ParserException(String.Format(Localizable.Str_0_IsATypeNameAndCanNotBeUsedForAVariableName, name), segment.Text, segment.SegmentPos, segment.SegmentLength);

                // In a global group, the name must already be a global project symbol known to the
                // project's GlobalVariablesManager. This reads project.Project, so it needs a
                // non-null project.
                if (group != null && group.IsGlobal)
                {
                    // The delegate limits the lookup to global variables.
                    if (!GlobalVariablesManager.ManagerForProject(project.Project).IsGlobalProjectSymbol(name,
                                            delegate(IECObject v)
                                            {
                                                return (v is IECObjectVariable && (v as IECObjectVariable).IsGlobal);
                                            }))
                        throw new ParserException(String.Format(Localizable.StrName_0__IsNotValidGlobalVariableName, name), segment.Text, segment.SegmentPos, segment.SegmentLength);
                }

                // The returned name is used as the key in ValidateVariableName's duplicate map.
                return name;
            }

            /// <summary>
            /// Returns the normalised type name. It throws when the type is not in the known types,
            /// and it adds warnings, when a list is given, for types the group's container does not
            /// support or that are missing from supportedTypes.
            /// </summary>
            private string ValidateType(TextSegment segment, IEnumerable<string> types, IEnumerable<string> supportedTypes, IList<ParserException> warnings)
            {
                // getProperty_Type already turns a sized STRING into the plain STRING name, so the
                // length does not take part in the lookup.
                string type = getProperty_Type(segment);
                if (SystemDataTypes.String.IsMatchType(type))
                    type = SystemDataTypes.STRING;

                // Known types are compared without case; with null types every name passes.
                if (types != null && types.FirstOrDefault(t => String.Compare(t, type, true) == 0) == null)
                    throw new ParserException(String.Format(Localizable.StrUnknownVariableType_0_, type), segment.Text, segment.SegmentPos, segment.SegmentLength);
                // Both support checks only warn, so an unsupported type still parses.
                if (warnings != null)
                {
                    if (Group != null && !Group.Container.IsSupportedType(type))
                        warnings.Add(new ParserException(String.Format(Localizable.StrUnknownVariableType_0_, type), segment.Text, segment.SegmentPos, segment.SegmentLength));
                    if (supportedTypes != null && supportedTypes.FirstOrDefault(t => String.Compare(t, type, true) == 0) == null)
                        warnings.Add(new ParserException(String.Format(Localizable.StrUnsupportedVariableType_0_, type), segment.Text, segment.SegmentPos, segment.SegmentLength));
                }
                // Called only for its check: a STRING length outside 0–255 throws; the value
                // itself is not used here.
                getProperty_StringLength(segment);
                return type;
            }

            /// <summary>
            /// Runs the per-variable checks for this scope, then checks that there is auto-binding
            /// space for the variables that need it. Binding overlap is tracked in two sets of maps
            /// from binding type to index to bit mask. currentBindingMappings records the explicit
            /// bindings seen so far in this text, and existingBindingMappings is loaded once, on
            /// the first explicit binding, from the variables already in the project.
            /// variablesCounterMap is shared by all scopes of one parse.
            /// </summary>
            public void ValidateVariables(IEnumerable<Scope> scopes, IList<ParserException> warnings,
                IEnumerable<string> allTypes,
                IEnumerable<string> supportedTypes, IProject project, IECContainer iecProject,
                IECObjectGroup group, Dictionary<string, STParser.Definition> variablesCounterMap)
            {
                // Left null until CheckForDuplicateBindings first needs it; it is passed by ref so
                // that the project is scanned only once per call.
                Dictionary<BindingType, Dictionary<int, ulong>> existingBindingMappings = null;
                // One map per binding type that can take part in overlap checks, keyed by binding
                // index, with the bits already used at that index.
                var currentBindingMappings = new Dictionary<BindingType, Dictionary<int, ulong>>
                {
                    {BindingType.AW, new Dictionary<int, ulong>()},
                    {BindingType.VR, new Dictionary<int, ulong>()},
                    {BindingType.TABLE, new Dictionary<int, ulong>()},
                    {BindingType.TacMem, new Dictionary<int, ulong>()},
                    {BindingType.EINF, new Dictionary<int, ulong>()},
                    {BindingType.MRM, new Dictionary<int, ulong>()},
                    {BindingType.DM, new Dictionary<int, ulong>()},
                    {BindingType.Profile, new Dictionary<int, ulong>()},
                };

                // Collects every RETAIN declaration, bound or not; ValidateVariablesAutoBindings
                // later counts only those without an AT location.
                var retainWithoutBinding = new List<Definition>();
                // Collects every declaration with a UAPI mode, for the TABLE space check.
                var unifiedAPIWithoutBinding = new List<Definition>();

                foreach (var v in this.Variables)
                {
                    // The name check comes first, so a duplicate name is reported before any
                    // problem with the type or binding.
                    ValidateVariableName(v, scopes, allTypes, iecProject, group, variablesCounterMap);
                    var type = ValidateType(v.Type, allTypes, supportedTypes, warnings);
                    if (v.IsArray)
                    {
                        // Parsed only so that a bad dimension throws: more than three dimensions,
                        // or a range not written as 0..n.
                        var dimensions = getProperty_Dimensions(v.Dimensions);
                    }

                    // Validates both the comment binding and the AT binding, and records explicit
                    // bindings for overlap checks.
                    ValidateVariableBinding(v, type, warnings, project, iecProject, group, currentBindingMappings, ref existingBindingMappings);
                    ValidateVariableInitialValue(v, type, warnings, group);
                    ValidateVariableUnifiedAPI(v, type, warnings, group);
                    ValidateVariableComment(v, group);

                    // IsRetain is set by a RETAIN or PERSISTENT on the declaration or by a retain
                    // scope.
                    if (v.IsRetain != null)
                        retainWithoutBinding.Add(v);
                    // Any UAPI mode other than NONE needs TABLE auto-binding space.
                    if (getProperty_UnifiedAPIAccess(v.UnifiedApiAccess) != apiaccess_t.NONE)
                        unifiedAPIWithoutBinding.Add(v);
                }
                // The space checks need a project and its binding managers; without one, only the
                // per-variable checks above apply.
                if (project != null)
                {
                    // When any scope of the text is global, the global segment size is used;
                    // otherwise the size of the group's existing unbound retain variables is used.
                    var isGlobalList = scopes.Any(x => x.IsGlobal);
                    // RETAIN variables take VR space and UAPI variables take TABLE space. The
                    // error points at the modifier of the first variable collected.
                    if (retainWithoutBinding.Any() && !ValidateVariablesAutoBindings(isGlobalList, project, group, retainWithoutBinding, BindingType.VR))
                        throw new ParserException("No more free VR entries!", retainWithoutBinding.First().IsRetain.Text, retainWithoutBinding.First().IsRetain.SegmentPos, retainWithoutBinding.First().IsRetain.SegmentLength);
                    if (unifiedAPIWithoutBinding.Any() && !ValidateVariablesAutoBindings(isGlobalList, project, group, unifiedAPIWithoutBinding, BindingType.TABLE))
                        throw new ParserException("No more free TABLE entries!", unifiedAPIWithoutBinding.First().UnifiedApiAccess.Text, unifiedAPIWithoutBinding.First().UnifiedApiAccess.SegmentPos, unifiedAPIWithoutBinding.First().UnifiedApiAccess.SegmentLength);
                }
            }

            /// <summary>
            /// Runs ValidateName, then rejects a second declaration of the same name within the
            /// same scope. Map keys use the default case-sensitive string comparison, so only
            /// identical spellings collide here. A name reused in a different scope passes and
            /// replaces the map entry.
            /// </summary>
            private static void ValidateVariableName(Definition definition, IEnumerable<Scope> scopes, IEnumerable<string> allTypes, IECContainer project, IECObjectGroup group, Dictionary<string, Definition> variableCounterMap)
            {
                string name = ValidateName(definition.Name, allTypes, project, group);
                if (variableCounterMap != null)
                {
                    Definition possibleDefinitionWithSameName = null;
                    // The identity test lets the same Definition be validated twice without
                    // colliding with itself.
                    if (variableCounterMap.TryGetValue(name, out possibleDefinitionWithSameName) &&
                        possibleDefinitionWithSameName != definition &&
                        possibleDefinitionWithSameName.Scope == definition.Scope)
                    {
                        throw new ParserException(Localizable.IDSTL_SYMBOLALREADYUSED, definition.Name.Text, definition.Name.SegmentPos, definition.Name.SegmentLength);
                    }
                    // The latest declaration of each name is the one kept in the map.
                    variableCounterMap[name] = definition;
                }
            }


            /// <summary>
            /// Builds the declaration's binding, if any, and checks it. A $profile/$embed pair in
            /// the comments gives one binding; an AT location replaces it even when the location
            /// cannot be parsed. The binding must not be on a function-block instance, must support
            /// the type and any array, must lie outside the auto-binding range and must not overlap
            /// another binding. RETAIN and UAPI also need auto-binding to be enabled in the
            /// project.
            /// </summary>
            private static void ValidateVariableBinding(Definition definition, string type, IList<ParserException> warnings, IProject project, IECContainer iecProject, IECObjectGroup group,
                Dictionary<BindingType, Dictionary<int, ulong>> currentBindingMappings,
                ref Dictionary<BindingType, Dictionary<int, ulong>> existingBindingMappings)
            {
                // Custom binding supplied in the comments.
                VariableBinding binding = null;
                // The segment that errors about the chosen binding point at: the $profile comment
                // or the AT location.
                TextSegment bindingSegment = null;
                // A binding from comments needs both a $profile=name and a $embed=properties
                // comment; either one alone is ignored.
                if (definition.Comments.Any())
                {
                    TextSegment profileseg = null;
                    TextSegment propertiesseg = null;
                    // getProperty_FromComments returns the first comment with a non-empty match,
                    // along with that comment's segment.
                    string profileName = getProperty_FromComments(definition.Comments, Definition.s_RegexEmbeddedProfile, "name", out profileseg);
                    string properties = getProperty_FromComments(definition.Comments, Definition.s_RegexEmbeddedProperties, "properties", out propertiesseg);
                    try
                    {
                        // A group is needed to reach the project's global data that the factory
                        // uses.
                        if (group != null && (!String.IsNullOrEmpty(profileName) && !String.IsNullOrEmpty(properties)))
                        {
                            binding = VariableBindingFactory.MakeBinding(group.Container.Project.GlobalData, profileName, IECObjectVariable.TrimEmbeddedProfile(properties), definition.IsAutoBinding);
                            bindingSegment = profileseg;
                        }
                    }
                    catch (Exception ex)
                    {
                        // profileseg is set whenever MakeBinding ran, because the call happens
                        // only when a non-empty profile name was found.
                        throw new ParserException(Localizable.StrInvalidBindingSpecified, profileseg.Text, profileseg.SegmentPos, profileseg.SegmentLength, ex);
                    }
                }

                // Binding specified after the variable declaration.
                if (definition.Binding != null)
                {
                    // The AT binding replaces any binding built from comments, even when it comes
                    // back null.
                    binding = getProperty_Binding(definition.Binding, definition.IsAutoBinding, definition.IsRetain != null, iecProject?.Project);
                    // An unknown or incomplete location is only a warning, but the binding is then
                    // null or incomplete. When it is null, the checks below are skipped.
                    if (binding == null || !binding.IsComplete)
                    {
                        if (warnings != null)
                        {
                            string message = String.Format(Localizable.StrUnknownMemoryBindingSpecified_0_, definition.Binding.Text.Substring(definition.Binding.SegmentPos, definition.Binding.SegmentLength));

                            warnings.Add(new ParserException(message,
                                                             definition.Binding.Text, definition.Binding.SegmentPos,
                                                             definition.Binding.SegmentLength));
                        }
                    }
                    // From here on, errors about the binding point at the AT location.
                    bindingSegment = definition.Binding;
                }

                // If there is a binding to validate, then do it...
                if (binding != null)
                {
                    // The type list comes from the IEC container when there is one, and otherwise
                    // from the project's global data.
                    ITypeCompletionList typeCompletionList = null;
                    if (iecProject != null)
                    {
                        bool isRet;
                        // A type that is a function block cannot carry a binding.
                        if (iecProject.IsBlockOrFunction(null, type, out isRet, true))
                            throw new ParserException("Can not set a binding to a function block instance.", bindingSegment.Text, bindingSegment.SegmentPos, bindingSegment.SegmentLength);

                        // The completion list turns the type name into the definition the binding
                        // factory tests.
                        typeCompletionList = iecProject.GetTypeCompletionList();
                    }
                    else if (project != null && project.GlobalData != null)
                        typeCompletionList = project.GlobalData.GetTypeCompletionList();
                    // The binding factory decides which types it can hold. For example, a factory
                    // that does not support the type's definition rejects the declaration with the
                    // binding's title in the message.
                    if (typeCompletionList != null && !binding.Factory.SupportsType(typeCompletionList.GetTypeDefinition(type)))
                    {
                        throw new ParserException(
                            String.Format(Localizable.StrType_0_IsNotSupportedBy_1_Binding, type, binding.Title),
                            bindingSegment.Text, bindingSegment.SegmentPos, bindingSegment.SegmentLength);
                    }

                    // Arrays need a binding that supports them; the error points at the dimension
                    // text.
                    if (definition.IsArray && !binding.SupportsArrays)
                    {
                        throw new ParserException(String.Format(Localizable.StrArraysAreNotSupportedBy_0_Binding, binding.Title), definition.Dimensions.Text, definition.Dimensions.SegmentPos, definition.Dimensions.SegmentLength);
                    }

                    if (project != null && project.GlobalData != null)
                    {
                        // Only binding types with a manager have an auto-binding range to avoid.
                        var bindingManager = project.GetBindingManager(binding.VariableBindingType);
                        if (bindingManager != null)
                        {
                            // The value from CalculateSizeInBytes divided by 8 is the number of
                            // binding indexes the variable covers; the same division is used in
                            // the overlap checks.
                            var size = project.GlobalData.CalculateSizeInBytes(getProperty_Type(definition.Type), getProperty_StringLength(definition.Type).ToString(), getProperty_Dimensions(definition.Dimensions))/8;
                            // An explicit binding may not fall inside the range kept for auto
                            // bindings under the current mode.
                            if (bindingManager.IsInRange(binding, size, project.GlobalData.AutoBindingMode))
                            {
                                throw new ParserException(string.Format(Localizable.StrBinding_0_IsInRangeOfTheAutoBindings,
                                    binding.ToString()), bindingSegment.Text, bindingSegment.SegmentPos, bindingSegment.SegmentLength);
                            }
                        }

                        // Checks the binding against other bindings in this text and against
                        // bindings already in the project.
                        if (CheckForDuplicateBindings(definition, binding, project, group, currentBindingMappings, ref existingBindingMappings))
                        {
                            throw new ParserException(string.Format(Localizable.StrBinding_0_AlreadyUsed,
                                    binding.ToString()), bindingSegment.Text, bindingSegment.SegmentPos,bindingSegment.SegmentLength);   
                        }
                    }
                }

                // AUTO BINDING CHECK
                if (definition.IsRetain != null && project != null && project.GlobalData != null && project.GlobalData.AutoBindingMode == AutoBindingMode.DISABLED)
                    throw new ParserException("Auto Binding is disabled!", definition.IsRetain.Text, definition.IsRetain.SegmentPos, definition.IsRetain.SegmentLength);
                // UAPI access, like RETAIN just above, relies on auto binding, so it is refused
                // when the project has auto binding disabled.
                if (getProperty_UnifiedAPIAccess(definition.UnifiedApiAccess) != apiaccess_t.NONE && project != null && project.GlobalData != null && project.GlobalData.AutoBindingMode == AutoBindingMode.DISABLED)
                    throw new ParserException("Auto Binding is disabled!", definition.UnifiedApiAccess.Text, definition.UnifiedApiAccess.SegmentPos, definition.UnifiedApiAccess.SegmentLength);
            }

            /// <summary>
            /// Only adds warnings and never throws. With a null warnings list nothing is checked.
            /// </summary>
            private static void ValidateVariableInitialValue(Definition definition, string type, IList<ParserException> warnings, IECObjectGroup group)
            {
                if (definition.InitialValue != null && warnings != null)
                {

                    // A global group accepts the value but warns that it will be ignored.
                    if (group != null && group.IsGlobal)
                        warnings.Add(new ParserException(Localizable.StrInitialValuesOfGlobalVariablesAreIgnored, definition.InitialValue.Text,
                                         definition.InitialValue.SegmentPos, definition.InitialValue.SegmentLength));

                    // The value is checked as written, for example "16#FF" or "'abc'".
                    var expressionValue = definition.InitialValue.ToString();

                    // Types without a handler, such as user types, are not checked.
                    ISystemDataType typeHandler = SystemDataTypes.GetTypeByName(type);
                    if (typeHandler != null)
                    {
                        // A non-array value must be a valid expression for its type.
                        if (!definition.IsArray &&
                            !typeHandler.IsExpressionValid(expressionValue))
                        {
                            warnings.Add(new ParserException(
                                String.Format(Localizable.StrInitialValueIsNotValidForType_0_,
                                              type), definition.InitialValue.Text,
                                definition.InitialValue.SegmentPos, definition.InitialValue.SegmentLength));
                        }
                        // For an array, a bracketed list such as "[1, 2, 3]" is not checked. A
                        // single value such as "0" is checked against the element type and
                        // reported as "ARRAY of" that type.
                        if (definition.IsArray)
                        {
                            // Both brackets must be present for the value to count as a list.
                            if (!expressionValue.Contains("[") || !expressionValue.Contains("]"))
                                if (!typeHandler.IsExpressionValid(expressionValue))
                                    warnings.Add(new ParserException(
                                   String.Format(Localizable.StrInitialValueIsNotValidForType_0_,
                                                 "ARRAY of " + type), definition.InitialValue.Text,
                                   definition.InitialValue.SegmentPos, definition.InitialValue.SegmentLength));
                        }
                    }

                }
            }

            private static void ValidateVariableUnifiedAPI(Definition definition, string type, IList<ParserException> warnings, IECObjectGroup group)
            {
                if (definition.UnifiedApiAccess != null && warnings != null)
                {
                    ISystemDataType typeHandler = SystemDataTypes.GetTypeByName(type);
                    if (typeHandler != null)
                        definition.UnifiedApiAccess.ToString();
                }
            }

            /// <summary>
            /// Reads the $profile and $embed comments and builds their binding only so that a
            /// failure shows as a parser error at the $profile comment; the binding built is
            /// discarded.
            /// </summary>
            private static void ValidateVariableComment(Definition definition, IECObjectGroup group)
            {
                if (definition.Comments.Any())
                {
                    // Description
                    TextSegment comment;
                    // The description is read from the first $desc= comment.
                    string description = getProperty_FromComments(definition.Comments, Definition.s_RegexDescription, "text", out comment);

                    // Custom binding supplied in the comments.
                    TextSegment profileseg = null;
                    TextSegment propertiesseg = null;
                    // The same pair of comments that ValidateVariableBinding reads.
                    string profileName = getProperty_FromComments(definition.Comments, Definition.s_RegexEmbeddedProfile, "name", out profileseg);
                    string properties = getProperty_FromComments(definition.Comments, Definition.s_RegexEmbeddedProperties, "properties", out propertiesseg);
                    try
                    {
                        // Needs a profile name, properties and a group, as in
                        // ValidateVariableBinding.
                        if (group != null && (!String.IsNullOrEmpty(profileName) && !String.IsNullOrEmpty(properties)))
                            VariableBindingFactory.MakeBinding(group.Container.Project.GlobalData, profileName, IECObjectVariable.TrimEmbeddedProfile(properties), definition.IsAutoBinding);
                    }
                    catch (Exception ex)
                    {
                        throw new ParserException(Localizable.StrInvalidBindingSpecified, profileseg.Text, profileseg.SegmentPos, profileseg.SegmentLength, ex);
                    }
                }
            }

            /// <summary>
            /// Decides whether the given RETAIN or UAPI variables fit in the auto-binding space for
            /// one binding type. size adds up the variables that have no AT location; segmentSize
            /// is the space already taken. HasEnoughAutoSpace makes the final decision. This uses
            /// project.GlobalData, so the caller must have checked it is present.
            /// </summary>
            private static bool ValidateVariablesAutoBindings(bool isGlobal, IProject project, IECObjectGroup group, List<Definition> variables, BindingType bindingType)
            {
                var bindingManager = project.GetBindingManager(bindingType);
                // Declarations with an explicit location take no auto space. For example, two
                // unbound declarations for which CalculateSizeInBytes returns 32 each give 32 / 8
                // + 32 / 8 = 8.
                var size = variables.Where(x => x.Binding == null).Sum(vrVars =>
                    project.GlobalData.CalculateSizeInBytes(getProperty_Type(vrVars.Type),
                    getProperty_StringLength(vrVars.Type).ToString(), getProperty_Dimensions(vrVars.Dimensions)) / 8);
                // Stays 0 when the text is not global and no group is given.
                var segmentSize = 0;
                // A global text uses the manager's global segment size. Otherwise it is the size
                // of the group's existing unbound retain variables, with the same division by 8.
                if (isGlobal)
                    segmentSize = bindingManager.VirtualMemoryManager.GetGlobalSegmentSize();
                else if (group != null)
                    segmentSize = group.Variables
                        .Where(v => v.IsRetain && v.Binding == null)
                        .Sum(@var => project.GlobalData.CalculateSizeInBytes(@var.VariableType, @var.StringLength.ToString(), @var.Dimensions)) / 8;

                // The VirtualMemoryManager of the binding type compares the requested size with
                // the space already used.
                return bindingManager.VirtualMemoryManager.HasEnoughAutoSpace(size, segmentSize);
            }


            /// <summary>
            /// Returns true when the binding overlaps another one. The first pass adds the binding
            /// to currentBindingMappings and fails at once when its bits meet bits already taken by
            /// an earlier declaration in this text. The second pass gathers the existing project
            /// bindings at the same indexes, and the binding manager makes the final decision. For
            /// example, Index 10, size 2 and mask 0xFF take indexes 10 and 11; a later declaration
            /// at Index 11 with mask 0x0F then overlaps at 11.
            /// </summary>
            private static bool CheckForDuplicateBindings(Definition definition, VariableBinding binding,
                IProject project, IECObjectGroup group,
                Dictionary<BindingType, Dictionary<int, ulong>> currentBindingMappings,
                ref Dictionary<BindingType, Dictionary<int, ulong>> existingBindingMappings)
            {
                // With no project data or no binding there is nothing to compare, so no duplicate
                // is reported.
                if (project == null || project.GlobalData == null || binding == null)
                    return false;
                // The existing bindings are loaded on first use and then reused, through the ref
                // argument, for the rest of the ValidateVariables call.
                if (existingBindingMappings == null)
                {
                    // Built from the group's variables, or from the project's global variables
                    // when there is no group.
                    existingBindingMappings = GetExisitingBindingMappings(project, group);
                }

                // The number of consecutive indexes the variable covers, starting at
                // binding.Index.
                int size = project.GlobalData.CalculateSizeInBytes(
                    getProperty_Type(definition.Type),
                    getProperty_StringLength(definition.Type).ToString(),
                    getProperty_Dimensions(definition.Dimensions)) / 8;

                BindingType bindingType;
                // Retain and table classes are stored under VR and TABLE, so they share maps with
                // bindings of those types.
                if (binding.VariableBindingClass == BindingClass.COMMS_DATA_RETAIN)
                    bindingType = BindingType.VR;
                else if (binding.VariableBindingClass == BindingClass.COMMS_DATA_TABLE)
                    bindingType = BindingType.TABLE;
                else
                    bindingType = binding.VariableBindingType;

                // This map is shared across all declarations of one ValidateVariables call, so the
                // overlap seen here is between declarations of the same text.
                var bindingMapping = currentBindingMappings[bindingType];

                //Calculate mapping
                for (int i = 0; i < size; i++)
                {
                    // Each index the variable covers gets the same bit mask.
                    int index = binding.Index + i;
                    // VariableBitMask gives the bits the binding uses within one index; it is the
                    // same for every index of the variable.
                    ulong mask = SharedLibrary.Global.VariableBindingCheck.VariableBitMask(binding);
                    ulong uMask;
                    // A new index simply takes the mask; an index already in use must share no bit
                    // with it.
                    if (!bindingMapping.TryGetValue(index, out uMask))
                        uMask = mask;
                    else
                    {
                        // Any shared bit means two declarations of this text write the same
                        // location.
                        if ((mask & uMask) != 0)
                            return true;
                        uMask |= mask;
                    }

                    bindingMapping[index] = uMask;
                }
                // Collects the bits of existing project bindings at the indexes this binding
                // covers, in the form CheckForDuplicateAddresses expects.
                List<Binding.BindingIndexes> existingIndexes = new List<Binding.BindingIndexes>();

                // The existing mappings are only read here, never changed, so what is already in
                // the project does not grow during validation.
                bindingMapping = existingBindingMappings[bindingType];
                for (int i = 0; i < size; i++)
                {
                    int index = binding.Index + i;
                    ulong mask = SharedLibrary.Global.VariableBindingCheck.VariableBitMask(binding);
                    ulong uMask;
                    // Only indexes that already hold a project binding whose bits meet this mask
                    // are collected.
                    if (bindingMapping.TryGetValue(index, out uMask))
                    {
                        if ((mask & uMask) != 0)
                        {
                            // A full mask is recorded as one entry with bit -1. Otherwise there is
                            // one entry for each set bit of the existing mask; for example, mask
                            // 0x05 gives entries for bits 0 and 2.
                            if (uMask != ulong.MaxValue)
                            {
                                for (int bit = 0; bit < sizeof(ulong) * 8; bit++)
                                {
                                    if ((((ulong)uMask) & (1UL << bit)) != 0)
                                        existingIndexes.Add(new Binding.BindingIndexes(index, 1, bit));
                                }
                            }
                            else
                                existingIndexes.Add(new Binding.BindingIndexes(index, 1, -1));
                        }
                    }
                }

                // The final decision is made by the manager of the binding's own type, not the
                // type it was stored under.
                var manager = project.GetBindingManager(binding.VariableBindingType);
                if (manager != null && manager.CheckForDuplicateAddresses(binding, size, existingIndexes))
                    return true;
                return false;
            }

            /// <summary>
            /// Builds the per-type index-to-mask maps from variables already in the project, in the
            /// same shape as currentBindingMappings. Only complete, non-auto bindings count,
            /// because auto bindings are placed by the binding manager.
            /// </summary>
            private static Dictionary<BindingType, Dictionary<int, ulong>> GetExisitingBindingMappings(IProject project, IECObjectGroup group)
            {
                var retval = new Dictionary<BindingType, Dictionary<int, ulong>>
                {
                    {BindingType.AW, new Dictionary<int, ulong>()},
                    {BindingType.VR, new Dictionary<int, ulong>()},
                    {BindingType.TABLE, new Dictionary<int, ulong>()},
                    {BindingType.TacMem, new Dictionary<int, ulong>()},
                    {BindingType.EINF, new Dictionary<int, ulong>()},
                    {BindingType.MRM, new Dictionary<int, ulong>()},
                    {BindingType.DM, new Dictionary<int, ulong>()},
                    {BindingType.Profile, new Dictionary<int, ulong>()},
                };
                // The group's variables are used when a group is given; otherwise the project's
                // global variables are used.
                var variables = new List<IBindingTarget>();
                if (group != null)
                    variables.AddRange(group.Variables);
                else if (project != null && project.GlobalData != null)
                    variables.AddRange(project.GlobalData.Variables);
                foreach (var v in variables)
                {
                    // Incomplete and auto bindings take no fixed location, so they are left out.
                    if (v.HasBinding && v.Binding.IsComplete && !v.Binding.IsAuto)
                    {
                        BindingType bindingType;
                        // RETAIN_VR is stored as VR and RETAINDATA as TABLE, in the same way
                        // CheckForDuplicateBindings folds classes.
                        if (v.Binding.VariableBindingType == BindingType.RETAIN_VR)
                            bindingType = BindingType.VR;
                        else if (v.Binding.VariableBindingType == BindingType.RETAINDATA)
                            bindingType = BindingType.TABLE;
                        else
                            bindingType = v.Binding.VariableBindingType;

                        // Unsupported binding types take part in no overlap check.
                        if (bindingType != BindingType.UNSUPPORTED)
                        {
                            var bindingMapping = retval[bindingType];

                            // The same size rule as for new declarations: CalculateSizeInBytes
                            // divided by 8 gives the number of indexes.
                            var size = v.Manager.CalculateSizeInBytes(v.VariableType, v.StringLength, v.Dimensions) / 8;
                            for (int i = 0; i < size; i++)
                            {
                                int index = v.Binding.Index + i;
                                ulong mask = SharedLibrary.Global.VariableBindingCheck.VariableBitMask(v.Binding);
                                ulong uMask;
                                if (!bindingMapping.TryGetValue(index, out uMask))
                                    uMask = mask;
                                else
                                {
                                    // Existing bindings are combined without any conflict test;
                                    // only new declarations are checked against them.
                                    uMask |= mask;
                                }

                                bindingMapping[index] = uMask;
                            }
                        }

                    }
                }
                return retval;
            }

            public override string ToString()
            {
                // The whole block from the start tag through the end tag. The ScopeTags templates
                // have empty text and length 0, so they give an empty string.
                return Text == null ? String.Empty : Text.Substring(SegmentPos, SegmentLength);
            }
        }

        /// <summary>
        /// Base class for a type declared in a TYPE block. It keeps the type name, the comment text
        /// gathered before it and its position in the source. Serialize writes a &lt;type&gt;
        /// element wrapping an element named by TypeName, and subclasses add their parts to that
        /// inner element.
        /// </summary>
        public abstract class TypeDefinition : TextSegment
        {
            private string _name;

            private string _comment;

            /// <summary>
            /// The inner XML element name; subclasses find their element again by this name.
            /// </summary>
            protected abstract string TypeName { get; }

            /// <summary>
            /// The length starts at 0; only StructTypeDefinition gets SetLength, to cover the
            /// structure body.
            /// </summary>
            public TypeDefinition(string name, string text, int offset, string comment)
                : base(text, offset, 0)
            {
                _name = name;
                _comment = comment;
            }

            /// <summary>
            /// Sets how much source text the type covers; ParseTypes calls it with the end of the
            /// structure body.
            /// </summary>
            public void SetLength(int length)
            {
                SegmentLength = length;
            }

            public string Name { get { return _name; } }

            /// <summary>
            /// The comment element is always written, empty when no comment came before the type.
            /// </summary>
            public virtual XElement Serialize()
            {
                XElement type = new XElement("type");
                XElement elem = new XElement(TypeName);

                elem.Add(new XElement("name", _name));

                elem.Add(new XElement("comment", _comment));

                type.Add(elem);
                return type;
            }
        }

        /// <summary>
        /// An enumerated type such as "Color : (Red, Green, Blue);". It keeps the raw
        /// comma-separated entries and parses each one again when serializing.
        /// </summary>
        private class EnumTypeDefinition : TypeDefinition
        {
            /// <summary>
            /// Matches a name of word characters with an optional ":= value". For example, "Red :=
            /// 1" gives the name "Red" and the value "1". The pattern is not anchored, so the first
            /// run of word characters is taken as the name.
            /// </summary>
            public static Regex s_regexValue = new Regex(@"\s*(?<name>[\w_\d]+)\s*(?<value_group>:=\s*(?<value>.+))?\s*", RegexOptions.IgnoreCase | RegexOptions.Compiled | RegexOptions.Singleline);

            /// <summary>
            /// The raw pieces after splitting on commas, leading spaces included; ParseEnumValue
            /// trims them through the regex.
            /// </summary>
            private IEnumerable<string> _values;
            public EnumTypeDefinition(string name, string text, int offset, IEnumerable<string> values, string comment)
                : base(name, text, offset, comment)
            {
                _values = values;
            }

            protected override string TypeName { get { return "enumerated"; } }

            /// <summary>
            /// Returns false only when the entry holds no word character at all, for example "" or
            /// "  ". Both outputs are then empty.
            /// </summary>
            public static bool ParseEnumValue(string pair, out string name, out string value)
            {
                name = value = String.Empty;
                Match match = s_regexValue.Match(pair);

                if (!match.Success)
                    return false;
                name = match.Groups["name"].Value;
                if (match.Groups["value"].Success)
                    value = match.Groups["value"].Value;
                return true;
            }


            /// <summary>
            /// Adds one &lt;value&gt; per usable entry. Entries that fail to parse or have no name
            /// are skipped, and a &lt;value&gt; child for the number is written only when one was
            /// given.
            /// </summary>
            public override XElement Serialize()
            {
                XElement type = base.Serialize();
                XElement values = new XElement("values");
                foreach (string pair in _values)
                {
                    string name = String.Empty;
                    string value = String.Empty;
                    if (!ParseEnumValue(pair, out name, out value))
                        continue;
                    if (String.IsNullOrEmpty(name))
                        continue;

                    XElement deafValue = new XElement("value");

                    XElement enumName = new XElement("name", name);
                    deafValue.Add(enumName);

                    if (!String.IsNullOrEmpty(value))
                    {
                        XElement enumValue = new XElement("value", value);
                        deafValue.Add(enumValue);
                    }

                    values.Add(deafValue);
                }
                // The inner element created by the base Serialize, found by TypeName.
                XElement enumElement = type.Element(TypeName);
                if (enumElement != null)
                    enumElement.Add(values);
                return type;
            }
        }

        /// <summary>
        /// A bit-field type such as "Flags : WORD (Ready:0, Busy:1);": a base type plus named bit
        /// positions.
        /// </summary>
        private class BitFieldTypeDefinition : TypeDefinition
        {
            private string _baseType;
            private IEnumerable<string> _bits;

            /// <summary>
            /// Splits one "name:bit" entry. It returns true with a warning for partial input, and
            /// leaves the decision on what to keep to the caller. For example, "Ready:0" gives
            /// Ready and "0" with no warning; "Busy" gives Busy, an empty bit and a missing-index
            /// warning; "X:a" gives an invalid-index warning.
            /// </summary>
            public static bool GetBitValues(string value, out string name, out string bit, out string warning)
            {
                name = bit = warning = string.Empty;
                // Split always returns at least one element, so an entry without ":" lands in case
                // 1.
                var values = value.Split(':');
                switch (values.Length)
                {
                    case 0:
                        warning = string.Format(Localizable.StrInvalidBitFieldValueSpecified_0_, value);
                        return false;
                    // Without ":" only the name is known, and the bit index is left empty.
                    case 1:
                        warning = string.Format(Localizable.StrMissingBitIndexForBitNamed_0_, values[0].Trim());
                        name = values[0].Trim();
                        return true;
                }
                // The pair comes from a list split at commas, so the spaces after a comma are left
                // on the name: "Ready:0, Busy:1" gives " Busy:1", trimmed to "Busy".
                name = values[0].Trim();
                bit = values[1].Trim();
                // Anything after a second ":" is ignored, for example "X:1:2" keeps bit "1" with a
                // warning.
                if (values.Length > 2)
                    warning = string.Format(Localizable.StrAdditionalValuesForBit_0_WillBeIgnored_, name);
                int ivalue;
                // A bit that is not an integer replaces any warning about extra values with an
                // invalid-index warning.
                if (!int.TryParse(bit, out ivalue))
                    warning = string.Format(Localizable.StrInvalidBitIndexValue_0_, bit);
                return true;
            }

            public BitFieldTypeDefinition(string name, string text, int offset, string baseType, IEnumerable<string> bits,
                                          string comment)
                : base(name, text, offset, comment)
            {
                _baseType = baseType;
                _bits = bits;
            }

            protected override string TypeName { get { return "bitfield"; } }

            /// <summary>
            /// Writes the base type and a &lt;bit&gt; for each entry with a name and an integer
            /// bit. Entries with a warning but a usable number, such as "X:1:2", are kept.
            /// </summary>
            public override XElement Serialize()
            {
                XElement type = base.Serialize();
                XElement enumElement = type.Element(TypeName);
                if (enumElement != null)
                {
                    enumElement.Add(new XElement("base", _baseType));

                    XElement bitsElement = new XElement("bits");
                    foreach (string pair in _bits)
                    {
                        string name;
                        string value;
                        string warning;
                        int bit;
                        if (GetBitValues(pair, out name, out value, out warning))
                        {
                            // Parsing the bit here again drops entries whose index was not a
                            // number, such as "Busy" or "X:a".
                            if (string.IsNullOrEmpty(name) || !int.TryParse(value, out bit))
                                continue;
                            XElement bitElement = new XElement("bit");

                            bitElement.Add(new XElement("name", name));
                            bitElement.Add(new XElement("bit", bit));

                            bitsElement.Add(bitElement);
                        }
                    }
                    enumElement.Add(bitsElement);
                }

                return type;
            }
        }

        /// <summary>
        /// A STRUCT or UNION type whose members are the Definitions parsed from its body.
        /// </summary>
        internal class StructTypeDefinition : TypeDefinition
        {
            /// <summary>
            /// The members in source order, as parsed by Scope.ParseVariables.
            /// </summary>
            private IEnumerable<Definition> _variables;
            /// <summary>
            /// Chooses between the "structure" and "union" element names.
            /// </summary>
            private bool _isStruct;

            internal IEnumerable<Definition> Members
            {
                get { return _variables; }
            }


            public StructTypeDefinition(string name, string text, int offset, IEnumerable<Definition> variables,
                                        string comment, bool isStruct)
                : base(name, text, offset, comment)
            {
                _variables = variables;
                _isStruct = isStruct;
            }

            protected override string TypeName { get { return _isStruct ? "structure" : "union"; } }


            /// <summary>
            /// Writes one &lt;member&gt; per definition with its name, comments, type, dimensions,
            /// initial value, read-only flag and STRING length.
            /// </summary>
            public override XElement Serialize()
            {
                XElement type = base.Serialize();
                XElement members = new XElement("members");
                foreach (Definition v in _variables)
                {
                    XElement member = new XElement("member");
                    member.Add(new XElement("name", getProperty_Name(v.Name)));
                    // Comments are joined with line breaks. The stored segments already leave out
                    // the comment markers, so the regex finds nothing unless the text holds
                    // another comment, and the trimmed text is used.
                    if (v.Comments.Any())
                    {
                        StringBuilder comment = new StringBuilder();
                        foreach (TextSegment seg in v.Comments)
                        {
                            string text = seg.Text.Substring(seg.SegmentPos, seg.SegmentLength);
                            // When the text itself still holds a comment, only its inner text is
                            // kept.
                            string desc = getProperty_FromComment(text, Definition.s_RegexComment, "comment_text");
                            if (string.IsNullOrEmpty(desc))
                                desc = text.Trim();
                            if (comment.Length > 0)
                                comment.Append(Environment.NewLine);
                            comment.Append(desc);
                        }
                        member.Add(new XElement("comment", comment.ToString()));
                    }
                    string memberType = getProperty_Type(v.Type);
                    member.Add(new XElement("type", memberType));
                    if (v.Dimensions != null)
                        member.Add(new XElement("dimensions", getProperty_Dimensions(v.Dimensions)));
                    if (v.InitialValue != null)
                    {
                        string initValue = getProperty_InitialValue(v.InitialValue);
                        // A STRING initial value is turned by the STRING type handler from its
                        // constant form into the plain value; values of other types are written as
                        // they were declared.
                        if (String.Equals(memberType, SystemDataTypes.STRING, StringComparison.OrdinalIgnoreCase))
                        {
                            ISystemDataType typeProc = SystemDataTypes.GetTypeByName(memberType);
                            if (typeProc != null)
                            {
                                initValue = typeProc.GetValueFromConstantExpression(initValue);
                            }
                        }
                        member.Add(new XElement("initvalue", initValue));
                    }
                    if (v.IsConstant)
                        member.Add(new XElement("isreadonly", "true"));
                    // 0 for types other than STRING, so only STRING members get a <length>; a
                    // plain STRING gives 255.
                    int stringLength = getProperty_StringLength(v.Type);
                    if (stringLength > 0)
                        member.Add(new XElement("length", stringLength));
                    members.Add(member);
                }
                XElement structElement = type.Element(TypeName);
                if (structElement != null)
                    structElement.Add(members);
                return type;
            }
        }

        /// <summary>
        /// One parsed declaration. The segment covers the whole regex match, and each part (name,
        /// type, dimensions, value, binding, modifiers and comments) is its own segment into the
        /// same text, or null when absent.
        /// </summary>
        public class Definition : TextSegment
        {
            /// <summary>
            /// The main declaration pattern. It reads, in order: an optional prefix of CONSTANT,
            /// UAPI RW, R or W, and RETAIN in several orders; a lazy name of word characters and
            /// braces; an optional " AT %I, Q or M location"; ":"; an optional "ARRAY [dims] OF";
            /// the type, either a word with optional "?" or STRING(n) or STRING[n]; an optional
            /// ":=" with a plain value, a quoted string with $' escapes, or a balanced [] or ()
            /// group; and finally ";" with any whitespace after it.
            /// </summary>
            public static readonly Regex s_RegexDefinition =
                new Regex(
                    @"^\s*((?<const>CONSTANT\s+)|(?<uapi>UAPI (?<unified_api_access>RW|R|W)\s+)|(?<retain>RETAIN\s+)|((?<uapi>UAPI (?<unified_api_access>RW|R|W\))s+(?<const>CONSTANT)\s+)|((?<const>CONSTANT)\s+(?<uapi>UAPI (?<unified_api_access>RW|R|W))\s+)|((?<uapi>UAPI (?<unified_api_access>RW|R|W))\s+(?<retain>RETAIN)\s+)|((?<const>CONSTANT)\s+(?<uapi>UAPI (?<unified_api_access>RW|R|W))\s+(?<retain>RETAIN)\s+))|((?<uapi>UAPI (?<unified_api_access>RW|R|W))\s+(?<retain>RETAIN)\s+(?<const>CONSTANT)\s+)|((?<const>CONSTANT)\s+(?<retain>RETAIN)\s+)|((?<retain>RETAIN)\s+(?<const>CONSTANT)\s+))?(?<name>[\{\}\w]*?)(?<binding>\s+AT\s+(?<binding_location>%[IQM][XBWDL]?[0-9\.]+))?\s*:\s*(?<array>\s*ARRAY\s*\[(?<array_dim>[\d\,\.\s]+?)\]\s*OF\s+)?(?<type>(\??[\w:]+?\??)|(STRING\s*((\(\s*\d+\s*\))|(\[\s*\d+\s*\]))))\s*(?<initialisation>:=\s*((?<initial_value>[\w0-9\.:#_\-,\s^;]+?)|(?<initial_value>\'.*?(?<!\$)\')|(?<initial_value>(((?'Open'\[)[^\[\];]*)+((?'Close-Open'\])[^\[\];]*)+)*(?(Open)(?!)))|(?<initial_value>(((?'Open'\()[^\(\);]*)+((?'Close-Open'\))[^\(\);]*)+)*(?(Open)(?!))))?\s*)?;\s*",
                    RegexOptions.IgnoreCase | RegexOptions.Compiled | RegexOptions.Singleline);

            /// <summary>
            /// The type pattern run right to left, so it finds the ": type" that ends the input;
            /// STRING[n] is accepted here as well as STRING(n).
            /// </summary>
            public static readonly Regex s_RegexTypeLookback =
                new Regex(
                    @":\s*(?<array>\s*ARRAY\s*\[(?<array_dim>[\d\,\.\s]+?)\]\s*OF\s+)?(?<type>(\??[\w:]+?\??)|(STRING\s*((\(\s*\d+\s*\))|(\[\s*\d+\s*\]))))\s*$",
                    RegexOptions.IgnoreCase | RegexOptions.Compiled | RegexOptions.Singleline | RegexOptions.RightToLeft);

            /// <summary>
            /// Anchored so that SyntaxCheck can consume "ARRAY [ … ] OF " exactly where the ARRAY
            /// word starts.
            /// </summary>
            public static readonly Regex s_RegexArray = new Regex(@"^(?<array>ARRAY\s*\[(?<array_dim>[\d\,\.\s]+?)\]\s*OF\s+)", RegexOptions.IgnoreCase | RegexOptions.Compiled | RegexOptions.Singleline);

            /// <summary>
            /// One comment at the start of the input after any whitespace: either "(* … *)" or "//"
            /// through the newline. comment_text leaves out the markers, and the lazy text means
            /// "(* a *) (* b *)" matches only the first comment.
            /// </summary>
            public static readonly Regex s_RegexComment =
                new Regex(@"^(?<comment>(\s*\(\*(?<comment_text>.*?)\*\))|(\s*//(?<comment_text>.*?)\n))",
                          RegexOptions.IgnoreCase | RegexOptions.Compiled | RegexOptions.Singleline);

            /// <summary>
            /// Captures the size of STRING(n) or STRING[n]; for example, "STRING[80]" gives 80.
            /// </summary>
            public static readonly Regex s_RegexSTRING =
                new Regex(@"(STRING\s*((\(\s*(?<length>\d+)\s*\))|(\[\s*(?<length>\d+)\s*\])))",
                          RegexOptions.IgnoreCase | RegexOptions.Compiled | RegexOptions.Singleline);

            /// <summary>
            /// One dimension, given as 0..upper. The lower bound must be 0, and upper is inclusive,
            /// so "0..9" means ten elements.
            /// </summary>
            public static readonly Regex s_RegexDIM = new Regex(@"\s*0\s*\.\.\s*(?<upper>\d+)\s*",
                                                                RegexOptions.IgnoreCase | RegexOptions.Compiled |
                                                                RegexOptions.Singleline);

            /// <summary>
            /// A "$desc=" tag inside a comment gives the variable's description; the text runs to
            /// the end of the comment.
            /// </summary>
            public static readonly Regex s_RegexDescription = new Regex(
              @"\$desc=(?<text>.+)",
              RegexOptions.IgnoreCase | RegexOptions.Compiled | RegexOptions.Singleline);
            /// <summary>
            /// A "$profile=" tag names the binding profile; it is used together with $embed.
            /// </summary>
            public static readonly Regex s_RegexEmbeddedProfile = new Regex(
              @"\$profile=(?<name>[\w\d_]+)",
              RegexOptions.IgnoreCase | RegexOptions.Compiled | RegexOptions.Singleline);
            /// <summary>
            /// A "$embed=" tag holds the profile properties, passed on through
            /// IECObjectVariable.TrimEmbeddedProfile.
            /// </summary>
            public static readonly Regex s_RegexEmbeddedProperties = new Regex(
              @"\$embed=(?<properties>.+)",
              RegexOptions.IgnoreCase | RegexOptions.Compiled | RegexOptions.Singleline);
            /// <summary>
            /// A "$propN=" tag sets a numbered database property; for example, "$prop3=abc" gives
            /// index 3 and the value "abc".
            /// </summary>
            public static readonly Regex s_RegexPropertyN = new Regex(
              @"\$prop(?<index>\d+)=(?<value>.+)",
              RegexOptions.IgnoreCase | RegexOptions.Compiled | RegexOptions.Singleline);
            /// <summary>
            /// The same binding clause as in s_RegexDefinition, available on its own.
            /// </summary>
            public static readonly Regex s_RegexBinding =
                new Regex(@"(?<binding>\s+AT\s+(?<binding_location>%[IQM][XBWDL]?[0-9\.]+))");
            /// <summary>
            /// Used by SyntaxCheck to consume the access mode after the UAPI keyword.
            /// </summary>
            public static readonly Regex s_RegexUAPI = new Regex(@"(?<unified_api_access>\s+RW|R|W)");
            // Constructors.
            public Definition(string text, int offset, int length)
                : base(text, offset, length)
            {
                // Always created, so Comments is never null, even for declarations without
                // comments.
                Comments = new List<TextSegment>();
            }

            // Class Definition.
            #region Definition

            public bool IsConstant { get; set; }

            /// <summary>
            /// Copied from the scope; VAR_IN_OUT sets both this and IsOutput.
            /// </summary>
            public bool IsInput { get; set; }

            public bool IsOutput { get; set; }

            /// <summary>
            /// The name as written, used raw by getProperty_Name.
            /// </summary>
            public TextSegment Name { get; set; }

            public bool IsArray { get; set; }

            /// <summary>
            /// The text between ARRAY's brackets, for example "0..9, 0..4"; it is null when the
            /// declaration is not an array.
            /// </summary>
            public TextSegment Dimensions { get; set; }

            /// <summary>
            /// The type as written, including any STRING size; getProperty_Type and
            /// getProperty_StringLength split it.
            /// </summary>
            public TextSegment Type { get; set; }

            /// <summary>
            /// The value after ":=", as written, including quotes or brackets.
            /// </summary>
            public TextSegment InitialValue { get; set; }

            /// <summary>
            /// The location after AT, for example "%MW10"; null means no explicit location.
            /// </summary>
            public TextSegment Binding { get; set; }

            /// <summary>
            /// Points at the RETAIN word or, inside a retain scope, at the start tag; only whether
            /// it is null matters outside of error positions.
            /// </summary>
            public TextSegment IsRetain { get; set; }

            /// <summary>
            /// The RW, R or W text after UAPI; null means no API access.
            /// </summary>
            public TextSegment UnifiedApiAccess { get; set; }

            /// <summary>
            /// True when the declaration needs an automatic location: RETAIN or UAPI without an AT
            /// clause. For example, "RETAIN x : INT;" is auto, but "RETAIN x AT %MW10 : INT;" is
            /// not.
            /// </summary>
            public bool IsAutoBinding
            {
                get
                {
                    apiaccess_t unifiedApiAccess = getProperty_UnifiedAPIAccess(UnifiedApiAccess);
                    if (IsRetain != null && Binding == null)
                        return true;
                    if (unifiedApiAccess != apiaccess_t.NONE && Binding == null)
                        return true;

                    return false;
                }
            }

            /// <summary>
            /// Comment text without markers: trailing comments first, then any that came before the
            /// declaration.
            /// </summary>
            public List<TextSegment> Comments { get; private set; }

            #endregion
            /// <summary>
            /// Set by Scope.ParseVariables. GenerateVariable reads Scope.Group, so only definitions
            /// from a scope with a group can be turned into variables.
            /// </summary>
            public Scope Scope { get; set; }

            // Functions.
            #region IEC Variable Functions

            public IECObjectVariable GenerateVariable()
            {
                // Creates the project variable for this declaration in Scope.Group and fills it
                // in. It uses a comment binding, replaced by the AT location when one is given;
                // type, length, direction and name; then constant, array, retain and UAPI settings
                // with their auto binding; the initial value; and the comments. The variable
                // already exists in the group when the auto-binding step may throw.
                VariableBinding binding = null;
                // Comments used for the binding or the description, kept so that they are not also
                // added to the comment text below.
                List<TextSegment> usedTextSegments = new List<TextSegment>();

                // Custom binding supplied in the comments.
                if (Comments.Any())
                {
                    TextSegment profileseg = null;
                    TextSegment propertiesseg = null;
                    string profileName = getProperty_FromComments(Comments, s_RegexEmbeddedProfile, "name", out profileseg);
                    string properties = getProperty_FromComments(Comments, s_RegexEmbeddedProperties, "properties", out propertiesseg);
                    // The binding comments are marked as used even if building the binding fails.
                    if (profileseg != null)
                        usedTextSegments.Add(profileseg);
                    if (propertiesseg != null)
                        usedTextSegments.Add(propertiesseg);
                    try
                    {
                        // The same rule as in validation: both a profile name and properties are
                        // needed.
                        if (!String.IsNullOrEmpty(profileName) && !String.IsNullOrEmpty(properties))
                            binding = VariableBindingFactory.MakeBinding(this.Scope.Group.Container.Project.GlobalData, profileName, IECObjectVariable.TrimEmbeddedProfile(properties), this.IsAutoBinding);
                    }
                    catch (Exception ex)
                    {
                        throw new ParserException(Localizable.StrInvalidBindingSpecified, profileseg.Text, profileseg.SegmentPos, profileseg.SegmentLength, ex);
                    }
                }

                // Binding specified after the variable declaration.
                if (Binding != null)
                    binding = getProperty_Binding(Binding, IsAutoBinding, IsRetain != null, this.Scope.Group?.Container?.Project);

                // The variable is created in the group first, and the remaining properties are set
                // on the returned object.
                var variable = Scope.Group.CreateVariable(
                  // type
                  getProperty_Type(Type),
                  // strlen
                  getProperty_StringLength(Type),
                  // isinput, isoutput
                  IsInput, IsOutput,
                  // varname
                  getProperty_Name(Name),
                  // address
                  -1,
                  // binding
                  binding,
                  "", false, "", "", false, apiaccess_t.NONE, false);
                // A CONSTANT declaration becomes a read-only variable.
                if (IsConstant)
                    variable.IsReadOnly = true;
                // Dimensions are stored as comma-separated element counts, for example "0..9,
                // 0..4" becomes "10,5".
                if (IsArray)
                    variable.ArrayMultyDimension = STParser.getProperty_Dimensions(Dimensions);

                // A VR binding makes the variable retain even without the RETAIN keyword.
                if (binding != null && binding.VariableBindingType == BindingType.VR)
                    variable.IsRetain = true;

                // RETAIN or UAPI without a location needs an automatic one, assigned by
                // SetBindingToAuto.
                if (IsRetain != null || UnifiedApiAccess != null)
                {
                    // Errors point at the UAPI mode when one is given, otherwise at the RETAIN
                    // word or the retain start tag.
                    var retainSegment = UnifiedApiAccess ?? IsRetain;
                    try
                    {
                        // NONE when no UAPI mode was written.
                        variable.APIAccess = getProperty_UnifiedAPIAccess(UnifiedApiAccess);
                        variable.IsRetain = IsRetain != null;
                        // The returned pair carries an error message in Item2; an empty message
                        // means the automatic binding was placed.
                        var autoBindRes = GlobalData_ResourceDictionary.SetBindingToAuto(variable, variable.Manager?.Project);
                        // On failure the flags just set are cleared, so that the variable is not
                        // left claiming access it has no location for.
                        if (!string.IsNullOrEmpty(autoBindRes.Item2))
                        {
                            if (UnifiedApiAccess != null) variable.APIAccess = apiaccess_t.NONE;
                            if (IsRetain != null) variable.IsRetain = false;
                            throw new ParserException((autoBindRes.Item2), retainSegment.Text, retainSegment.SegmentPos, retainSegment.SegmentLength);
                        }
                    }
                    catch (Exception ex)
                    {
                        // The catch also receives the exception thrown just above, clears both
                        // flags, and throws a new ParserException at the same segment with the
                        // same message.
                        variable.APIAccess = apiaccess_t.NONE;
                        variable.IsRetain = false;
                        throw new ParserException((ex.Message), retainSegment.Text, retainSegment.SegmentPos, retainSegment.SegmentLength, ex);
                    }
                }

                // An empty string when no value was declared.
                variable.InitialValue = getProperty_InitialValue(InitialValue);

                if (Comments.Any())
                {
                    TextSegment comment;
                    // The first $desc comment becomes the variable's comment; without one, the
                    // comment stays as CreateVariable left it.
                    string description = getProperty_FromComments(Comments, s_RegexDescription, "text", out comment);
                    if (description != null)
                        variable.Comment = description;
                    if (comment != null)
                        usedTextSegments.Add(comment);

                    // Each remaining comment either sets a numbered property or is added to the
                    // variable's comment on a new line.
                    foreach (TextSegment segment in Comments)
                    {
                        var segmentComment = segment.Text.Substring(segment.SegmentPos, segment.SegmentLength);
                        // The segment list holds the same objects that were found, so the
                        // reference test is enough to skip used comments.
                        if (!usedTextSegments.Contains(segment))
                        {
                            // A "$propN=value" comment becomes database property N on the variable
                            // instead of comment text.
                            Match matchn = s_RegexPropertyN.Match(segmentComment);
                            if (matchn.Success && matchn.Groups["index"].Success && matchn.Groups["value"].Success)
                            {
                                // The index is only digits, as the regex guarantees, so it parses
                                // without a sign.
                                uint index = UInt32.Parse(matchn.Groups["index"].Value.Trim());
                                var value = matchn.Groups["value"].Value.Trim();
                                DBSrv.SetProperty(variable.Container.DbClient, variable.Container.ProjectID, variable.ItemID, index, value);
                            }
                            else
                            {
                                // Comments are joined with line breaks, with no break before the
                                // first.
                                if (!String.IsNullOrEmpty(variable.Comment))
                                    variable.Comment += Environment.NewLine;
                                variable.Comment += segmentComment.Trim();
                            }
                        }
                    }
                }
                return variable;
            }

            #endregion

            #region XML Serialisation
            /// <summary>
            /// Writes the declaration as a &lt;variable&gt; element: name, comment, type,
            /// dimensions, read-only flag, flag bits, binding and STRING length.
            /// </summary>
            public XElement Serialize()
            {
                XElement variable = new XElement("variable");
                variable.Add(new XElement("name", getProperty_Name(Name)));
                StringBuilder comment = new StringBuilder();
                // The description comes first, followed by every comment segment trimmed, the one
                // holding $desc included.
                if (Comments.Any())
                {
                    TextSegment descSegment;
                    string description = getProperty_FromComments(Comments, s_RegexDescription, "text", out descSegment);
                    if (description != null)
                        comment.Append(description);
                    foreach (TextSegment segment in Comments)
                    {
                        var segmentComment = segment.Text.Substring(segment.SegmentPos, segment.SegmentLength);
                        if (comment.Length > 0)
                            comment.Append(Environment.NewLine);
                        comment.Append(segmentComment.Trim());
                    }
                }
                // The comment element is left out when there is no comment text at all.
                if (comment.Length > 0)
                    variable.Add(new XElement("comment", comment.ToString()));

                variable.Add(new XElement("type", getProperty_Type(Type)));
                if (IsArray)
                    variable.Add(new XElement("dimensions", getProperty_Dimensions(Dimensions)));
                if (IsConstant)
                    variable.Add(new XElement("isreadonly", "true"));

                // Built without a project, so the binding factories get no controller information.
                // A declaration without AT but with RETAIN or UAPI gets an auto binding here.
                var binding = getProperty_Binding(Binding, IsAutoBinding, IsRetain != null, null);
                // The flags combine retain, API access and auto binding, as worked out in
                // getProperty_GlobalFlags.
                variable.Add(new XElement("flags", getProperty_GlobalFlags(binding, IsRetain, UnifiedApiAccess, IsAutoBinding)));

                if (binding != null)
                    variable.Add(new XElement("binding", binding.ToGlobalData()));
                // 0 for types other than STRING, 255 for a plain STRING.
                variable.Add(new XElement("length", getProperty_StringLength(Type)));

                return variable;
            }
            #endregion

        }


        #region Constants

        // Tokens.
        public const string VAR = "VAR";

        /// <summary>
        /// Closes VAR, VAR_GLOBAL, VAR_INPUT, VAR_OUTPUT and VAR_IN_OUT blocks.
        /// </summary>
        public const string END_VAR = "END_VAR";

        public const string VAR_GLOBAL = "VAR_GLOBAL";

        public const string CONSTANT = "CONSTANT";

        public const string RETAIN = "RETAIN";

        /// <summary>
        /// Treated exactly like RETAIN, both after a start tag and in front of a declaration.
        /// </summary>
        public const string PERSISTENT = "PERSISTENT";

        public const string VAR_INPUT = "VAR_INPUT";

        public const string VAR_OUTPUT = "VAR_OUTPUT";

        /// <summary>
        /// Its ScopeTags template sets both the input and the output flag.
        /// </summary>
        public const string VAR_IN_OUT = "VAR_IN_OUT";

        /// <summary>
        /// Opens a structure body; ParseTypes passes text from this word to ParseVariablesCore.
        /// </summary>
        public const string STRUCT = "STRUCT";

        public const string END_STRUCT = "END_STRUCT";

        public const string UNION = "UNION";

        public const string END_UNION = "END_UNION";

        /// <summary>
        /// In ScopeTags as a block with no flags, so ParseVariablesCore accepts TYPE…END_TYPE like
        /// a VAR block.
        /// </summary>
        public const string TYPE = "TYPE";

        public const string END_TYPE = "END_TYPE";

        /// <summary>
        /// Also matched by s_RegexArray and in SyntaxCheck, always without case.
        /// </summary>
        public const string ARRAY = "ARRAY";

        public const string OF = "OF";

        #endregion

        #region Properties

        #region Helper property methods

        #region local methods

        /// <summary>
        /// Returns the trimmed named group of the first match of the regex in the text, or an empty
        /// string when there is no match.
        /// </summary>
        private static string getProperty_FromComment(string text, Regex match, string matchGroupName)
        {
            Match matchResult = match.Match(text);
            if (matchResult.Success && matchResult.Groups[matchGroupName].Success)
            {
                return matchResult.Groups[matchGroupName].Value.Trim();
            }
            return String.Empty;
        }

        /// <summary>
        /// Returns the first comment whose text gives a non-empty match, together with its segment.
        /// With no such comment it returns null, not an empty string, and source stays null.
        /// </summary>
        private static string getProperty_FromComments(IEnumerable<TextSegment> values, Regex match, string matchGroupName, out TextSegment source)
        {
            source = null;
            foreach (TextSegment segment in values)
            {
                string name = getProperty_FromComment(segment.Text.Substring(segment.SegmentPos, segment.SegmentLength),
                            match, matchGroupName);
                if (!String.IsNullOrEmpty(name))
                {
                    source = segment;
                    return name;
                }
            }
            return null;
        }
        #endregion

        #region static

        /// <summary>
        /// Raw text of the segment; the segment must not be null.
        /// </summary>
        public static string getProperty_Name(TextSegment value)
        {
            return value.Text.Substring(value.SegmentPos, value.SegmentLength);
        }

        /// <summary>
        /// Returns the type text, with any form SystemDataTypes.String accepts reported as plain
        /// STRING; the size is read separately by getProperty_StringLength.
        /// </summary>
        public static string getProperty_Type(TextSegment value)
        {
            string type = value.Text.Substring(value.SegmentPos, value.SegmentLength);
            if (SystemDataTypes.String.IsMatchType(type))
                type = SystemDataTypes.STRING;
            return type;
        }

        /// <summary>
        /// The STRING size: 0 for types other than STRING, 255 for STRING without a size, otherwise
        /// the given size, which must lie in 0–255. For example, "STRING[80]" gives 80, and
        /// "STRING(300)" throws at the type.
        /// </summary>
        public static int getProperty_StringLength(TextSegment value)
        {
            string type = value.Text.Substring(value.SegmentPos, value.SegmentLength);
            if (SystemDataTypes.String.IsMatchType(type))
            {
                Match matchSTRING = Definition.s_RegexSTRING.Match(type);
                if (matchSTRING.Success && matchSTRING.Groups["length"].Success)
                {
                    int length = 0;
                    // TryParse also fails for digit strings too long for an int, and those are
                    // reported in the same way.
                    if (!Int32.TryParse(matchSTRING.Groups["length"].Value, out length) || length < 0 || length > 255)
                        throw new ParserException(Localizable.StrInvalidStringLengthSpecified, value.Text, value.SegmentPos, value.SegmentLength);
                    return length;
                }
                return 255;
            }
            return 0;
        }

        /// <summary>
        /// An empty string for a missing value, so callers can assign the result without a null
        /// check.
        /// </summary>
        private static string getProperty_InitialValue(TextSegment value)
        {
            return value?.Text.Substring(value.SegmentPos, value.SegmentLength) ?? string.Empty;
        }

        /// <summary>
        /// Maps the UAPI text: "RW" gives RW, "R" gives R, any other text gives W, and a null
        /// segment gives NONE. The comparison is case-sensitive.
        /// </summary>
        private static apiaccess_t getProperty_UnifiedAPIAccess(TextSegment value)
        {
            if (value != null)
            switch (value.Text.Substring(value.SegmentPos, value.SegmentLength))
            {
                case "RW":
                    return apiaccess_t.RW;
                case "R":
                    return apiaccess_t.R;
                default:
                    return apiaccess_t.W;
            }
            return apiaccess_t.NONE;

        }

        /// <summary>
        /// Makes the binding for a declaration. Without a location, an auto declaration gets an
        /// AUTO_RETAIN or AUTO binding from that type's factory, and other declarations get none.
        /// With a location, the factory that recognises the inline text parses it. A null project
        /// means no controller information and no global data are passed.
        /// </summary>
        private static VariableBinding getProperty_Binding(TextSegment value, bool isAuto, bool isRetain, IProject project)
        {
            VariableBindingFactory factory;
            if (value == null)
            {
                if (isAuto)
                {
                    // Retain declarations use the retain auto factory, and UAPI-only declarations
                    // use the plain auto factory.
                    factory = VariableBindingFactory.GetFactoryFor(isRetain ? BindingType.AUTO_RETAIN : BindingType.AUTO, IECBindingIsSupportedBy.GetIECBindingIsSupportedBy(project != null ? project.Controller : null, null));
                    if (factory == null)
                        return null;
                    return factory.CreateBinding(factory.ProfileName, project?.GlobalData);
                }
                return null;
            }
            string text = value.Text.Substring(value.SegmentPos,
                              value.SegmentLength);
            // The factory is chosen from the inline text, for example one whose pattern accepts
            // "%MW10"; text that no factory recognises gives null.
            factory = VariableBindingFactory.GetFactoryForInline(text, IECBindingIsSupportedBy.GetIECBindingIsSupportedBy(project != null ? project.Controller : null, null), isAuto);
            if (factory == null)
                return null;
            return factory.ParseBinding(text, project?.GlobalData);

        }

        /// <summary>
        /// Builds the flag bits for serialisation. &amp;&amp; binds tighter than ||, so Retain is
        /// set when the binding is VR or when a retain segment is present.
        /// </summary>
        private static uint getProperty_GlobalFlags(VariableBinding binding, TextSegment isRetain, TextSegment apiAccess, bool isAuto)
        {
            uint flags = 0;
            if (binding != null && binding.VariableBindingType == BindingType.VR || isRetain != null)
                flags |= (uint)GlobalDataFlags.Retain;
            if (apiAccess != null)
            {

                // The apiaccess_t value is shifted left by one and kept only within the ApiRead
                // and ApiWrite bits, replacing whatever those bits held.
                uint v = (uint)getProperty_UnifiedAPIAccess(apiAccess);
                GlobalDataFlags mask = GlobalDataFlags.ApiRead | GlobalDataFlags.ApiWrite;
                flags = (flags & ~(uint)mask) | ((v << 1) & (uint)mask);
            }
            // AutoBinding is added when the declaration has RETAIN or UAPI but no AT location.
            if (isAuto)
                flags |= (uint)GlobalDataFlags.AutoBinding;
            return flags;
        }

        /// <summary>
        /// Turns array bounds into comma-joined element counts. At most three dimensions are
        /// allowed, and each must be written as 0..upper. For example, "0..9, 0..4" gives "10,5"; a
        /// null segment gives an empty string.
        /// </summary>
        public static string getProperty_Dimensions(TextSegment value)
        {
            if (value != null)
            {
                string[] dims = value.Text.Substring(value.SegmentPos, value.SegmentLength).Split(',');
                // Four or more comma-separated ranges throw, at the whole dimension text.
                if (dims.Length > 3)
                    throw new ParserException(Localizable.StrUpTo3ArrayDimensionsAreSupported, value.Text, value.SegmentPos, value.SegmentLength);
                List<uint> istr = new List<uint>();
                for (int i = 0; i < dims.Length; i++)
                {
                    uint v = 0;
                    // Each range is matched on its own; the regex needs a 0 lower bound and digits
                    // for the upper bound.
                    Match matchDIM = Definition.s_RegexDIM.Match(dims[i]);
                    if (!matchDIM.Success || !matchDIM.Groups["upper"].Success || !UInt32.TryParse(matchDIM.Groups["upper"].Value, out v))
                        throw new ParserException(Localizable.StrInvalidArrayDimensionSpecified, value.Text, value.SegmentPos, value.SegmentLength);
                    // The upper bound is inclusive, so the count is upper + 1.
                    istr.Add(v + 1);
                }
                return EnumerableToStringFormatter.Format(istr, ",");
            }
            return String.Empty;
        }

        /// <summary>
        /// Like getProperty_Dimensions, but returns the total element count. For example, "0..9,
        /// 0..4" gives 10 * 5 = 50, and a null segment gives 1.
        /// </summary>
        private static int getProperty_DimensionsInt(TextSegment value)
        {
            if (value != null)
            {
                string[] dims = value.Text.Substring(value.SegmentPos, value.SegmentLength).Split(',');
                if (dims.Length > 3)
                    throw new ParserException(Localizable.StrUpTo3ArrayDimensionsAreSupported, value.Text, value.SegmentPos, value.SegmentLength);
                List<int> istr = new List<int>();
                for (int i = 0; i < dims.Length; i++)
                {
                    int v = 0;
                    Match matchDIM = Definition.s_RegexDIM.Match(dims[i]);
                    if (!matchDIM.Success || !matchDIM.Groups["upper"].Success || !Int32.TryParse(matchDIM.Groups["upper"].Value, out v))
                        throw new ParserException(Localizable.StrInvalidArrayDimensionSpecified, value.Text, value.SegmentPos, value.SegmentLength);
                    istr.Add(v + 1);
                }
                return istr.Aggregate((x, y) => x * y);
            }
            return 1;
        }
        #endregion

        #endregion
        #endregion

        #region Helper static methods

        /// <summary>
        /// Returns the token's length when the text at offset starts with the token, compared
        /// without case, and -1 otherwise. IndexOf searches a window exactly as long as the token,
        /// so only a match at offset counts.
        /// </summary>
        private static int IsStopToken(string text, int offset, int length, string token)
        {
            // Both the remaining range and the whole text must be long enough to hold the token.
            if (length < token.Length)
                return -1;
            if ((offset + token.Length) > text.Length)
                return -1;
            int index = text.IndexOf(token, offset, token.Length, StringComparison.InvariantCultureIgnoreCase);
            if (index <= -1)
                return -1;
            return token.Length;
        }

        /// <summary>
        /// Compares after trimming and upper-casing, so "and" and " AND " both count. Any symbol
        /// containing "&lt;&lt;" or "&gt;&gt;" also counts as an operator.
        /// </summary>
        public static bool IsOperator(string symbol)
        {
            symbol = symbol.Trim().ToUpper();
            return symbol == "-"
                  || symbol == "+"
                  || symbol == "*"
                  || symbol == "^"
                  || symbol == "/"
                  || symbol == "."
                  || symbol == "<"
                  || symbol == ">"
                  || symbol == "<>"
                  || symbol == "="
                  || symbol == ":="
                  || symbol == "=="
                  || symbol == ">="
                  || symbol == "<="
                  || symbol == "&"
                  || symbol == "AND"
                  || symbol == "!"
                  || symbol == "NOT"
                  || symbol == "||"
                  || symbol == "OR"
                  || symbol == "XOR"
                  || symbol == "<<"
                  || symbol == ">>" 
                  || symbol == "1"
                  || symbol.Contains(">>")
                  || symbol.Contains("<<");
        }

        /// <summary>
        /// Finds the type declared just before position: the text before it must end with ": type",
        /// optionally with an ARRAY prefix and trailing whitespace. For example, "x : INT " gives
        /// "INT". Unlike s_RegexTypeLookback, only the STRING(n) form with parentheses is accepted
        /// here.
        /// </summary>
        public static bool ParseTypeLookback(int position, string text, out string type)
        {
            type = String.Empty;
            // The right-to-left option makes the match end at the cut-off point instead of taking
            // the first colon in the text.
            Match match = Regex.Match(text.Substring(0, position),
                @":\s*(?<array>\s*ARRAY\s*\[(?<array_dim>[\d\,\.\s]+?)\]\s*OF\s+)?(?<type>(\??[\w:]+?\??)|(STRING\s*\(\s*\d+\s*\)))\s*$", RegexOptions.IgnoreCase | RegexOptions.Singleline | RegexOptions.RightToLeft);
            if (match.Success && match.Groups["type"].Success)
            {
                type = match.Groups["type"].Value;
                return true;
            }
            return false;
        }

        /// <summary>
        /// This method counts the spaces that preceed a text string.
        /// </summary>
        /// <param name="text">The text.</param>
        /// <returns>The number of leading white-space characters.</returns>
        public static int CountLeadingSpaces(string text)
        {
            // Counts any character Char.IsWhiteSpace accepts, tabs and line breaks included; an
            // all-blank string gives its full length.
            int pos = 0;
            int textLength = text.Length;
            while (pos < textLength && Char.IsWhiteSpace(text[pos]))
                pos++;
            return pos;
        }

        /// <summary>
        /// This method looks backward to see if the token comes before the specifed position.
        /// </summary>
        /// <param name="position">The position to look back from.</param>
        /// <param name="text">The text.</param>
        /// <param name="token">The token to look for.</param>
        /// <param name="exactMatch">Whether the token must be the whole word.</param>
        /// <param name="tokenPos">The position of the token.</param>
        /// <returns>TRUE if the token was found, else FALSE.</returns>
        public static bool IsAfter(int position, string text, string token, bool exactMatch, out int tokenPos)
        {
            // -1 unless a match is found.
            tokenPos = -1;
            int currentPosition = position;
            // Looks back from the character before position and first skips the whitespace there.
            position--;
            while (position >= 0)
            {
                if (!Char.IsWhiteSpace(text[position]))
                    break;
                position--;
            }
            bool retval = false;
            // Walks back through the run of non-whitespace characters, testing each start position
            // for the token; the walk stops at the first whitespace.
            while (position >= 0)
            {
                char ch = text[position];
                if (Char.IsWhiteSpace(ch))
                    break;
                // With exactMatch, a non-whitespace character in front of a match cancels it. For
                // example, in "XIF" with position 3, "IF" matches at 1, then "X" at 0 resets the
                // result to false.
                if (retval && exactMatch)
                {
                    retval = false ;
                    tokenPos = -1;
                    break;
                }
                // Near the end of the text only the remaining characters are compared, and the
                // length test below then rejects such a partial match.
                if (String.Compare(text, position, token, 0, Math.Min(token.Length, text.Length - position), true) == 0)
                {
                    tokenPos = position;
                    // A match must be followed only by whitespace up to the original position;
                    // otherwise the search is given up.
                    if (token.Length <= (text.Length - position))
                    {
                        if (String.IsNullOrWhiteSpace(text.Substring(position + token.Length, currentPosition - position - token.Length)))
                        {
                            retval = true;
                            // Without exactMatch the first match found ends the search.
                            if (!exactMatch)
                                position = 0;
                        }
                        else
                            position = 0;
                    }
                }
                position--;
            }
            return retval;
        }

        /// <summary>
        /// Parses the given text for a word at the given position.
        /// The word is defined as a set of consecutive letters or symbols, without any white space 
        /// between them.
        /// Note that dots (.) could also be part of a word's name.
        /// </summary>
        public static string GetWordAt(int position, string text, out int wordStartPos, Func<string, int, int, int> isStopTokenProc)
        {
            // The stop-token callback decides which symbols end a word; with null, only whitespace
            // does.
            Func<string, int, int, int> isStopToken = isStopTokenProc;
            wordStartPos = -1;
            if (position < 0)
                return String.Empty;
            if (String.IsNullOrEmpty(text))
                return String.Empty;
            // A position past the end is moved onto the last character.
            if (position >= text.Length)
                position = text.Length - 1;
            // No word starts on whitespace.
            if (Char.IsWhiteSpace(text[position]))
                return String.Empty;

            // The position where we stopped while 'walking backwards' through the text.
            int wordStart = position;
            // First walks back to the start of the word, then forward to its end.
            int actualPos = position;
            int tempLength;
            int wordLength;

            while (actualPos >= 0)
            {
                char c = text[actualPos];
                if (Char.IsWhiteSpace(c))
                {
                    break;
                }
                if (isStopToken != null)
                {
                    // A stop token starting at the requested position is returned alone. For
                    // example, with separator tokens, position on ":" in "a:=b" returns ":=".
                    int i = isStopToken(text, actualPos, (text.Length - actualPos));
                    if (i > 0)
                    {
                        // The token starts exactly at the given position, so it is the whole
                        // result.
                        if (position == actualPos)
                        {
                            wordStartPos = actualPos;
                            return text.Substring(actualPos, i);
                        }
                        else
                        {
                            // A stop token behind the position ends the word. wordStart is already
                            // one past the token's first character, so adding length − 1 moves it
                            // past the whole token. For example, "a:=b" at position 3 gives "b".
                            wordStart += (i - 1);
                            break;
                        }
                    }
                }

                wordStart = actualPos;
                actualPos--;
            }

            // The forward walk stops at whitespace, at a stop token or at the end of the text.
            tempLength = text.Length - position;
            wordLength = position - wordStart;
            actualPos = position;
            while (tempLength > 0)
            {
                char c = text[actualPos];
                // The first character on the forward walk is the one at position, already accepted
                // by the backward walk, so the word holds at least that character unless a stop
                // token starts there.
                if (Char.IsWhiteSpace(c)
                    || (isStopToken != null && isStopToken(text, actualPos, tempLength) > 0)
                   )
                {
                    break;
                }

                wordLength++;
                actualPos++;
                tempLength--;
            }

            wordStartPos = wordStart;
            return text.Substring(wordStart, wordLength);
        }

        /// <summary>
        /// This method eats the comments from the string.
        /// </summary>
        /// <returns>The comment with the text in it.</returns>
        public static string EatComment(string text, int offset, int length)
        {
            // The closing marker is chosen from the first two characters: "//" ends at a newline,
            // and anything else, meaning "(*", ends at "*)".
            string closingToken = (String.Compare(text, offset, "//", 0, 2,
                                                  StringComparison.InvariantCultureIgnoreCase) == 0)
                ? "\n"
                : "*)";
            int wordStart = offset;
            // The search starts after the two-character opening marker.
            int actualPos = offset + 2;
            int tempLength = length - 2;
            // A range holding only the marker returns the marker itself.
            if (tempLength <= 0)
                return text.Substring(wordStart, length);
            int index = -1;

            // The closing marker is searched only within the given range and only if that range
            // fits in the text.
            if ((closingToken.Length <= tempLength) && ((actualPos + tempLength) <= text.Length))
                index = text.IndexOf(closingToken, actualPos, tempLength, StringComparison.InvariantCultureIgnoreCase);

            // Not found. An unclosed "(*" throws at the comment, while a "//" comment without a
            // newline runs to the end of the range.
            if (index < actualPos)
            {
                if (closingToken == "*)")
                    throw new ParserException("Missing closing *) for comment.", text, offset,
                                              Math.Min(length, text.Length - offset));
                // Limited by the text length as well as by the range.
                return text.Substring(wordStart, Math.Min(length, text.Length - wordStart));
            }
            else
                return text.Substring(wordStart, (index + closingToken.Length) - wordStart);
        }

        /// <summary>
        /// Returns the position just after the comment that starts at commentStartPos, searching no
        /// further than endPos. For example, "(* a *) x" from 0 returns 7.
        /// </summary>
        public static int SkipComment(string text, int commentStartPos, int endPos)
        {
            // Text shorter than a marker cannot hold a comment, so the end is returned.
            if (text.Length < 2)
                return endPos;
            string comment = EatComment(text, commentStartPos, Math.Min(endPos - commentStartPos, text.Length - commentStartPos));
            return commentStartPos + comment.Length;
        }

        /// <summary>
        /// This method eats words from the input string only delimited by spaces.
        /// </summary>
        /// <param name="text">The text.</param>
        /// <param name="offset">The offset.</param>
        /// <returns></returns>
        public static string EatWord(string text, int offset, int length, out int wordStart, out int wordLength, out bool isStopToken, Func<string, int, int, int> isStopTokenProc = null)
        {
            // wordStart stays -1 and the result is empty when only whitespace remains.
            wordStart = -1;
            wordLength = 0;
            isStopToken = false;
            // offset + length must stay within the text, because the loops index the text
            // directly.
            if (String.IsNullOrEmpty(text))
                return String.Empty;

            //skip leading spaces
            while (length > 0 && Char.IsWhiteSpace(text[offset]))
            {
                offset++;
                length--;
            }
            // Only whitespace was left in the range.
            if (length <= 0)
                return String.Empty;
            // A stop token at the start is returned alone and flagged, so callers can tell ":"
            // from a word such as "x".
            if (isStopTokenProc != null)
            {
                int i = isStopTokenProc(text, offset, length);
                if (i > 0)
                {
                    isStopToken = true;
                    wordStart = offset;
                    wordLength = i;
                    return text.Substring(wordStart, wordLength);
                }
            }
            wordLength = 0;
            wordStart = offset;
            // A word starting with a single quote runs through the next quote, spaces included.
            // For example, "'a b' c" gives "'a b'".
            bool inQuotes = text[offset] == '\'';
            if (inQuotes)
            {
                wordLength++;
                offset++;
                length--;
            }
            // Outside quotes a word ends at whitespace or at the next stop token. For example, "
            // x:INT" gives "x" at 2, and the next call at ":" returns ":" as a stop token.
            while (length > 0 && (inQuotes || !Char.IsWhiteSpace(text[offset])))
            {
                // The closing quote is part of the word, and the word ends right after it.
                if (inQuotes && text[offset] == '\'')
                {
                    wordLength++;
                    offset++;
                    length--;
                    break;
                }
                // Inside quotes, stop tokens are part of the string.
                if ((!inQuotes && isStopTokenProc != null && isStopTokenProc(text, offset, length) > 0))
                    break;
                wordLength++;
                offset++;
                length--;
            }
            if (wordLength <= 0)
                return String.Empty;

            return text.Substring(wordStart, wordLength);
        }

        /// <summary>
        /// Used to enumerate only the tokens in the string.
        /// </summary>
        public delegate bool TokenEnumDelegate(string expression, int pos);

        /// <summary>
        /// Enums the tokens.
        /// </summary>
        /// <param name="text">The text.</param>
        /// <param name="startAt">The start at.</param>
        /// <param name="endAt">The end at.</param>
        /// <param name="onFound">The on found.</param>
        public static void EnumTokens(string text, int startAt, int endAt, TokenEnumDelegate onFound)
        {
            // Reports each identifier or member path between startAt and endAt inclusive through
            // onFound, with its start position. Quoted strings and comments are skipped, and
            // characters that cannot start an identifier, such as digits, are passed over.
            int offset = startAt;

            while (offset <= endAt)
            {
                char c = text[offset];
                // A letter or underscore starts a path that may go on through letters, digits,
                // dots, [index] groups and whitespace around them. For example, "a.b[1] := 2"
                // reports "a.b[1]" at 0, and the 2 is never reported.
                if (Char.IsLetter(c) || c == '_')
                {
                    int actualPos = offset;
                    int beginBracket = offset;
                    int tempPos = -1;
                    bool isRecordName = false;
                    bool isAfterRecord = false;
                    bool isAfterName = true;
                    // beginBracket marks the last character that belongs to the path: the last
                    // name character, a dot, or a closing bracket.
                    while (actualPos <= endAt && (Char.IsLetter(text[actualPos]) ||
                                      Char.IsDigit(text[actualPos]) || text[actualPos] == '_' || text[actualPos] == '.' ||
                                      text[actualPos] == '[' || Char.IsWhiteSpace(text[actualPos])))
                    {
                        // A dot continues the path into a member name.
                        if (text[actualPos] == '.')
                        {
                            isRecordName = true;
                            isAfterRecord = false;
                            isAfterName = false;
                            beginBracket = actualPos;
                            actualPos++;
                        }
                        else if (text[actualPos] == '[')
                        {
                            // An index group is taken whole up to the next "]".
                            int endBracket = text.IndexOf(']', actualPos);
                            if (endBracket < 0)
                            {
                                // Without a "]" the path ends before the "[", which is not part of
                                // the result.
                                actualPos--;
                                break;
                            }
                            isAfterRecord = true;
                            isRecordName = false;
                            isAfterName = false;
                            beginBracket = endBracket;
                            actualPos = endBracket + 1;
                        }
                        else if (Char.IsWhiteSpace(text[actualPos]))
                        {
                            // Spaces after a name are allowed only when a "." or "[" comes next,
                            // as in "a .b".
                            if (isAfterName)
                            {
                                tempPos = actualPos;
                                while (tempPos < text.Length && Char.IsWhiteSpace(text[tempPos]) && tempPos <= endAt) tempPos++;
                                // Otherwise the path ends at the name.
                                if (tempPos > endAt || tempPos >= text.Length || (text[tempPos] != '.' && text[tempPos] != '['))
                                    break;
                                actualPos = tempPos;
                                isRecordName = false;
                                isAfterRecord = false;
                                isAfterName = false;
                                continue;
                            }
                            else if (isRecordName)
                            {
                                // Spaces after a dot are allowed only before a member name.
                                tempPos = actualPos;
                                while (tempPos < text.Length && Char.IsWhiteSpace(text[tempPos]) && tempPos <= endAt) tempPos++;
                                if (tempPos > endAt || tempPos >= text.Length || text[tempPos] != '_' && !Char.IsLetter(text[tempPos]))
                                    break;
                                actualPos = tempPos;
                                continue;
                            }
                            else
                            if (isAfterRecord)
                            {
                                // Spaces after an index are allowed only before a dot.
                                tempPos = actualPos;
                                while (tempPos < text.Length && Char.IsWhiteSpace(text[tempPos]) && tempPos <= endAt) tempPos++;
                                if (tempPos > endAt || tempPos >= text.Length || text[tempPos] != '.')
                                    break;
                                actualPos = tempPos;
                                continue;
                            }
                            // Any other whitespace ends the path.
                            actualPos--;
                            break;
                        }
                        else
                        {
                            // A name character; the path now ends here unless it continues.
                            isAfterName = true;
                            isRecordName = false;
                            isAfterRecord = false;
                            beginBracket = actualPos;
                            actualPos++;
                        }
                    }

                    // The path runs from its first character through beginBracket.
                    var retVal = text.Substring(offset, beginBracket - offset + 1);
                    if (!String.IsNullOrEmpty(retVal))
                        onFound(retVal, offset);
                    // Scanning resumes one past where the path walk stopped.
                    offset = actualPos + 1;
                }
                else
                {
                    // A comment starting inside the range is skipped in full; the check needs two
                    // characters left before endAt.
                    if ((c == '(' || c == '/') && offset < endAt - 1)
                    {
                        char nextChar = text[offset + 1];
                        if ((c == '(' && nextChar == '*') || (c == '/' && nextChar == '/'))
                        {
                            // SkipComment returns the position after the comment, and reaching
                            // endAt ends the scan.
                            offset = SkipComment(text, offset, endAt);
                            if (offset == endAt)
                                return;
                            continue;
                        }
                    }
                    else if (c == '\'')
                    {
                        // SkipQuotedString returns the position after the closing quote; the -1
                        // together with the increment below lands there.
                        offset = SkipQuotedString(text, offset, endAt) - 1;
                    }
                    offset++;
                }
            }
        }

        /// <summary>
        /// Returns the position just after the quote that closes the string starting at
        /// posQuoteStart; a quote with "$" in front of it is escaped and does not close the string.
        /// For example, "'it$'s' x" from 0 returns 7. It returns endAt + 1 when there is no closing
        /// quote or when the start is at or past endAt. The search for the quote is not limited to
        /// endAt.
        /// </summary>
        public static int SkipQuotedString(string text, int posQuoteStart, int endAt)
        {
            if (posQuoteStart < endAt)
            {
                do
                {
                    int quoteEndPos = text.IndexOf('\'', posQuoteStart + 1);
                    if (quoteEndPos < 0)
                        return endAt + 1;
                    // "$'" is an escaped quote, so the search goes on after it.
                    if (text[quoteEndPos - 1] == '$')
                    {
                        posQuoteStart = quoteEndPos + 1;
                        continue;
                    }
                    return quoteEndPos + 1;
                } while (posQuoteStart < endAt);
                return endAt + 1;
            }
            // A start at or past endAt means nothing is left to skip.
            return endAt + 1;
        }

        /// <summary>
        /// This method checks if the current offset is inside quotes or not.
        /// </summary>
        /// <param name="position">The position to check.</param>
        /// <param name="text">The text.</param>
        /// <returns>TRUE if it is, else FALSE.</returns>
        public static bool IsInQuotes(int position, string text)
        {
            // A position past the end is moved onto the last character.
            if (position >= text.Length)
                position = text.Length - 1;
            // Counts quotes back to the start of the current line; an odd count means the position
            // is inside a string. For example, "x := 'ab" at its end has one quote, so the result
            // is true.
            int counter = 0;
            while (position >= 0)
            {
                switch (text[position])
                {
                    case '\'':
                        counter++;
                        break;
                    // Reaching a newline ends the count at that line; the newline itself is not
                    // counted.
                    case '\n':
                        position = 0;
                        break;
                }
                position--;
            }
            // Adding 2 does not change the parity, so this is simply an odd-count test.
            return (counter + 2) % 2 != 0 ? true : false;
        }

        /// <summary>
        /// Build a bitmap the same length as the text passed in, where each bit is treated as follows:
        ///   bit == false - no comments at that position
        ///   bit == true - there's a comment at that position
        /// </summary>
        public static bool[] BuildCommentMap(string text)
        {
            // One flag per character plus one extra slot. Comments of both kinds are marked; "(*
            // *)" comments may nest; quotes, with "$'" escapes, hide comment markers while outside
            // a comment.
            bool[] retval = new bool[text.Length + 1];

            // Nesting depth of "(* … *)" comments.
            int openCommentCount = 0;
            int beginCommentStartAt = -1;
            bool isInComment = false;
            bool isComment = false;
            bool inQuotes = false;
            int offset = 0;
            int length = text.Length;

            // The scan reads two characters at a time, so it stops while two characters remain and
            // the last character is never marked.
            while (length >= 2)
            {
                int len = 1;

                string w = text.Substring(offset, 2);
                // A quote opens a string only outside comments and closes it unless "$" comes
                // before it.
                if (w[0] == '\'')
                {
                    if (inQuotes)
                    {
                        int pos = offset - 1;
                        if (pos >= 0)
                        {
                            if (text[pos] != '$')
                                inQuotes = false;
                        }
                        else
                            inQuotes = false;
                    }
                    else if (!isInComment)
                    {
                        inQuotes = true;
                    }
                }
                // Inside a string no comment marker is recognised.
                if (!inQuotes)
                {
                    // An opening marker is marked as part of the comment and increases the depth.
                    if (w == "(*")
                    {
                        openCommentCount++;
                        if (beginCommentStartAt == -1)
                            beginCommentStartAt = offset;
                        isInComment = true;
                        len = 2;
                    }
                    else if (w == "*)")
                    {
                        // A stray "*)" does not make the depth negative. When the depth returns to
                        // 0, the closing marker of the outermost comment is marked false.
                        if (openCommentCount > 0)
                            openCommentCount--;

                        // Still inside while any outer comment remains open.
                        isInComment = openCommentCount > 0;

                        if (isInComment && beginCommentStartAt == -1)
                            beginCommentStartAt = offset;

                        len = 2;
                    }
                    else if (w == "//")
                    {
                        // A line comment is marked up to the newline in one step; "//" inside a
                        // block comment is plain comment text.
                        if (!isInComment)
                        {
                            // The newline search is limited to the rest of the text.
                            int block = Math.Min(length + 2, text.Length - offset);
                            int end = text.IndexOf("\n", offset, block);
                            if (end < 0)
                                end = text.Length - 1;
                            isComment = true;
                            isInComment = true;
                            // The step length marks the comment from "//" onward. A "//" in the
                            // last two characters with no newline after it gives 0, which ends the
                            // scan below.
                            len = end - 1 - offset;
                        }
                        else
                            len = 2;
                    }
                    else
                    {
                        len = 1;
                    }
                }

                // All characters of this step get the current in-comment state.
                for (int i = offset; i < offset + len; i++)
                {
                    retval[i] = isInComment;
                }

                // A line comment does not carry over to the characters after it.
                if (isComment)
                {
                    isInComment = false;
                    isComment = false;
                }

                // A zero step cannot move the scan forward, so the scan ends.
                if (len == 0)
                {
                    break;
                }

                offset += len;
                length -= len;
            }
            return retval;

        }

        /// <summary>
        /// This method checks whether the word is inside a comment block or not.
        /// </summary>
        /// <param name="wordStart">The start position of the word.</param>
        /// <param name="text">The text.</param>
        /// <returns>TRUE if it is, else FALSE.</returns>
        public static bool IsInComment(int wordStart, string text)
        {
            // Scans from the start of the text.
            return IsInComment(wordStart, 0, text);
        }

        /// <summary>
        /// The start position of the comment is not needed by this overload.
        /// </summary>
        public static bool IsInComment(int wordStart, int searchToPos, string text)
        {
            int bogus;
            return IsInComment(wordStart, searchToPos, text, out bogus);

        }

        /// <summary>
        /// Scans from searchToPos up to wordStart with the same rules as BuildCommentMap and
        /// reports whether wordStart lies in a comment. A "*)" without an opener throws.
        /// commentStartAt gets the start of the first comment seen. For example, in "x // a" the
        /// "a" is in a comment, and in "x (* a *) y" the "y" is not.
        /// </summary>
        public static bool IsInComment(int wordStart, int searchToPos, string text, out int commentStartAt)
        {
            int openCommentCount = 0;
            commentStartAt = -1;
            bool isInComment = false;
            bool inQuotes = false;
            // The scan covers only the text before the word.
            int offset = searchToPos;
            int length = wordStart - searchToPos;

            // Reads two characters at a time, so a marker that starts at wordStart − 1 is not
            // examined.
            while (length >= 2)
            {
                int len = 1;

                string w = text.Substring(offset, 2);
                // Quote handling as in BuildCommentMap: "$'" does not end a string, and strings
                // open only outside comments.
                if (w[0] == '\'')
                {
                    if (inQuotes)
                    {
                        int pos = offset - 1;
                        if (pos >= 0)
                        {
                            if (text[pos] != '$')
                                inQuotes = false;
                        }
                        else
                            inQuotes = false;
                    }
                    else if (!isInComment)
                    {
                        inQuotes = true;
                    }
                }
                // Comment markers inside a string are ignored.
                if (!inQuotes)
                {
                    if (w == "(*")
                    {
                        openCommentCount++;
                        if (commentStartAt == -1)
                            commentStartAt = offset;
                        isInComment = true;
                        len = 2;
                    }
                    else if (w == "*)")
                    {
                        // Unlike BuildCommentMap, a closing marker with no opener is an error.
                        if (openCommentCount > 0)
                            openCommentCount--;
                        else
                            throw new ParserException(Localizable.StrClosingCommentBracketFoundWithoutAMatchingOpening, text, offset, 2);

                        isInComment = openCommentCount > 0;

                        if (isInComment && commentStartAt == -1)
                            commentStartAt = offset;

                        len = 2;
                    }
                    else if (w == "//")
                    {
                        // A line comment counts only outside a block comment.
                        if (!isInComment)
                        {
                            // The newline search covers the rest of the scan range plus the two
                            // marker characters, limited by the text length.
                            int block = Math.Min(length + 2, text.Length - offset);
                            int end = text.IndexOf("\n", offset, block);
                            // The word is inside when the line comment has no newline within reach
                            // or when the newline comes after the word.
                            if (end < 0 || (offset <= wordStart && wordStart < end))
                            {
                                if (commentStartAt == -1)
                                    commentStartAt = offset;
                                return true;
                            }
                            // Otherwise the scan continues on the line after the newline.
                            len = (end + 1) - offset;
                        }
                        else
                            len = 2;
                    }
                    else
                    {
                        len = 1;
                    }
                }

                offset += len;
                length -= len;
            }
            // The word lies inside a block comment when one is still open at the end of the scan.
            return isInComment;

        }

        /// <summary>
        /// Checks to see if this is a comment token.
        /// </summary>
        /// <param name="text">The string for the token.</param>
        /// <param name="offset">The starting position to check.</param>
        /// <param name="length">The length to check.</param>
        /// <returns>The length of the token found, or -1.</returns>
        public static int IsCommentToken(string text, int offset, int length)
        {
            // Accepts "//", "(*" and "*)".
            int commentLength = IsStopToken(text, offset, length, COMMENT);
            if (commentLength > 0)
                return commentLength;
            commentLength = IsStopToken(text, offset, length, BEGINCOMMENT);
            if (commentLength > 0)
                return commentLength;
            commentLength = IsStopToken(text, offset, length, ENDCOMMENT);
            if (commentLength > 0)
                return commentLength;
            return -1;
        }

        /// <summary>
        /// Determines whether the specified text is stop token.
        /// </summary>
        /// <param name="text">The text.</param>
        /// <param name="offset">The offset.</param>
        /// <param name="length">The length.</param>
        /// <returns>The length of the token found, or -1.</returns>
        public static int IsCommentOrBracketToken(string text, int offset, int length)
        {
            // Comment markers first, then single "(" and ")". Since "(*" is tested before "(", a
            // comment opener is never taken for a bracket.
            int stopTokenLength = IsCommentToken(text, offset, length);
            if (stopTokenLength >= 0)
                return stopTokenLength;

            stopTokenLength = IsStopToken(text, offset, length, OPENBRACKET);
            if (stopTokenLength > 0)
                return stopTokenLength;

            stopTokenLength = IsStopToken(text, offset, length, CLOSEBRACKET);
            if (stopTokenLength > 0)
                return stopTokenLength;

            return -1;
        }

        /// <summary>
        /// Determines whether the specified text is stop token.
        /// </summary>
        /// <param name="text">The text.</param>
        /// <param name="offset">The offset.</param>
        /// <param name="length">The length.</param>
        /// <returns>The length of the token found, or -1.</returns>
        public static int IsCommentOrSeparatorToken(string text, int offset, int length)
        {
            // Comment markers, then ":=", ":" and ";" — the set ParseVariablesCore splits
            // declarations with.
            int stopTokenLength = IsCommentToken(text, offset, length);
            if (stopTokenLength >= 0)
                return stopTokenLength;

            // ":=" is tested before ":", so an assignment comes back as one token.
            stopTokenLength = IsStopToken(text, offset, length, EQUALS);
            if (stopTokenLength > 0)
                return stopTokenLength;

            stopTokenLength = IsStopToken(text, offset, length, COLON);
            if (stopTokenLength > 0)
                return stopTokenLength;

            stopTokenLength = IsStopToken(text, offset, length, SEPARATOR);
            if (stopTokenLength > 0)
                return stopTokenLength;

            return -1;
        }

        /// <summary>
        /// Determines whether the specified text is stop token.
        /// </summary>
        /// <param name="text">The text.</param>
        /// <param name="offset">The offset.</param>
        /// <param name="length">The length.</param>
        /// <returns>The length of the token found, or -1.</returns>
        public static int IsCommentSeparatorOrBracketToken(string text, int offset, int length)
        {
            // The separator set plus "(" and ")", as ParseTypes uses to split type definitions.
            int stopTokenLength = IsCommentOrSeparatorToken(text, offset, length);
            if (stopTokenLength >= 0)
                return stopTokenLength;

            stopTokenLength = IsStopToken(text, offset, length, OPENBRACKET);
            if (stopTokenLength > 0)
                return stopTokenLength;

            stopTokenLength = IsStopToken(text, offset, length, CLOSEBRACKET);
            if (stopTokenLength > 0)
                return stopTokenLength;

            return -1;
        }

        /// <summary>
        /// Determines whether the specified text is stop token.
        /// </summary>
        /// <param name="text">The text.</param>
        /// <param name="offset">The offset.</param>
        /// <param name="length">The length.</param>
        /// <returns>The length of the token found, or -1.</returns>
        public static int IsCommentSeparatorArrayOrBracketToken(string text, int offset, int length)
        {
            // The set SyntaxCheck uses: comments, separators, parentheses and square brackets.
            int stopTokenLength = IsCommentSeparatorOrBracketToken(text, offset, length);
            if (stopTokenLength >= 0)
                return stopTokenLength;
            return IsArrayToken(text, offset, length);
        }

        /// <summary>
        /// Only "[" and "]".
        /// </summary>
        public static int IsArrayToken(string text, int offset, int length)
        {
            int stopTokenLength = IsStopToken(text, offset, length, OPENARRAYBRACKET);
            if (stopTokenLength > 0)
                return stopTokenLength;

            stopTokenLength = IsStopToken(text, offset, length, CLOSEARRAYBRACKET);
            if (stopTokenLength > 0)
                return stopTokenLength;

            return -1;
        }

        /// <summary>
        /// Determines whether the specified text is stop token.
        /// </summary>
        /// <param name="text">The text.</param>
        /// <param name="offset">The offset.</param>
        /// <param name="length">The length.</param>
        /// <returns>The length of the token found, or -1.</returns>
        public static int IsNonPathToken(string text, int offset, int length)
        {
            // The stop set for expressions in which "." and "[" still join a member path:
            // comments, separators, brackets, arithmetic, ",", "%", shifts and comparisons.
            int stopTokenLength = IsCommentSeparatorOrBracketToken(text, offset, length);
            if (stopTokenLength >= 0)
                return stopTokenLength;

            stopTokenLength = IsStopToken(text, offset, length, ","); //,
            if (stopTokenLength > 0)
                return stopTokenLength;

            // "*" is tested after the comment markers, so "(*" and "*)" are still found as
            // comments.
            stopTokenLength = IsStopToken(text, offset, length, PLUS); //+ Plus
            if (stopTokenLength > 0)
                return stopTokenLength;

            stopTokenLength = IsStopToken(text, offset, length, MINUS); //- Minus
            if (stopTokenLength > 0)
                return stopTokenLength;

            stopTokenLength = IsStopToken(text, offset, length, STAR); //* Times
            if (stopTokenLength > 0)
                return stopTokenLength;

            stopTokenLength = IsStopToken(text, offset, length, SLASH); // Divided By
            if (stopTokenLength > 0)
                return stopTokenLength;

            stopTokenLength = IsStopToken(text, offset, length, "%");
            if (stopTokenLength > 0)
                return stopTokenLength;

            // Shifts are tested before the single "<" and ">" in IsCompareToken, so "<<" stays one
            // token.
            stopTokenLength = IsStopToken(text, offset, length, SHIFTLEFT);
            if (stopTokenLength > 0)
                return stopTokenLength;

            stopTokenLength = IsStopToken(text, offset, length, SHIFTRIGHT);
            if (stopTokenLength > 0)
                return stopTokenLength;


            // Comparison operators come last.
            stopTokenLength = IsCompareToken(text, offset, length);
            if (stopTokenLength > 0)
                return stopTokenLength;

            return -1;
        }

        /// <summary>
        /// IsNonPathToken plus "[" and "]".
        /// </summary>
        public static int InNonPathArrayToke(string text, int offset, int length)
        {
            int stopToken = IsNonPathToken(text, offset, length);
            if (stopToken > 0)
                return stopToken;

            return IsArrayToken(text, offset, length);
        }

        /// <summary>
        /// The two-character forms come before "&lt;" and "&gt;", so "&lt;=" is one token and not
        /// "&lt;" followed by "=".
        /// </summary>
        public static int IsCompareToken(string text, int offset, int length)
        {
            int stopTokenLength = IsStopToken(text, offset, length, LESSEQUALS);
            if (stopTokenLength > 0)
                return stopTokenLength;

            stopTokenLength = IsStopToken(text, offset, length, GREATEREQUALS);
            if (stopTokenLength > 0)
                return stopTokenLength;

            stopTokenLength = IsStopToken(text, offset, length, LESS);
            if (stopTokenLength > 0)
                return stopTokenLength;

            stopTokenLength = IsStopToken(text, offset, length, GREATER);
            if (stopTokenLength > 0)
                return stopTokenLength;

            stopTokenLength = IsStopToken(text, offset, length, "=");
            if (stopTokenLength > 0)
                return stopTokenLength;

            return -1;
        }

        /// <summary>
        /// ":=" is tested before "=", so an assignment is not split into ":" and "=".
        /// </summary>
        public static int IsCompareOrEqualToken(string text, int offset, int length)
        {
            int stopToken = IsStopToken(text, offset, length, EQUALS);
            if (stopToken > 0)
                return stopToken;

            stopToken = IsCompareToken(text, offset, length);
            if (stopToken > 0)
                return stopToken;

            return -1;
        }

        /// <summary>
        /// Conditional-compilation directives, matched without case like every stop token.
        /// </summary>
        public static int IsConditionalCompilingDirectives(string text, int offset, int length)
        {
            int stopTokenLength = IsStopToken(text, offset, length, IFDEF);
            if (stopTokenLength > 0)
                return stopTokenLength;

            stopTokenLength = IsStopToken(text, offset, length, ELSE);
            if (stopTokenLength > 0)
                return stopTokenLength;

            stopTokenLength = IsStopToken(text, offset, length, ENDIF);
            if (stopTokenLength > 0)
                return stopTokenLength;

            return -1;
        }

        /// <summary>
        /// IsNonPathToken plus "[" and "]".
        /// </summary>
        public static int IsNonPathOrArrayToken(string text, int offset, int length)
        {
            int stopTokenLength = IsNonPathToken(text, offset, length);
            if (stopTokenLength >= 0)
                return stopTokenLength;

            stopTokenLength = IsStopToken(text, offset, length, "[");
            if (stopTokenLength > 0)
                return stopTokenLength;

            stopTokenLength = IsStopToken(text, offset, length, "]");
            if (stopTokenLength > 0)
                return stopTokenLength;

            return -1;
        }

        /// <summary>
        /// Also stops at ".", so a member path is split into its parts.
        /// </summary>
        public static int IsNonVarToken(string text, int offset, int length)
        {
            int stopTokenLength = IsNonPathOrArrayToken(text, offset, length);
            if (stopTokenLength >= 0)
                return stopTokenLength;

            stopTokenLength = IsStopToken(text, offset, length, CONCAT_VARIABLES);
            if (stopTokenLength > 0)
                return stopTokenLength;

            return -1;
        }
        #endregion

        #region Parse
        /// <summary>
        /// Separates a name from its type, and a type name from its definition in TYPE blocks.
        /// </summary>
        public const string COLON = ":";
        public const string SEPARATOR = ";";
        /// <summary>
        /// Assignment; SyntaxCheck expects the initial value after it.
        /// </summary>
        public const string EQUALS = ":=";
        /// <summary>
        /// Joins a variable to its members in a path.
        /// </summary>
        public const string CONCAT_VARIABLES = ".";
        public const string OPENBRACKET = "(";
        public const string CLOSEBRACKET = ")";
        public const string OPENARRAYBRACKET = "[";
        public const string CLOSEARRAYBRACKET = "]";
        public const string PLUS = "+";
        public const string MINUS = "-";
        public const string STAR = "*";
        public const string SLASH = "/";
        public const string SHIFTLEFT = "<<";
        public const string SHIFTRIGHT = ">>";
        public const string LESSEQUALS = "<=";
        public const string GREATEREQUALS = ">=";
        public const string LESS = "<";
        public const string GREATER = ">";
        /// <summary>
        /// Line-comment marker; EatComment ends such a comment at the newline.
        /// </summary>
        public const string COMMENT = "//";
        public const string BEGINCOMMENT = "(*";
        public const string ENDCOMMENT = "*)";
        public const string IFDEF = "#ifdef";
        public const string ELSE = "#else";
        public const string ENDIF = "#endif";

        /// <summary>
        /// The block tag named in the error when a group's text holds no block: VAR_GLOBAL, STRUCT,
        /// UNION or VAR.
        /// </summary>
        private static string GetAllowedOpenTag(IECObjectGroup group)
        {
            if (group.IsGlobal)
                return VAR_GLOBAL;
            if (group.IsStructure)
                return STRUCT;
            if (group.IsUnion)
                return UNION;

            return VAR; // default
        }

        /// <summary>
        /// One template per tag that opens a block. Every VAR kind closes with END_VAR, and TYPE
        /// gets no flags. ParseVariablesCore copies these values into a new Scope, so the templates
        /// themselves are not changed.
        /// </summary>
        public static ScopeInfo[] ScopeTags = new[]
                                                   {
                                                     new ScopeInfo(VAR, END_VAR, false, false, false, false),
                                                     new ScopeInfo(VAR_GLOBAL, END_VAR, true, false, false, false),
                                                     new ScopeInfo(VAR_INPUT, END_VAR, false, true, false, false),
                                                     new ScopeInfo(VAR_OUTPUT, END_VAR, false, false, true, false),
                                                     new ScopeInfo(VAR_IN_OUT, END_VAR, false, true, true, false),
                                                     new ScopeInfo(STRUCT, END_STRUCT, false, false, false, true),
                                                     new ScopeInfo(UNION, END_UNION, false, false, false, true),
                                                     new ScopeInfo(TYPE, END_TYPE, false, false, false, false),
                                                   };

        /// <summary>
        /// Returns the number of opening brackets minus closing brackets in [startPos, endPos).
        /// When counting parentheses, "(*…*)" comments are skipped whole, and a ")" right after "*"
        /// is not counted. For example, "f(a, (*x*) b" gives 1.
        /// </summary>
        public static int CountOpenedBrackets(string text, int startPos, int endPos, char openBracket = '(', char closeBracket = ')')
        {
            // endPos is limited to the text length.
            endPos = Math.Min(endPos, text.Length);
            int openBrackets = 0;
            bool isStar = false;
            // startPos must not be negative; the text is indexed directly.
            for (int i = startPos; i < endPos; i++)
            {
                if (text[i] == openBracket)
                {
                    // The whole comment is skipped. The -1 offsets the loop's increment, so
                    // scanning goes on right after "*)".
                    if (openBracket == '(' && i < (endPos - 1) && text[i + 1] == '*')
                    {
                        string c = EatComment(text, i, endPos - i);
                        i += c.Length - 1;
                    }
                    else
                        openBrackets++;

                    isStar = false;
                }
                else if (text[i] == closeBracket)
                {
                    // For other bracket pairs every closing bracket counts.
                    if (closeBracket != ')' || (closeBracket == ')' && !isStar))
                        openBrackets--;
                    isStar = false;
                }
                else if (text[i] == '*')
                {
                    isStar = true;
                }
                else
                    isStar = false;
            }
            return openBrackets;
        }

        /// <summary>
        /// True when brackets opened from startPos are still unbalanced at pos, with pos itself
        /// included. A negative count also gives true.
        /// </summary>
        public static bool IsInBrackets(string text, int startPos, int pos, char openBracket, char closeBracket)
        {
            // pos + 1 makes the character at pos part of the count.
            int endPos = Math.Min(pos + 1, text.Length);
            int openBrackets = CountOpenedBrackets(text, startPos, endPos, openBracket, closeBracket);
            return openBrackets != 0;
        }

        /// <summary>
        /// Called once per parameter. startSpan and spanLength cover the whole slot from just after
        /// the previous separator; startParam and paramLength cover the parameter text without
        /// trailing whitespace.
        /// </summary>
        public delegate void ParamDetectedHandler(string text, int parameterIndex, int startSpan, int spanLength,
                                      int startParam, int paramLength);

        /// <summary>
        /// Counts and reports the parameters of a bracketed list. Leading whitespace and "(*"
        /// comments are skipped, and one opening bracket is consumed if it comes first. The walk
        /// then splits at separators that lie outside nested brackets, strings and comments, and
        /// stops at the matching closing bracket, "//" or ";". closed tells whether that closing
        /// bracket was found. For example, "(a, b)" with ',' reports "a" and "b", returns 2 and
        /// sets closed.
        /// </summary>
        public static int CountParameters(string text, char paramSeparator, char openBracket, char closeBracket, int startPos, int length, out bool closed, ParamDetectedHandler paramHandler)
        {
            int activeParameter = 0;
            bool hasClosedBracket = false;
            int whiteSpaceLength = 0;
            bool hasOpenBracket = false;
            // The scan covers [startPos, startPos + length).
            int endPos = startPos + length;
            // Check for a comment or an open bracket.
            int i;
            // Skips whitespace and block comments in front of the list.
            for (i = startPos; i < endPos; i++)
            {
                var c = text[i];
                if (Char.IsWhiteSpace(c))
                    whiteSpaceLength++;
                else
                {
                    bool isStar = false;

                    // "(*" starts a comment, not the list, even when the bracket is '('.
                    if (c == '(' && i < (text.Length - 1) && text[i + 1] == '*')
                    {
                        isStar = true;
                    }
                    // The opening bracket is consumed and the whitespace count starts again after
                    // it.
                    if (c == openBracket && !isStar)
                    {
                        hasOpenBracket = true;
                        whiteSpaceLength = 0;
                        i++;
                    }
                    // The first character that is not whitespace and not a comment ends the prefix
                    // scan; when it was the bracket, i already points past it.
                    if (!isStar) break;
                    string comment = EatComment(text, i, text.Length - i);
                    i += comment.Length;
                }
            }
            // With a whitespace separator, as in space-separated lists, runs of whitespace act as
            // one separator.
            bool mergeDelimiters = Char.IsWhiteSpace(paramSeparator);
            // The first slot starts at the whitespace just before i.
            int activeParameterStart = i - whiteSpaceLength;

            // Start of the current parameter's text, or -1 until a non-whitespace character is
            // seen.
            int activeParameterOffset = -1;
            // Odd while inside a string literal.
            int openStringLiteral = 0;
            int openBrackets = 0;
            for (; i < endPos; i++)
            {
                // Inside a string, the scan jumps to the next quote. A string without a closing
                // quote ends the scan at endPos.
                if ((openStringLiteral & 1) == 1)
                {
                    // End of a string
                    i = text.IndexOf('\'', i);
                    if (i < 0)
                    {
                        i = endPos;
                        break;
                    }
                    openStringLiteral--;
                    continue;
                }
                var c = text[i];
                // Block comments between parameters are skipped and counted as whitespace, so they
                // do not lengthen the parameter text.
                if (!Char.IsWhiteSpace(c) && openStringLiteral == 0 && c == '(' && i < (text.Length - 1) && text[i + 1] == '*')
                {
                    string comment = EatComment(text, i, text.Length - i);
                    i += comment.Length;
                    whiteSpaceLength += comment.Length;
                    if (i >= text.Length || i >= endPos)
                        break;
                    c = text[i];
                }
                // A closing bracket lowers the depth. Only the one that goes below zero ends the
                // list, and then only if the list had an opening bracket.
                if (c == closeBracket)
                {
                    openBrackets--;
                    // Without an opening bracket, or at depth 0 or more, the closing bracket
                    // belongs to a nested group.
                    if (!hasOpenBracket || openBrackets >= 0)
                        continue;

                    // The list is closed. An empty last slot, as in "()", is not reported here.
                    hasClosedBracket = true;
                    if (activeParameterOffset < 0)
                        break;

                    if (paramHandler != null)
                        paramHandler(text, activeParameter, activeParameterStart, i - activeParameterStart, activeParameterOffset, i - activeParameterOffset - whiteSpaceLength);
                    activeParameter++;
                    activeParameterOffset = activeParameterStart = -1;
                    break;
                }
                // Whitespace is counted so that it can be cut from the end of the parameter text.
                if (Char.IsWhiteSpace(c))
                {
                    whiteSpaceLength++;
                }
                else if (c == '\'')
                {
                    // A quote opens a string; when it is the first text of the parameter, the
                    // parameter starts there.
                    if (openStringLiteral == 0 && activeParameterOffset < 0)
                    {
                        activeParameterOffset = i;
                        whiteSpaceLength = 0;
                    }
                    openStringLiteral++;
                }
                else if (c == openBracket)
                {
                    openBrackets++;
                }
                else
                {
                    // Characters inside nested brackets belong to the current parameter.
                    if (openBrackets > 0)
                        continue;
                    // A line comment ends the scan.
                    if (c == '/' && i < (text.Length - 1) && text[i + 1] == '/')
                    {
                        break;
                    }
                    // A separator closes the current parameter, even an empty one, and starts the
                    // next slot right after it.
                    if (c == paramSeparator)
                    {
                        if (activeParameterOffset < 0)
                        {
                            activeParameterOffset = i;
                            whiteSpaceLength = 0;
                        }
                        if (paramHandler != null)
                            paramHandler(text, activeParameter, activeParameterStart, i - activeParameterStart, activeParameterOffset, i - activeParameterOffset - whiteSpaceLength);
                        activeParameterOffset = -1;
                        activeParameterStart = i + 1;
                        activeParameter++;
                        whiteSpaceLength = 0;
                    }
                    else
                    {
                        // With whitespace separators, text after a run of whitespace starts a new
                        // parameter; the previous one is reported first.
                        if ((whiteSpaceLength > 0) & mergeDelimiters)
                        {
                            if (activeParameterOffset >= 0)
                            {
                                if (paramHandler != null)
                                    paramHandler(text, activeParameter, activeParameterStart, i - activeParameterStart, activeParameterOffset, i - activeParameterOffset - whiteSpaceLength);
                                activeParameter++;
                            }
                            activeParameterOffset = activeParameterStart = i;
                        }
                        whiteSpaceLength = 0;
                        if (activeParameterOffset < 0)
                            activeParameterOffset = i;
                        // ";" ends the statement and the scan; the parameter is reported after the
                        // loop.
                        if (c == ';')
                            break;
                    }
                }
            }

            // Reports the parameter that was still open when the scan stopped, such as the last
            // one of an unclosed list; an empty trailing slot is reported starting at i.
            if (activeParameterStart >= 0)
            {
                if (paramHandler != null)
                {
                    // After at least one parameter, an empty slot is reported at the stop position
                    // with length 0.
                    if (activeParameter > 0 && activeParameterOffset < 0)
                    {
                        activeParameterOffset = i;
                        whiteSpaceLength = 0;
                    }
                    paramHandler(text, activeParameter, activeParameterStart, i - activeParameterStart,
                                 activeParameterOffset, i - activeParameterOffset - whiteSpaceLength);
                }
                activeParameter++;
            }

            // true only when the list's own closing bracket was reached.
            closed = hasClosedBracket;
            return activeParameter;
        }

        /// <summary>
        /// Runs CountParameters, records each parameter's text span, and finds which parameter the
        /// caret is in. A caret on the slot's last position counts for that slot, and later slots
        /// win ties. For example, in "(a, b)" caret 2, on the comma, gives 0, and caret 4 gives 1.
        /// The result is -1 when the caret is in no slot.
        /// </summary>
        public static void CountParameters(string text, char paramSeparator, char openBracket, char closeBracket, int startPos, int length, int caretPos, out bool closed, out int caretOverParameter, List<Span> spans)
        {
            if (spans != null)
                spans.Clear();
            // Stays -1 when no slot contains the caret.
            int activeParameter = -1;
            CountParameters(text, paramSeparator, openBracket, closeBracket, startPos, length, out closed,
                            (t, parameterIndex, startSpan, spanLength, startParam, paramLength) =>
                            {
                                // Slots without parameter text have startParam -1 and get no span.
                                if (startParam >= 0 && spans != null)
                                    spans.Add(new Span { _pos = startParam, _length = paramLength });
                                // The slot range is inclusive at both ends.
                                if (caretPos == startSpan || ((caretPos >= startSpan) && caretPos <= (startSpan + spanLength)))
                                    activeParameter = parameterIndex;
                            });
            caretOverParameter = activeParameter;
        }

        /// <summary>
        /// Returns the index of the bracket that closes the one at startPos, searching up to endPos
        /// inclusive and skipping quoted strings; it returns -1 when there is none. isBracketOpen
        /// counts as already being inside a bracket. For example, "a[b[1]]" from 1 gives 6.
        /// </summary>
        public static int MatchOpeningBracket(string text, int startPos, int endPos, bool isBracketOpen, char openBracket = '[', char closeBracket = ']')
        {
            // The depth starts at 1 when startPos is on an opening bracket or the caller says one
            // is already open.
            int openBrackets = text[startPos] == openBracket || isBracketOpen != false ? 1 : 0;
            // Starting on a quote means starting inside a string.
            int openStringLiteral = text[startPos] == '\'' ? 1 : 0;
            for (int i = startPos + 1; i <= endPos; i++)
            {
                var c = text[i];
                // Inside a string the scan jumps to the next quote; the brackets in between are
                // not counted.
                if ((openStringLiteral & 1) == 1)
                {
                    // End of a string
                    i = text.IndexOf('\'', i);
                    if (i < 0)
                        break;
                    openStringLiteral--;
                    continue;
                }

                if (c == '\'')
                {
                    openStringLiteral++;
                }
                else if (c == openBracket)
                {
                    openBrackets++;
                }
                else if (c == closeBracket)
                {
                    // The bracket that brings the depth back to 0 is the match.
                    if (--openBrackets == 0)
                        return i;
                }
            }

            // No matching bracket within endPos.
            return -1;
        }

        /// <summary>
        /// The square-bracket form, starting on the opening bracket.
        /// </summary>
        public static int MatchOpeningBracket(string text, int startPos, int endPos)
        {
            return MatchOpeningBracket(text, startPos, endPos, false, '[', ']');
        }

        /// <summary>
        /// Splits the contents of an index list, for example the "1, i+1" in "a[1, i+1]".
        /// </summary>
        public static void ExtractArrayParameters(string text, char paramSeparator, int startPos, int endPos, List<Span> spans)
        {
            ExtractParameters(text, '[', ']', paramSeparator, startPos, endPos, spans);
        }

        /// <summary>
        /// Splits the contents of a call's argument list.
        /// </summary>
        public static void ExtractFunctionParameters(string text, char paramSeparator, int startPos, int endPos, List<Span> spans)
        {
            ExtractParameters(text, '(', ')', paramSeparator, startPos, endPos, spans);
        }

        /// <summary>
        /// Adds a span for each parameter in [startPos, endPos], splitting at separators that are
        /// outside nested brackets and strings. A span runs from the parameter's first to its last
        /// non-whitespace character. For example, in "f(a, g(1,2))" from 2 to 10 with ',', the
        /// spans are "a" at 2 and "g(1,2)" at 5.
        /// </summary>
        private static void ExtractParameters(string text, char openBracket, char closedBracket, char paramSeparator, int startPos, int endPos, List<Span> spans)
        {
            if (spans != null)
                spans.Clear();


            // paramStart and paramEnd mark the current parameter, or -1 before one starts.
            int pos = startPos;
            int paramStart = -1;
            int paramEnd = -1;

            while (pos <= endPos)
            {
                // A bracket group is taken whole as part of the current parameter.
                if (text[pos] == openBracket)
                {
                    // MatchOpeningBracket handles nesting and quotes inside the group.
                    int closePos = MatchOpeningBracket(text, pos, endPos, false, openBracket, closedBracket);
                    if (closePos > 0)
                    {
                        if (paramStart < 0)
                            paramStart = pos;
                        paramEnd = closePos;
                        pos = closePos + 1;
                        continue;
                    }
                    // An unmatched bracket takes the rest of the range as part of the parameter.
                    if (paramStart < 0)
                        paramStart = pos;
                    paramEnd = endPos;
                    pos = endPos + 1;
                    break;
                }
                // A separator closes the current parameter; a separator with no parameter before
                // it adds nothing.
                if (text[pos] == paramSeparator)
                {
                    if (paramStart > 0)
                    {
                        spans.Add(new Span { _pos = paramStart, _length = paramEnd - paramStart + 1 });
                        paramStart = paramEnd = -1;
                    }
                    pos++;
                }
                else if (text[pos] == '\'')
                {
                    // A quoted string is taken whole, "$'" escapes included.
                    if (paramStart < 0)
                        paramStart = pos;
                    // SkipQuotedString returns the position after the closing quote, so one less
                    // is the quote itself and becomes the parameter end.
                    pos = SkipQuotedString(text, pos, endPos) - 1;
                    paramEnd = pos;
                    pos++;
                }
                else
                {
                    // Whitespace extends neither the start nor the end of a parameter.
                    if (!Char.IsWhiteSpace(text[pos]))
                    {
                        if (paramStart < 0)
                            paramStart = paramEnd = pos;
                        else
                            paramEnd = pos;
                    }
                    pos++;
                }

            }
            // The last parameter has no separator after it and is added here.
            if (paramStart > 0)
            {
                spans.Add(new Span { _pos = paramStart, _length = paramEnd - paramStart + 1 });
                paramStart = paramEnd = -1;
            }
        }

        /// <summary>
        /// Replaces all variables of a group with those declared in the text. Parsing runs on a
        /// worker thread. With dirty notifications held back, every existing variable is removed
        /// and a new one is generated from each declaration. With renameVariablesInFiles, old names
        /// that were dropped are paired with new variables and UpdateName is called on them. A
        /// parse error leaves the group unchanged, because removal comes after parsing.
        /// </summary>
        public static void ImportVariables(string text, IECObjectGroup group, IList<ParserException> warnings, bool renameVariablesInFiles)
        {
            // The parse runs in a cancelable worker operation that logs progress, and its scopes
            // are handed back here.
            IEnumerable<Scope> scopes =
                CancelableOperation.ExecuteWithResultInThread(delegate(SimpleCommunicationsContext oc)
                                                              {
                                                                  CancelableOperation.Progress.LogMessage(Localizable.StrLoadingText_);
                                                                  return ParseVariables(text, group?.Container?.Project, group, warnings);
                                                              },
                                            new SimpleCommunicationsContext(), 250);

            //remember old names for new generated variables to rename in MsgMgr files
            var oldVarsNames = new List<string>();
            var updatedVars = new List<IECObjectVariable>();

            // Removing and re-creating variables happens under IgnoreSetDirtyRequests, so the
            // changes are made as one batch.
            using (group.Container.IgnoreSetDirtyRequests(false))
            {
                // ToList takes a copy, because RemoveFromProject changes group.Variables.
                foreach (var v in group.Variables.ToList())
                {
                    oldVarsNames.Add(v.DisplayName);
                    v.RemoveFromProject();
                }

                // Variables are created in scope order and then in declaration order.
                foreach (Scope s in scopes)
                    foreach (Definition v in s.Variables)
                        updatedVars.Add(v.GenerateVariable());
            }

            // Pairs dropped old names with new variables so that the new ones can take over
            // references to the old names.
            if (renameVariablesInFiles)
            {
                //get pairs to update
                //if two vars have the same name, ignore the rename (it will revert to the default symbol in msgmgr, existing bindings shouldn't be affected)
                var pairs = new Dictionary<IECObjectVariable, string>();
                // Names kept, compared without case, are removed from both lists; i steps back
                // after each removal so that no entry is skipped.
                for (int i = 0; i < updatedVars.Count; i++)
                {
                    // Only the first old name with the same spelling is removed, so two variables
                    // with the same name leave one old copy behind.
                    var sameName = oldVarsNames.FirstOrDefault(n => string.Compare(n, updatedVars[i].DisplayName, true) == 0);
                    if (sameName != null)
                    {
                        oldVarsNames.Remove(sameName);
                        updatedVars.Remove(updatedVars[i]);
                        i--;
                    }
                }
                // The remaining names are paired by position, and only when there are no more old
                // names than new variables. For example, old [A, B] and new [A, C] pair B with C.
                if (oldVarsNames.Count <= updatedVars.Count)
                    for (int i = 0; i < oldVarsNames.Count; i++)
                        pairs[updatedVars[i]] = oldVarsNames[i];
                // Each paired variable gets UpdateName with its old name, run in the UI context.
                if (pairs.Any())
                {
                    //saving it will rename they inside msgmgr files
                    CancelableOperation.ExecuteInUIContext(
                        delegate(ICommunicationsContext context)
                        {
                            foreach (var v in pairs.Keys)
                                v.UpdateName(pairs[v], context);
                        }, 500);
                }
            }
        }

        /// <summary>
        /// Merges the text into a group: existing variables whose names, compared without case,
        /// also appear in the text are removed, the others are kept, and a variable is generated
        /// for every declaration. Unlike ImportVariables, this runs without holding back dirty
        /// notifications.
        /// </summary>
        public static void UpdateVariables(string text, IECObjectGroup group, IList<ParserException> warnings)
        {
            IEnumerable<Scope> scopes =
                CancelableOperation.ExecuteWithResultInThread(delegate(SimpleCommunicationsContext oc)
                                                              {
                                                                  CancelableOperation.Progress.LogMessage(Localizable.StrUpdatingText_);
                                                                  return ParseVariables(text, group?.Container?.Project, group, warnings);
                                                              },
                               new SimpleCommunicationsContext(), 250);

            // ToList takes a copy, because RemoveFromProject changes the collection being walked.
            foreach (var existing in group.Variables.ToList())
            {
                // Check if in new definition.
                bool exists = false;
                foreach (Scope s in scopes)
                {
                    // A match in any scope counts; the search stops at the first scope that
                    // declares the name.
                    exists = s.Variables.FirstOrDefault(v => String.Compare(existing.DisplayName, getProperty_Name(v.Name), true) == 0) != null;
                    if (exists)
                        break;
                }
                if (exists)
                {
                    existing.RemoveFromProject();
                }
            }

            // Every declaration is generated again, including those with names that had no
            // existing variable.
            foreach (Scope s in scopes)
                foreach (Definition v in s.Variables)
                {
                    v.GenerateVariable();
                }
        }

        /// <summary>
        /// Moves offset to newOffset and shrinks length by the same distance, so offset + length
        /// stays the same; returns the new length. For example, offset 3, length 10 and newOffset 8
        /// give offset 8 and length 5.
        /// </summary>
        private static int RecalcLength(int newOffset, ref int length, ref int offset)
        {
            int len = newOffset - offset;
            offset = newOffset;
            length = length - len;
            return length;
        }

        /// <summary>
        /// The same as the three-argument overload without a project, so struct bindings are not
        /// checked against a project.
        /// </summary>
        public static IEnumerable<TypeDefinition> ParseTypes(string text, IList<ParserException> exceptionList)
        {
            return ParseTypes(text, null, exceptionList);
        }

        /// <summary>
        /// Scans the text for TYPE…END_TYPE blocks and returns one definition per "name : …;"
        /// entry. STRUCT and UNION bodies become StructTypeDefinition, "(…)" lists become enums,
        /// and "Base (…)" becomes a bit field. Comments just before an entry become its comment.
        /// Duplicate type names, missing ":", "(", ")" or ";", and bad structure bodies throw; enum
        /// and bit-field problems are warnings.
        /// </summary>
        public static IEnumerable<TypeDefinition> ParseTypes(string text, IProject project, IList<ParserException> warnings)
        {
            List<TypeDefinition> typeDefinitions = new List<TypeDefinition>();

            // offset and length move together through RecalcLength, so offset + length is always
            // the end of the text.
            int offset = 0;
            int length = text.Length;
            bool isStopToken = false;
            int wordStart = 0;
            int wordLength = 0;
            // Set right after a comment; the first unrelated word then keeps the collected
            // comments, and the next one clears them.
            bool possibleComment = false;
            // True between TYPE and END_TYPE; names outside such a block are not read as type
            // definitions.
            bool inTypeDefinition = false;
            // Comment text collected for the next type defined; cleared when a type uses it or
            // END_TYPE is reached.
            StringBuilder comments = new StringBuilder();

            // Shared name map for member validation across every structure in the text, so a
            // member repeated within one structure is caught.
            var enumVariables = new Dictionary<string, Definition>();

            // Each pass consumes one word or comment; the loop stops when no text is left.
            do
            {
                // Comments, separators and brackets are stop tokens, so "Color:(" comes back in
                // three parts.
                string word = EatWord(text, offset, length, out wordStart,
                              out wordLength, out isStopToken, IsCommentSeparatorOrBracketToken);
                if (!String.IsNullOrEmpty(word))
                {
                    // Moves past the word before deciding what it is.
                    RecalcLength(wordStart + wordLength, ref length, ref offset);
                    if (!isStopToken)
                    {
                        // A TYPE keyword starts accepting type definitions.
                        if (String.Equals(word, TYPE, StringComparison.OrdinalIgnoreCase))
                        {
                            inTypeDefinition = true;
                            possibleComment = false;
                        }
                        else if (String.Equals(word, END_TYPE, StringComparison.OrdinalIgnoreCase))
                        {
                            // END_TYPE ends the block and drops any comments not used by a type.
                            inTypeDefinition = false;
                            possibleComment = false;
                            comments.Clear();
                        }
                        else if (IsCommentToken(text, wordStart, length + wordLength) > 0)
                        {
                            string comment = EatComment(text, wordStart, length + wordLength);
                            comments.Append(getProperty_FromComment(comment, Definition.s_RegexComment, "comment_text"));
                            possibleComment = true;
                            RecalcLength(offset + comment.Length, ref length, ref offset);
                        }
                        else if (inTypeDefinition)
                        {
                            // Any other word inside a TYPE block is taken as the name of a type.
                            possibleComment = false;
                            string name = word;
                            // Type names must be unique within the text, compared without case.
                            if (typeDefinitions.FirstOrDefault(d => String.Equals(d.Name, name, StringComparison.OrdinalIgnoreCase)) != null)
                                throw new ParserException(String.Format(Localizable.StrDuplicateTypeName_0_, name), text, wordStart, name.Length);
                            // The ":" is searched forward from the name, so only whitespace or
                            // comments should stand between them.
                            int colonPos = text.IndexOf(':', offset);
                            if (colonPos < 0)
                                throw new ParserException("Expected :", text, offset, 1);

                            // Moves past the colon to the definition part.
                            RecalcLength(colonPos + 1, ref length, ref offset);
                            // Parentheses are stop tokens here, so a "(" right after the colon
                            // comes back alone and starts an enum.
                            word = EatWord(text, offset, length, out wordStart, out wordLength, out isStopToken, IsCommentOrBracketToken);
                            if (!String.IsNullOrEmpty(word))
                            {
                                RecalcLength(wordStart + wordLength, ref length, ref offset);
                                // A plain word or a "(" starts a definition; a comment after the
                                // colon is collected instead.
                                if (!isStopToken || word == OPENBRACKET)
                                {
                                    // STRUCT and UNION are compared without case.
                                    bool isStruct = String.Equals(word, STRUCT, StringComparison.OrdinalIgnoreCase);
                                    bool isUnion = String.Equals(word, UNION, StringComparison.OrdinalIgnoreCase);
                                    if (isStruct || isUnion)
                                    {
                                        int endOfStruct = -1;
                                        // Parses from the STRUCT or UNION word with a single
                                        // scope, so the scan stops at the first END_STRUCT or
                                        // END_UNION; endOfStruct is the position after it.
                                        IEnumerable<Scope> structScopes =
                                            ParseVariablesCore(text, wordStart, length + wordLength,
                                                               null, warnings, false, out endOfStruct);
                                        // The first block found is used as the structure body.
                                        Scope structScope = structScopes.FirstOrDefault();
                                        if (structScope == null)
                                            throw new ParserException(isStruct ? "STRUCT body expected" : "UNION body expected", text, wordStart, length + wordLength);


                                        // The nulls skip the name and type checks that need a
                                        // container; member names are checked against
                                        // enumVariables in the next call.
                                        structScope.ParseVariables(text, warnings, null, null, null, null);
                                        // Validation also checks member bindings when a project is
                                        // given.
                                        structScope.ValidateVariables(structScopes, warnings, null, null, project, null, null, enumVariables);
                                        StructTypeDefinition structTypeDef = new StructTypeDefinition(name, text, wordStart,
                                                               structScope.Variables, comments.ToString(), isStruct);

                                        // The type covers the text from the STRUCT or UNION word
                                        // through its end tag.
                                        structTypeDef.SetLength(endOfStruct - wordStart);
                                        typeDefinitions.Add(structTypeDef);
                                        comments.Clear();

                                        // Scanning continues after the end tag, and the ";" is
                                        // searched from there.
                                        RecalcLength(endOfStruct, ref length, ref offset);
                                    }
                                    else if (word == OPENBRACKET)
                                    {
                                        // The enum list runs from the "(" to the first ")" after
                                        // it.
                                        int closeBracketPos = text.IndexOf(')', offset);
                                        if (closeBracketPos < 0)
                                            throw new ParserException("Missing )", text, offset, length);

                                        // The text between the brackets; for example, "(Red,
                                        // Green, Blue)" gives "Red, Green, Blue".
                                        string enums = text.Substring((wordStart + 1), (closeBracketPos - wordStart - 1));
                                        // Split on commas with leading spaces kept; ParseEnumValue
                                        // handles them.
                                        string[] values = enums.Split(',');
                                        var names = new List<string>();

                                        if (values.Length == 0)
                                            warnings?.Add(new ParserException("Enum type needs at least two values to be defined.", text, wordStart, length + wordLength));

                                        // Entries that cannot be parsed and explicit values are
                                        // reported as warnings, and a given value is ignored.
                                        // Duplicate names, compared without case, throw.
                                        foreach (var v in values)
                                        {
                                            string enumName = string.Empty;
                                            string enumValue = string.Empty;
                                            // warnings may be null here, so every warning uses ?.
                                            if (!EnumTypeDefinition.ParseEnumValue(v, out enumName, out enumValue))
                                                warnings?.Add(new ParserException(string.Format(Localizable.StrInvalidEnumValue_0_Specified_, v), text, wordStart, length + wordLength));
                                            else if (!string.IsNullOrEmpty(enumValue))
                                                warnings?.Add(new ParserException(string.Format(Localizable.StrEnumValue_0_1_WillBeIgnored_, enumName, enumValue), text, wordStart, length + wordLength));

                                            // Names are compared in upper case, so "red" and "Red"
                                            // are duplicates.
                                            string nameUPPER = enumName.ToUpperInvariant();
                                            if (names.FirstOrDefault(e => e.Equals(nameUPPER)) != null)
                                                throw new ParserException("Duplicate enum value.", text, wordStart + 1, enums.Length);


                                            names.Add(nameUPPER);
                                        }

                                        // The raw entries are stored, and Serialize parses them
                                        // again.
                                        EnumTypeDefinition enumDef = new EnumTypeDefinition(name, text, wordStart, values, comments.ToString());
                                        typeDefinitions.Add(enumDef);

                                        // The position is left on the ")" itself; the ";" search
                                        // below starts from there.
                                        RecalcLength(closeBracketPos, ref length, ref offset);

                                        comments.Clear();
                                    }
                                    else
                                    {
                                        // Any other word is the base type of a bit field, for
                                        // example "WORD" in "Flags : WORD (Ready:0, Busy:1);".
                                        string parentType = word;
                                        // The bit list is the text between the next "(" and the
                                        // first ")" after it.
                                        int openBracketPos = text.IndexOf('(', offset);
                                        if (openBracketPos < 0)
                                            throw new ParserException("Missing (", text, offset, length);

                                        // Moves past the "(".
                                        RecalcLength(openBracketPos + 1, ref length, ref offset);

                                        int closeBracketPos = text.IndexOf(')', offset);
                                        if (closeBracketPos < 0)
                                            throw new ParserException("Missing )", text, offset, length);

                                        // Moves past the ")".
                                        RecalcLength(closeBracketPos + 1, ref length, ref offset);
                                        string enums =
                                            text.Substring((openBracketPos + 1),
                                                           (closeBracketPos - openBracketPos - 1));
                                        // Split on commas; GetBitValues trims each name and bit.
                                        string[] values = enums.Split(',');

                                        var names = new List<string>();
                                        foreach (var v in values)
                                        {
                                            var bitName = string.Empty;
                                            var bitValue = string.Empty;
                                            var bitWarning = string.Empty;
                                            // The return value is not needed here; the name and
                                            // warning come back through the out arguments.
                                            BitFieldTypeDefinition.GetBitValues(v, out bitName, out bitValue, out bitWarning);
                                            // Entries without a name are left out of the duplicate
                                            // check.
                                            if (!string.IsNullOrWhiteSpace(bitName))
                                            {
                                                string nameUPPER = bitName.ToUpperInvariant();
                                                if (names.FirstOrDefault(b => b.Equals(nameUPPER)) != null)
                                                    throw new ParserException("Duplicate bit field name", text, openBracketPos + 1, enums.Length);
                                                else
                                                    names.Add(nameUPPER);
                                            }
                                            // Bit problems are warnings placed on the list text.
                                            if (!String.IsNullOrEmpty(bitWarning))
                                                warnings?.Add(new ParserException(bitWarning, text, openBracketPos + 1, closeBracketPos - openBracketPos - 1));
                                        }

                                        {
                                            // All raw entries are stored, and Serialize keeps only
                                            // those with a name and an integer bit.
                                            BitFieldTypeDefinition enumDef = new BitFieldTypeDefinition(name, text, wordStart, parentType, values, comments.ToString());
                                            typeDefinitions.Add(enumDef);

                                            comments.Clear();
                                        }


                                    }


                                    // Every type definition must end with ";", searched from the
                                    // current position.
                                    int semicolonPos = text.IndexOf(';', offset);
                                    if (semicolonPos < 0)
                                        throw new ParserException("Missing ;", text, offset, length);

                                    RecalcLength(semicolonPos + 1, ref length, ref offset);
                                }
                                else if (IsCommentToken(text, wordStart, length + wordLength) > 0)
                                {
                                    // A comment after the colon is collected for the type being
                                    // defined, and scanning continues.
                                    string comment = EatComment(text, wordStart, length + wordLength);
                                    comments.Append(getProperty_FromComment(comment, Definition.s_RegexComment, "comment_text"));
                                    possibleComment = true;
                                    RecalcLength(offset + comment.Length, ref length, ref offset);
                                }
                                else
                                {
                                    // Any other stop token after the colon, such as ";" or ":=",
                                    // is an error.
                                    throw new ParserException(String.Format(Localizable.StrInvalidToken_0_FollowingTypeName_, word), text, wordStart, length - (wordStart - offset));
                                }

                            }
                            else
                            {
                                // Nothing follows the colon, so the scan ends.
                                length = 0;
                            }
                        }
                        else
                        {
                            // A word outside a TYPE block keeps the collected comments only when a
                            // comment came just before it; the flag is cleared either way.
                            if (!possibleComment)
                                comments.Clear();
                            possibleComment = false;
                        }
                    }
                    else if (IsCommentToken(text, wordStart, length + wordLength) > 0)
                    {
                        // A comment outside any definition is collected for the next type.
                        string comment = EatComment(text, wordStart, length + wordLength);
                        comments.Append(getProperty_FromComment(comment, Definition.s_RegexComment, "comment_text"));
                        possibleComment = true;
                        RecalcLength(wordStart + comment.Length, ref length, ref offset);
                    }

                }
                else
                {
                    // Only whitespace is left.
                    length = 0;
                }
            } while (length > 0);

            return typeDefinitions;
        }

        /// <summary>
        /// Finds declaration blocks by their tags and leaves their bodies for Scope.ParseVariables.
        /// Outside a block, a start tag that is not in a comment opens a Scope; this is checked
        /// against the group with CanBeScopeOf when a group is given. A "PROGRAM name" header is
        /// skipped. Inside a block, only the matching end tag, also not in a comment, closes it.
        /// With multiScope false the scan stops after the first block, and newOffset is just past
        /// its end tag.
        /// </summary>
        private static IEnumerable<Scope> ParseVariablesCore(string text, int offset, int length, IECObjectGroup group, IList<ParserException> warnings, bool multiScope, out int newOffset)
        {
            // Stays at the start position when nothing is found.
            newOffset = offset;
            List<Scope> scopes = new List<Scope>();

            // Built once for the whole text, so comments are looked up by absolute position.
            bool[] commentMap = BuildCommentMap(text);

            // The block that is open, or null between blocks.
            Scope scope = null;

            int wordStart = 0;
            int wordLength = 0;
            bool isStopToken = false;

            do
            {
                // Separators and comment markers come back as stop tokens, so words like "x:INT"
                // are split.
                string word = EatWord(text, offset, length, out wordStart,
                                      out wordLength, out isStopToken, IsCommentOrSeparatorToken);
                if (!String.IsNullOrEmpty(word))
                {
                    // By default scanning resumes after the word.
                    newOffset = wordStart + wordLength;
                    if (!isStopToken)
                    {
                        // Between blocks, only start tags and PROGRAM are acted on; any other word
                        // is skipped.
                        if (scope == null)
                        {
                            // Begining of scope found.
                            ScopeInfo scopeTag = ScopeTags.FirstOrDefault(t => String.Compare(t.StartTag, word, true) == 0);
                            // A tag inside a comment, such as "(* VAR *)", does not open a block.
                            if (scopeTag != null && !commentMap[wordStart])
                            {
                                // A tag that is not allowed in the group, for example VAR_INPUT in
                                // a global group, throws at the tag.
                                if (group != null && !scopeTag.CanBeScopeOf(group))
                                {
                                    throw new ParserException(String.Format(Localizable.StrUnexpected_0_, scopeTag.StartTag), text, wordStart, scopeTag.StartTag.Length);
                                }
                                // The new scope copies the tag's flags, and the rest of the start
                                // line is then read for modifiers.
                                scope = new Scope(text, wordStart) { StartTag = scopeTag.StartTag, EndTag = scopeTag.EndTag, IsGlobal = scopeTag.IsGlobal, IsInput = scopeTag.IsInput, IsOutput = scopeTag.IsOutput, IsStructOrUnion = scopeTag.IsStructOrUnion, Group = group };
                                // Move to end of line.
                                while (newOffset < text.Length && text[newOffset] != '\r' && text[newOffset] != '\n' && Char.IsWhiteSpace(text[newOffset]))
                                {
                                    // Skips spaces and tabs without leaving the line.
                                    newOffset++;
                                    RecalcLength(newOffset, ref length, ref offset);
                                }
                                // Reads the words on the rest of the start line.
                                while (newOffset < text.Length && text[newOffset] != '\r' && text[newOffset] != '\n')
                                {
                                    RecalcLength(newOffset, ref length, ref offset);
                                    word = EatWord(text, offset, length, out wordStart,
                                                        out wordLength, out isStopToken, IsCommentOrSeparatorToken);

                                    newOffset = wordStart + wordLength;
                                    // Unlike the tags, RETAIN, PERSISTENT and CONSTANT are matched
                                    // only in upper case. For example, "VAR RETAIN" gives StartTag
                                    // "VAR RETAIN" and a retain scope.
                                    if (String.Compare(word, RETAIN, false) == 0)
                                    {
                                        RecalcLength(newOffset, ref length, ref offset);
                                        scope.IsRetain = true;
                                        scope.StartTag += " " + RETAIN;
                                    }
                                    if (String.Compare(word, PERSISTENT, false) == 0)
                                    {
                                        RecalcLength(newOffset, ref length, ref offset);
                                        scope.IsRetain = true;
                                        scope.StartTag += " " + PERSISTENT;
                                    }
                                    if (String.Compare(word, CONSTANT, false) == 0)
                                    {
                                        RecalcLength(newOffset, ref length, ref offset);
                                        scope.IsConstant = true;
                                        scope.StartTag += " " + CONSTANT;
                                    }
                                    // Skips spaces before the next word on the line.
                                    while (newOffset < text.Length && text[newOffset] != '\r' && text[newOffset] != '\n' && Char.IsWhiteSpace(text[newOffset]))
                                    {
                                        newOffset++;
                                        RecalcLength(newOffset, ref length, ref offset);
                                    }
                                }
                            }
                            else if (scopeTag == null && String.Compare(word, "PROGRAM", true) == 0)
                            {
                                // POU
                                RecalcLength(newOffset, ref length, ref offset);
                                // Skips spaces after PROGRAM on the same line.
                                while (newOffset < text.Length && text[newOffset] != '\r' && text[newOffset] != '\n' && Char.IsWhiteSpace(text[newOffset]))
                                {
                                    newOffset++;
                                    RecalcLength(newOffset, ref length, ref offset);
                                }

                                // The word after PROGRAM is the program name.
                                word = EatWord(text, offset, length, out wordStart,
                                                        out wordLength, out isStopToken, IsCommentOrSeparatorToken);
                                // A name that differs from the group's display name, compared
                                // without case, is only a warning.
                                if (group != null && (String.Compare(group.DisplayName, word, true) != 0) && warnings != null)
                                    warnings.Add(new ParserException(String.Format(Localizable.StrPROGRAM_0_Expected_, group.DisplayName), text, wordStart, wordLength));


                                newOffset = wordStart + wordLength;

                                RecalcLength(newOffset, ref length, ref offset);
                            }
                        }
                        else
                        {
                            // End of scope found.
                            if (String.Compare(word, scope.EndTag, true) == 0 && !commentMap[wordStart])
                            {
                                // The scope covers the text from its start tag through its end
                                // tag.
                                scope.SetLength(newOffset - scope.SegmentPos);
                                scopes.Add(scope);
                                scope = null;

                                // In single-block mode, used for structure bodies, the scan stops
                                // at the first end tag.
                                if (!multiScope)
                                    break;
                            }
                        }

                    }
                    else if (IsCommentToken(text, wordStart, wordStart + wordLength) > 0)
                    {
                        // A comment is skipped whole, so tags inside it are not seen.
                        string comment = EatComment(text, wordStart, length - (wordStart - offset));
                        newOffset = wordStart + comment.Length;
                    }

                    // Moves the scan to newOffset.
                    RecalcLength(newOffset, ref length, ref offset);
                }
                else
                {
                    // Only whitespace is left.
                    length = 0;
                }
            } while (length > 0);

            // A group's text that is not blank must hold at least one block; the error covers the
            // whole text and names the tag the group expects.
            if (!String.IsNullOrWhiteSpace(text) && !scopes.Any() && group != null)
            {
                var tag = GetAllowedOpenTag(group);
                throw new ParserException(String.Format(Localizable.Str_0_Expected, tag), text, 0, text.Length);
            }
            // A block that was opened but never closed throws at its start tag.
            if (scope != null)
                throw new ParserException(String.Format(Localizable.StrMissingClosingTag_0_ForVariableDefinitionScope_1_, scope.EndTag, scope.StartTag), text, scope.SegmentPos, scope.StartTag.Length);
            return scopes;
        }


        /// <summary>
        /// Returns true only when parsing raises no ParserException and produces no warnings. Other
        /// exception types pass through. warnings must not be null, because it is read with Any().
        /// </summary>
        public static bool ValidateVariables(string text, IECObjectGroup group, out ParserException parserException, IList<ParserException> warnings)
        {
            parserException = null;
            try
            {
                // group may be null; the project and the container are then null too.
                ParseVariables(text, group?.Container?.Project, group, warnings);
            }
            catch (ParserException ex)
            {
                // Only the first error is reported, because parsing stops at it.
                parserException = ex;
            }
            // No exceptions, but we do have warnings.
            return parserException == null && !warnings.Any();
        }

        /// <summary>
        /// Splits the text into scopes, parses the declarations of each, then validates all. The
        /// name map is shared across scopes so a name is checked against the scopes before it. A
        /// null group skips the type and name checks that need a container.
        /// </summary>
        /// <summary>
        /// The scopes of a declarations text, the warnings left out.
        /// </summary>
        public static IEnumerable<Scope> ParseVariables(string text, IProject project, IECObjectGroup group)
        {
            // The warnings are gathered into a list that is then discarded.
            return ParseVariables(text, project, group, new List<ParserException>());
        }

        /// <summary>
        /// Runs ParseVariablesCore, parses every scope's body, then validates every scope with one
        /// shared name map. Each body is parsed before any scope is validated.
        /// </summary>
        public static IEnumerable<Scope> ParseVariables(string text, IProject project, IECObjectGroup group, IList<ParserException> warnings)
        {
            int offset = 0;
            int length = text.Length;
            int newOffset = 0;
            // Multi-scope mode collects every block in the text.
            IEnumerable<Scope> scopes = ParseVariablesCore(text, offset, length, group, warnings, true, out newOffset);
            IECContainer c = group?.Container;
            // AvailableTypes feeds the unknown-type and type-name checks, and the keys of
            // SupportedTypes feed the unsupported-type warnings; both are null without a group.
            IEnumerable<string> allTypes = c?.AvailableTypes;
            IEnumerable<string> supportedTypes = c?.SupportedTypes.Keys;
            foreach (Scope s in scopes)
                s.ParseVariables(text, warnings, allTypes, supportedTypes, c, group);

            // Declarations seen so far, by name; ValidateVariableName fills it and reports repeats
            // within one scope.
            Dictionary<string, Definition> enumCounterMap = new Dictionary<string, Definition>();

            foreach (Scope s in scopes)
                s.ValidateVariables(scopes, warnings, allTypes, supportedTypes, project, c, group, enumCounterMap);
            return scopes;
        }

        /// <summary>
        /// Writes the group's variables back as Structured Text in VariablesOrder. A new block is
        /// opened whenever the kind of the next variable differs from the current block, so only
        /// consecutive variables of the same kind share a block. The kind is chosen in the order
        /// IN_OUT, output, input, global, then the group's structure or union kind, then VAR. For
        /// example, the order [input a, input b, local c] gives a VAR_INPUT block holding a and b
        /// followed by a VAR block holding c.
        /// </summary>
        public static string SerializeVariables(IECObjectGroup group, int tabSize)
        {
            // Filled inside the worker operation and returned once it has finished.
            StringBuilder report = new StringBuilder();
            CancelableOperation.ExecuteInThread(
                delegate(SimpleCommunicationsContext oc)
                {
                    CancelableOperation.Progress.LogMessage(Localizable.StrSavingChanges_);
                    // False until the first block is opened.
                    bool stillInGroup = false;
                    string currentOpenGroupTag = VAR;
                    string currentCloseGroupTag = END_VAR;
                    // Each declaration line is indented by tabSize spaces.
                    StringBuilder indent = new StringBuilder();
                    for (int i = 0; i < tabSize; i++)
                        indent.Append(" ");
                    string indStr = indent.ToString();
                    // Program groups get a "PROGRAM name" header line.
                    if (group.IsPOUGroup)
                        report.Append("PROGRAM " + group.DisplayName + "\r\n");
                    // IDs that no longer resolve to a variable are skipped.
                    foreach (uint itemID in group.VariablesOrder)
                    {
                        IECObjectVariable variable = group.FindVariable(itemID);
                        if (variable != null)
                        {
                            string newOpenGroupTag = currentOpenGroupTag;
                            string newCloseGroupTag = currentCloseGroupTag;
                            // IN_OUT is tested first, so such a variable goes into VAR_IN_OUT even
                            // when it is also flagged as input or output.
                            if (variable.IsINOUT)
                            {
                                newOpenGroupTag = VAR_IN_OUT;
                                newCloseGroupTag = END_VAR;
                            }
                            else if (variable.IsOutput)
                            {
                                newOpenGroupTag = VAR_OUTPUT;
                                newCloseGroupTag = END_VAR;
                            }
                            else if (variable.IsInput)
                            {
                                newOpenGroupTag = VAR_INPUT;
                                newCloseGroupTag = END_VAR;
                            }
                            else if (variable.IsGlobal)
                            {
                                newOpenGroupTag = VAR_GLOBAL;
                                newCloseGroupTag = END_VAR;
                            }
                            else if (group.IsStructure)
                            {
                                newOpenGroupTag = STRUCT;
                                newCloseGroupTag = END_STRUCT;
                            }
                            else if (group.IsUnion)
                            {
                                newOpenGroupTag = UNION;
                                newCloseGroupTag = END_UNION;
                            }
                            else
                            {
                                newOpenGroupTag = VAR;
                                newCloseGroupTag = END_VAR;
                            }
                            // A change of kind closes the current block and opens a new one.
                            if (!stillInGroup || newOpenGroupTag != currentOpenGroupTag)
                            {
                                if (stillInGroup)
                                    CloseGroup(currentCloseGroupTag, report);
                                stillInGroup = true;
                                currentOpenGroupTag = OpenGroup(newOpenGroupTag, report);
                                currentCloseGroupTag = newCloseGroupTag;
                            }
                            SerializeVariable(variable, report, indStr);
                        }
                    }
                    // A group with no variables still gets an empty VAR block with one indented
                    // blank line.
                    if (stillInGroup)
                    {
                        CloseGroup(currentCloseGroupTag, report);
                    }
                    else
                    {
                        OpenGroup(VAR, report);
                        report.AppendLine(indStr);
                        CloseGroup(END_VAR, report);
                    }
                }
              , new SimpleCommunicationsContext(), 250);
            return report.ToString();
        }

        /// <summary>
        /// Writes the tag on its own line and returns it, so the caller can remember which block is
        /// open.
        /// </summary>
        private static string OpenGroup(string tag, StringBuilder text)
        {
            text.Append(String.Format("{0}\r\n", tag));
            return tag;
        }

        /// <summary>
        /// Writes the closing tag on its own line.
        /// </summary>
        private static void CloseGroup(string closeTag, StringBuilder text)
        {
            text.Append(String.Format("{0}\r\n", closeTag));
        }

        /// <summary>
        /// Writes one declaration line in the form s_RegexDefinition reads back: indent, CONSTANT,
        /// UAPI mode, RETAIN, name, AT location, ": ", ARRAY prefix, type, ":= value", ";" and the
        /// comment. Bindings that have no inline form follow as $profile and $embed comment lines.
        /// </summary>
        private static void SerializeVariable(IECObjectVariable variable, StringBuilder text, string indent)
        {
            text.Append(indent);

            // Read-only variables are written as CONSTANT.
            if (variable.IsReadOnly)
                text.Append("CONSTANT ");
            // The access mode is written as RW, R or W after UAPI.
            if (variable.APIAccess != apiaccess_t.NONE)
            {
                var v = (variable.APIAccess == apiaccess_t.RW ? "RW" : (variable.APIAccess == apiaccess_t.R ? "R" : "W"));
                text.Append("UAPI " + v + " ");
            }
            // RETAIN is written only for unbound variables and for automatic retain bindings; a
            // retain variable with a fixed binding gets an AT location instead.
            if (variable.IsRetain)
                if (variable.Binding == null || variable.Binding.VariableBindingType == BindingType.AUTO_RETAIN)
                    text.Append("RETAIN ");
            // The name as displayed.
            text.Append(String.Format("{0}", variable.DisplayName));
            VariableBinding binding = variable.Binding;
            // Only complete, fixed bindings whose factory has an inline form are written as AT;
            // value, data-value and profile classes never are.
            if (binding != null && (binding.VariableBindingClass != BindingClass.COMMS_DATA_VALUE && binding.VariableBindingClass != BindingClass.COMMS_DATA_DATAVALUE &&
                binding.VariableBindingClass != BindingClass.COMMS_DATA_PROFILE) && binding.IsComplete && !binding.IsAuto && !String.IsNullOrEmpty(binding.Factory.InlineNamePattern))
                text.Append(String.Format(" AT %{0} ", binding.Factory.InlineText(binding, variable.VariableType)));

            text.Append(" : ");
            // Sizes are stored as element counts and written back as 0-based ranges; for example,
            // "10,5" becomes "ARRAY [0 .. 9 ,0 .. 4] OF ".
            if (variable.IsArray)
                text.Append(String.Format(
                   "ARRAY [{0}] OF ",
                   EnumerableToStringFormatter.Format(
                      variable.ArrayMultyDimension.Split(','),
                      " ,", delegate(string d) { return String.Format("0 .. {0}", (Int32.Parse(d) - 1)); })));

            // STRING is always written with its size, for example "STRING[80]".
            if (String.Equals(variable.VariableType, SystemDataTypes.STRING, StringComparison.OrdinalIgnoreCase))
                text.Append(String.Format("{0}[{1}] ", variable.VariableType, variable.StringLength));
            else
                text.Append(String.Format("{0} ", variable.VariableType));

            // The initial value is written as stored, after ":=", and left out when empty.
            string initialValue = variable.InitialValue;
            if (!String.IsNullOrEmpty(initialValue))
                text.Append(String.Format(":= {0} ",
                  initialValue));
            text.Append(";");
            // Comment.
            string comment = variable.Comment;
            // The comment goes after the ";" on the same line, in (* *) markers.
            if (!String.IsNullOrEmpty(comment))
            {
                text.Append(String.Format(" (*{0}*)", comment));
            }
            text.Append("\r\n");
            // Bindings without an inline form are kept as comments, so that GenerateVariable can
            // build them again from $profile and $embed.
            if (binding != null && String.IsNullOrEmpty(binding.Factory.InlineNamePattern) && binding.VariableBindingClass != BindingClass.COMMS_DATA_VALUE)
            {
                string profileName = variable.ProfileName;
                if (!String.IsNullOrEmpty(profileName))
                {
                    // The {1}{1} places two copies of the indent in front of the profile comment.
                    text.Append(String.Format("{1}{1}(*$profile={0}*)\r\n", profileName, indent));
                }
                string embeddedProfile = variable.EmbeddedProfile;
                if (!String.IsNullOrEmpty(embeddedProfile))
                {
                    text.Append(String.Format("{1}{1}(*$embed={0}*)\r\n", IECObjectVariable.FormatEmbeddedProfile(embeddedProfile), indent));
                }
            }
        }

        #endregion

        /// <summary>
        /// Letters and digits of any script, as Char.IsLetterOrDigit reports them, and the
        /// underscore.
        /// </summary>
        public static bool IsValidVaraibleNameChar(char c)
        {
            return Char.IsLetterOrDigit(c) || c == '_';
        }


        /// <summary>
        /// Splits a member path at dots that lie outside square brackets. For example, "a.b[1].c"
        /// gives "a", "b[1]" and "c"; a trailing dot adds no empty part.
        /// </summary>
        internal static string[] PathToVariable(string path)
        {
            //builds a list of structure members AND their dimensions (not necessarly ZERO, BUT can be anything)
            List<string> list = new List<string>();
            // A blank path gives an empty array.
            if (!string.IsNullOrWhiteSpace(path))
            {
                int pos = 0;
                // The path is trimmed first; after each dot, the rest of the path is scanned from
                // its own start.
                string pathLeft = path.Trim();
                while (pos < pathLeft.Length)
                {
                    char c = pathLeft[pos];
                    // The text before the dot is one part.
                    if (c == '.')
                    {
                        list.Add(pathLeft.Substring(0, pos));
                        if (pos + 1 < pathLeft.Length)
                        {
                            pathLeft = pathLeft.Substring(pos + 1);
                            pos = 0;
                            continue;
                        }
                        else
                            pathLeft = String.Empty;
                    }
                    else if (c == '[')
                    {
                        // Jumps to the bracket that closes this index, so dots inside it do not
                        // split the path. An unmatched "[" stops the scan, and the remaining text
                        // becomes the last part.
                        pos = FindCloseBracket(pathLeft, pos);
                        if (pos == -1)
                            break;
                    }
                    pos++;
                }
                // The text after the last dot is the final part.
                if (pathLeft.Length > 0)
                    list.Add(pathLeft);
            }
            return list.ToArray();
        }

        /// <summary>
        /// Returns the index where the bracket count returns to zero, or -1 when it never does.
        /// Without isAfterOpenBracket, pos should be on an opening bracket; any other character
        /// there returns pos itself. With it, the count starts at 1 for a bracket already consumed.
        /// </summary>
        private static int FindCloseBracket(string text, int pos, char openBracket = '[', char closeBracket = ']', bool isAfterOpenBracket = false)
        {
            int closePos = -1;
            // Starting at 1 lets the scan begin just after the opening bracket.
            int brackets = isAfterOpenBracket ? 1 : 0;
            int i = pos;
            int c = 0;
            for (; i < text.Length; i++)
            {
                c = text[i];
                if (c == openBracket)
                    brackets++;
                else if (c == closeBracket)
                    brackets--;
                // The first position where the count returns to zero is the match.
                if (brackets == 0)
                {
                    closePos = i;
                    break;
                }
            }
            return closePos;
        }

        /// <summary>
        /// Walks backwards from pos, adding one for each character equal to code 93 and subtracting
        /// one for each equal to code 91, and returns the first index where the count is zero, or
        /// -1. A pos on a character that changes neither count returns pos itself.
        /// </summary>
        internal static int FindOpenBracket(string text, int pos)
        {
            int closePos = -1;
            int brackets = 0;
            int i = pos;
            int c = 0;
            for (; 0 <= i; i--)
            {
                c = text[i];
                if (c == 93)
                    brackets++;
                else if (c == 91)
                    brackets--;
                if (brackets == 0)
                {
                    closePos = i;
                    break;
                }
            }
            return closePos;
        }

    }
}

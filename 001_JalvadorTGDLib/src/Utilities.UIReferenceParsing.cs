/*
 * Finds UI references in script text and works with their contents. A reference is a span opened
 * by '%' or '{' and closed by the matching '%' or '}', and only braces nest. GetUIRefStart and
 * GetUIRefEnd locate one reference and report each closed span through a callback.
 * DetectReferences gathers those spans into a start-ordered ReferenceParsedData, which
 * DetectUiPropRefs, DetectUIReferenceAt and the validators build on. SplitPropPath cuts a
 * reference body into page, control and property spans for classification, validation and
 * renaming. The remaining methods handle expression text: doubling and undoubling of quotes and
 * percent signs, bracket and argument matching, comment splitting, and rewriting of old binding
 * strings into a call-like form.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Jalvador.BaseLib;
using static Jalvador.CommunicationsLibrary.EDPROG;

namespace Jalvador.TGDLib
{
    /// <summary>
    /// Utility class for parsing script and editing UI references and paths
    /// </summary>
    public static partial class Utilities
    {
        #region Spaces And Quotes Handling

        #endregion // Spaces And Quotes Handling

        #region UI Reference And Path Parsing

        #region *** References Detecting ***

        #region *** Location ***
        /// <summary>
        /// True when the character at pos can open a reference; only '%' and '{' do. pos must be a
        /// valid index, because the indexer is read directly.
        /// </summary>
        public static bool IsUIRefStart(string str, int pos)
        {
            return str[pos] == '%' || str[pos] == '{';
        }

        /// <summary>
        /// Returns the index of the earliest '%' or '{' in the range, or -1 when there is neither;
        /// a negative length means up to the string end. The '{' search covers only the text before
        /// the first '%'. For "a{b%c" the percent is at 3, so the brace search covers indices 0 to
        /// 2 and returns 1.
        /// </summary>
        public static int GetUIRefStart(string str, int start, int length)
        {
            int count = length < 0 ? str.Length - start : length;
            int percent = str.IndexOf('%', start, count);
            if (percent < 0)
                return str.IndexOf('{', start, count);
            int brace = str.IndexOf('{', start, percent - start);
            return brace < 0 ? percent : brace;
        }

        /// <summary>
        /// Walks from the opener at refStart to its closer and returns the index just past the
        /// closer. It returns -1 when maxEnd comes first or a closer of the wrong kind is met.
        /// Braces nest by recursion at depth + 1, and the scan resumes after the nested span, so
        /// notify fires for inner spans before their parent. A second '%' closes the first, so
        /// percent references never nest. For "%a{b}%" notify gets (2, 5, depth 1) and then (0, 6,
        /// depth 0), and 6 is returned.
        /// </summary>
        public static int GetUIRefEnd(this string str, int refStart, int maxEnd, int depth = 0, UIRefDetected notify = null)
        {
            if (refStart >= maxEnd)
                return -1;
            // The opener fixes which closer is accepted: a '%' inside a braced reference, or a '}'
            // inside a percent one, ends the scan with -1.
            bool braced = str[refStart] == '{';
            // Opener and closer are one character each; this value goes to notify as the margin on
            // each side.
            int border = 1;
            int pos = refStart + border;
            while (pos < maxEnd)
            {
                char ch = str[pos];
                if (ch == '{')
                {
                    // A nested reference that fails to close makes the whole outer reference fail
                    // too.
                    pos = GetUIRefEnd(str, pos, maxEnd, depth + 1, notify);
                    if (pos < 0)
                        break;
                }
                else if (ch == '%')
                {
                    if (braced)
                        break;
                    pos++;
                    if (notify != null)
                        notify(str, refStart, pos, depth, border);
                    return pos;
                }
                else if (ch == '}')
                {
                    if (!braced)
                        break;
                    pos++;
                    if (notify != null)
                        notify(str, refStart, pos, depth, border);
                    return pos;
                }
                else
                {
                    pos++;
                }
            }
            return -1;
        }

        /// <summary>
        /// Collects every reference in the range through the GetUIRefEnd callback, nested ones
        /// included, and returns null when none is kept. Spans with nothing between their markers,
        /// such as "%%", are dropped unless includeEmpty is set. Scanning resumes after each
        /// top-level reference. It stops at the first reference left unclosed, or once
        /// maxCountLevel0 kept top-level references have been counted; nested spans do not count
        /// toward that limit.
        /// </summary>
        public static ReferenceParsedData DetectReferences(
            string str, int start, int length,
            int maxCountLevel0 = int.MaxValue, bool includeEmpty = false)
        {
            if (length < 0)
                length = str.Length - start;
            ReferenceParsedData result = null;
            int countLevel0 = 0;  // top level references count
            int pos = start;
            int maxEnd = pos + length;
            int i, next;
            for (; pos < maxEnd
                && countLevel0 < maxCountLevel0
                && (i = GetUIRefStart(str, pos, maxEnd - pos)) >= 0
                && (next = GetUIRefEnd(str, i, maxEnd, 0,
                    (s, ps, pe, d, b) =>
                    {
                        // pe - ps > 2 * b means at least one character lies between the markers:
                        // with b = 1, "%x%" (length 3) passes and "%%" (length 2) does not.
                        if (includeEmpty || pe - ps > 2 * b)
                        {
                            if (result == null)
                                result = new ReferenceParsedData();
                            result.Add(
                                new RefSpan()
                                { Span = new Span(ps, pe - ps), depth = d, marginStart = b, marginEnd = b });
                            // Only kept top-level spans count toward maxCountLevel0. A skipped
                            // empty "%%" therefore does not end the scan, and a later reference
                            // can still be returned, which DetectUIReferenceAt's callers must
                            // allow for.
                            if (d == 0)
                                countLevel0++;
                        }
                    })) > 0; pos = next)
            {
            }
            
            // The callback adds inner spans before their parents, so sorting by start restores
            // document order with each parent ahead of its nested spans. That is the pre-order
            // that NextLeaf and Root0 expect. Starts never tie, because a nested span always
            // begins after its parent's opener.
            if (result != null && result.Count > 1)
                result.Sort(delegate(RefSpan x, RefSpan y)
                {
                    return x.Span._pos > y.Span._pos ? 1 : (x.Span._pos == y.Span._pos ? 0 : -1);
                });

            return result;
        }
        /// <param name="length">-1 means remaining length (string end from start index)</param>
        public static bool NextReference(
            string str, int start, int length,
            ref RefSpan result)
        {
            // Finds only the first top-level reference, without collecting nested spans, and fills
            // result as a depth-0 span with one-character margins. Unlike DetectReferences it
            // accepts an empty "%%". It returns false when no opener exists or the first one is
            // unclosed, and in that case result is left as it was.
            if (length < 0)
                length = str.Length - start;
            int end = start + length;
            int pos, outerEnd;
            if ((pos = GetUIRefStart(str, start, end - start)) >= 0)
            {
                if ((outerEnd = GetUIRefEnd(str, pos, end, 0, null)) > 0)
                {
                    result.Span._pos = pos;
                    result.Span._length = outerEnd - pos;
                    result.depth = 0;
                    result.marginStart = result.marginEnd = 1;
                    return true;
                }
            }
            return false;
        }
        #endregion

        #region *** Property Path ***
        /// <summary>
        /// Splits the range, given as absolute positions in path, into the
        /// [Page:][Control.]Variable spans of result. The first ':' ends the page, and the last '.'
        /// after it starts the property, so the control is whatever lies between. For "P1:Btn.Text"
        /// this gives page (0, 2), control (3, 3) and property (7, 4). It returns true only when a
        /// ':' or '.' was found; for "Speed" all three positions stay -1.
        /// </summary>
        public static bool SplitPropPath(
            string path, int start, int length,
            ref PropPath result)
        {
            // Resetting first means that an early false return leaves all three spans marked
            // absent.
            result.Reset();
            int e = start, end = start + length;
            if (String.IsNullOrEmpty(path))
            {
                return false;
            }
            if (e >= end)
            {
                return false;
            }
            // [Page:][Control.]Variable
            result.page._pos = path.IndexOf(':', e, end - e);
            if (result.page._pos >= 0)
            {
                result.page._length = result.page._pos - e;
                result.page._pos = e;
                e += result.page._length + 1;
            }
            // LastIndexOf scans backward from end - 1 over end - e characters, so only the text
            // after the page separator is searched.
            result.property._pos = path.LastIndexOf('.', end - 1, end - e);
            if (result.property._pos >= 0)
            {
                result.property._length = end - result.property._pos - 1;
                // The dot becomes the control's end, and the post-increment moves the property
                // start one past the dot.
                end = result.property._pos++;
            }
            // A control span exists, possibly empty, only when a separator was seen: "P1:" yields
            // control (3, 0) and no property.
            if (result.page._pos >= 0 || result.property._pos >= 0)
            {
                result.control._pos = e;
                result.control._length = end - e;
            }
            else
            {
                result.control._pos = -1;
            }
            return result.control._pos >= 0 || result.property._pos >= 0 || result.page._pos >= 0;
        }

        /// <summary>
        /// Checks every leaf reference in r against the validator and returns false if any check
        /// fails; an empty r is accepted. A body without separators must name a global HMI variable
        /// or an HMI tag. Otherwise the page-and-control text must be a known control, with
        /// contextControlName used when that text is empty. A property part, when present, must be
        /// a property or variable of that control. errorReport, when given, receives the
        /// unknown-name message and is passed on to the validator's checks.
        /// </summary>
        public static bool ValidatePropRef(
            IValidatorContext validator, string s, ReferenceParsedData r, string contextControlName,
            List<string> errorReport)
        {
            if (r.Count == 0)
                return true;
            int atoms = 0;
            bool ok = true;
            // NextLeaf skips spans that have nested spans, so only innermost references are
            // validated: in "%a{b}%" only "{b}" is checked.
            for (int i = -1; (i = r.NextLeaf(i)) > -1; atoms++)
            {

                VariableType propType;
                var span = r[i];
                PropPath propPath = new PropPath();
                if (!SplitPropPath(s, span.InnerStart, span.InnerLength, ref propPath))
                {
                    // ref is not PAGE:CONTROL.PROP,
                    // so try to treat as global variable/INPUT
                    string name = span.InnerSubstring(s);
                    if (validator.MC.HasGlobalHmiVariable(name, out propType)
                        || validator.MC.HasHmiTag(name))
                    {
                        continue;
                    }
                    else
                    {
                        // A failure does not stop the loop, so every bad reference in r is checked
                        // and can be reported.
                        ok = false;
                        if (errorReport != null)
                            errorReport.Add(String.Format(
                                Properties.Localizable.StrUnknownPropertyOrVariableX, name));
                        continue;
                    }
                }
                // SplitPageAndControl returns the text from the page start through the control
                // end, for example "P1:Btn" for "P1:Btn.Text", so the page prefix is part of the
                // name passed to HasControl.
                string controlName
                    = propPath.SplitPageAndControl(s);
                if (String.IsNullOrEmpty(controlName))
                    controlName = contextControlName;
                if (!validator.HasControl(controlName, errorReport))
                {
                    ok = false;
                    continue;
                }
                if (propPath.property._pos >= 0)
                {
                    string propName = propPath.property.Substring(s);
                    bool reportedOut;
                    if (!validator.HasControlPropertyOrVariable(
                        controlName, propName, false, out propType, out reportedOut, errorReport))
                    {
                        ok = false;
                        continue;
                    }
                }
                else
                {
                    propType = VariableType.Variable; // control referenced, any variable type allowed
                }
            }
            // NextLeaf always yields at least the last entry of a non-empty list, so atoms is
            // positive here whenever r has entries.
            return ok && atoms > 0;
        }
        #endregion

        #region *** UIRefKind ***
        /// <summary>
        /// Classifies one reference by its body. A '{' inside makes it Complex. Otherwise
        /// SplitPropPath decides: a property part gives Property, a page separator gives Control
        /// with a control name and Page without one, and a body with no separator is Global. With
        /// verifySyntax, each non-empty part must pass CanBeRefPart or None is returned. Examples:
        /// "%P1:Btn.Text%" is Property, "%:Btn%" is Control, "%P1:%" is Page and "%Speed%" is
        /// Global.
        /// </summary>
        public static UIRefKind IdentifyUIReferenceKind(
            string s, RefSpan span, bool verifySyntax)
        {
            if (s.IndexOf('{', span.InnerStart, span.InnerLength) >= 0)
            {
                return UIRefKind.Complex;
            }
            PropPath pp = new PropPath();
            if (SplitPropPath(s, span.InnerStart, span.InnerLength, ref pp))
            {
                if (pp.property._pos >= 0)
                {
                    if (verifySyntax)
                    {
                        // The property part is checked even when it is empty, so "%Btn.%" returns
                        // None, because CanBeRefPart rejects length 0.
                        if (!Utilities.CanBeRefPart(s, pp.property._pos, pp.property._length)
                            || (pp.control._length > 0
                            && !Utilities.CanBeRefPart(s, pp.control._pos, pp.control._length))
                            || (pp.page._length > 0
                            && !Utilities.CanBeRefPart(s, pp.page._pos, pp.page._length)))
                        {
                            return UIRefKind.None;
                        }
                        return UIRefKind.Property;
                    }
                    return UIRefKind.Property;
                }
                else if (pp.page._pos >= 0)
                {
                    if (pp.control._length > 0)
                    {
                        if (verifySyntax)
                        {
                            // An empty page, as in ":Btn", is allowed, but the control part must
                            // still be a valid name.
                            if ((pp.page._length != 0
                                && !Utilities.CanBeRefPart(s, pp.page._pos, pp.page._length))
                                || !Utilities.CanBeRefPart(s, pp.control._pos, pp.control._length))
                            {
                                return UIRefKind.None;
                            }
                            return UIRefKind.Control;
                        }
                        return pp.control._length > 0 ? UIRefKind.Control : UIRefKind.Page;
                    }
                    if (verifySyntax)
                    {
                        if (pp.page._length != 0
                            && !Utilities.CanBeRefPart(s, pp.page._pos, pp.page._length))
                        {
                            return UIRefKind.None;
                        }
                    }
                    return UIRefKind.Page;
                }
                else if (pp.control._length > 0)
                {
                    if (verifySyntax)
                    {
                        if (!Utilities.CanBeRefPart(s, pp.control._pos, pp.control._length))
                        {
                            return UIRefKind.None;
                        }
                        return UIRefKind.Global;
                    }
                    return UIRefKind.Control;
                }
                return UIRefKind.Control;
            }
            // With no separator, the whole body must be a single valid name.
            if (verifySyntax)
            {
                if (!Utilities.CanBeRefPart(s, span.InnerStart, span.InnerLength))
                {
                    return UIRefKind.None;
                }
                return UIRefKind.Global;
            }
            return UIRefKind.Global;
        }
        #endregion

        #endregion // References Detecting

        #region *** Expression Text Parsing ***
        /// <summary>
        /// Returns the span of the first double-quoted string in the range, both quotes included.
        /// When no complete pair exists it returns position -1 and length 0. A negative length
        /// means up to the string end. For a"bc"d the quotes are at 1 and 4, so the result is (1,
        /// 4).
        /// </summary>
        public static Span NextQuotedString(string expr, int start = 0, int length = -1)
        {
            int end = length < 0 ? expr.Length : start + length;
            Span result = new Span() { _length = -1 };
            result._pos = expr.IndexOf('"', start, end - start);
            // A quote on the last character of the range cannot start a pair, so the search for a
            // closing quote is skipped.
            if (result._pos >= 0 && result._pos < end - 1)
            {
                result._length = expr.IndexOf('"', result._pos + 1, end - result._pos - 1);
            }
            if (result._length < 0)
            {
                result._pos = -1;
                result._length = 0;
            }
            else
            {
                // Turns the closing index into a length that covers both quotes: 4 - (1 - 1) = 4
                // in the example above.
                result._length -= result._pos - 1;
            }
            return result;
        }

        /// <summary>
        /// True only for a non-empty run of ASCII digits. An empty range gives false, which lets an
        /// empty part pass the not-all-digits checks in CanBeSimpleRefName.
        /// </summary>
        public static bool IsAllDigits(string expr, int start, int length)
        {
            for (int i = 0; i < length; i++)
            {
                char ch = expr[i + start];
                if (ch < '0' || ch > '9')
                    return false;
            }
            return length > 0;
        }
        #endregion

        #region *** Paths Parsing ***
        /// <summary>
        /// True when the range is a non-empty name made of ASCII letters, digits and underscores
        /// that does not start with a digit, compared case-insensitively. "Btn1" passes, while
        /// "1Btn" and "B-1" do not.
        /// </summary>
        public static bool CanBeRefPart(string expr, int start, int length)
        {
            bool result = length > 0;
            for (int i = 0; i < length; i++)
            {
                char ch = Char.ToUpper(expr[i + start]);
                if ((ch < 'A' || ch > 'Z') && ch != '_')
                {
                    if (i <= 0 || (ch < '0' || ch > '9'))
                    {
                        result = false;
                        break;
                    }
                }
            }
            return result;
        }
        
        /// <summary>
        /// Simple ref name is like ':CNTRL.VAR'
        /// </summary>
        public static bool CanBeSimpleRefName(string expr, int start, int length)
        {
            if (length <= 0)
                return false;
            // The first pass allows letters, underscores, digits after the first character, and
            // one '.' and one ':' anywhere; a second separator of either kind fails. The checks
            // after it reject parts made only of digits and bodies made only of separators, and
            // require the ':' to come before the '.'. "P1:Btn.Val", ":Btn" and "Btn." pass, while
            // "A.1", "12:Btn" and ".:" do not.
            int stop = -1, dot = -1;
            int end; // expr.Length or dot/stop
            for (int i = 0; i < length; i++)
            {
                char ch = Char.ToUpper(expr[i + start]);
                if ((ch < 'A' || ch > 'Z') && ch != '_')
                {
                    if (ch == '.' && dot < 0)
                    {
                        dot = i;
                    }
                    else if (ch == ':' && stop < 0)
                    {
                        stop = i;
                    }
                    else if (i <= 0 || (ch < '0' || ch > '9'))
                    {
                        return false;
                    }
                }
            }
            // handle PAGE:CONTROL.VAR
            if (dot == stop)
                return true;
            end = length;
            if (dot >= 0)
            {
                // A part after the dot made only of digits, as in "A.1", is rejected.
                if (IsAllDigits(expr, start + dot + 1, length - dot - 1))
                    return false;
                end--;
            }
            else
            {
                // Without a dot, the control part runs to the end of the range.
                dot = length;
            }
            if (stop >= 0)
            {
                if (IsAllDigits(expr, start, stop))
                    return false;
                end--;
            }
            // end drops by one for each separator, so zero here means the range held nothing but
            // separators.
            if (end <= 0)
                return false;
            if (dot > stop)
            {
                // can be control name
                return !IsAllDigits(expr, start + stop + 1, dot - stop - 1);
            }
            return false;
        }

        /// <summary>
        /// Searches references to page/control properties (not only UI)
        /// in double-quoted strings
        /// </summary>
        public static int DetectUiPropRefs(
            string str, int start, int length, ref List<RefSpan> refsDetected)
        {
            // Scans the range chunk by chunk. Each stretch outside double quotes goes through
            // DetectReferences with empty spans kept, and the text inside each quoted string is
            // then scanned by a recursive call, so references on both sides of quotes are found.
            // Leaf spans are appended to refsDetected, which is created on first use. The returned
            // count includes any entries the list already held. A zero or negative length means up
            // to the string end.
            if (start < 0)
            {
                throw new ArgumentOutOfRangeException("start");
            }
            if (!String.IsNullOrEmpty(str) && start >= 0)
            {
                int end;
                if (length > 0)
                {
                    end = start + length;
                    if (end > str.Length)
                        throw new ArgumentOutOfRangeException("length");
                }
                else
                    end = str.Length;
                int pos = start;
                while (pos < end)
                {
                    // qs bounds the current unquoted chunk; when no quote remains, the chunk runs
                    // to end.
                    int qs = str.IndexOf('"', pos, end - pos), qe;
                    ReferenceParsedData refs
                        = DetectReferences(str, pos, qs < 0 ? end - pos : qs - pos, int.MaxValue, true);
                    if (refs != null)
                    {
                        // analyse "456" != firstVarOutOfRange.value4 
                        // so reference is detected as double, but without content
                        for (int n = 0; n < refs.Count; )
                        {
                            // A doubled marker such as "%%Btn.Text%%" is first read as two empty
                            // references, at 0 and at 10. Two empty spans in a row are merged into
                            // one span from 0 to 12 when the text between them passes
                            // CanBeSimpleRefName. Any other empty span is removed.
                            if (refs[n].InnerLength == 0)
                            {
                                if (refs[n].marginStart == 1
                                    && n < refs.Count - 1)
                                {
                                    if (refs[n + 1].InnerLength == 0 && refs[n + 1].marginStart == 1)
                                    {
                                        RefSpan twoSpaces = refs[n];
                                        // The merged span reaches from the first opener to the end
                                        // of the second pair, and its margins are doubled to 2 to
                                        // cover the two-character markers on each side.
                                        twoSpaces.Span._length = refs[n + 1].End - twoSpaces.Start;
                                        twoSpaces.marginStart *= 2;
                                        twoSpaces.marginEnd *= 2;

                                        // verify content for syntax
                                        if (twoSpaces.InnerLength >= 0
                                        && Utilities.CanBeSimpleRefName(str, twoSpaces.InnerStart, twoSpaces.InnerLength))
                                        {
                                            refs[n] = twoSpaces;
                                            refs.RemoveAt(n + 1);
                                            // The second half was removed, so n + 1 now holds the
                                            // next span; stepping past the merged entry keeps it
                                            // from being examined again.
                                            n++;
                                            continue;
                                        }
                                    }
                                }
                                refs.RemoveAt(n); // !!! discard ref like 'for = from to'
                            }
                            else
                            {
                                n++;
                            }
                        }

                        // append references parsed to the list
                        for (int n = -1;
                            (n = refs.NextLeaf(n)) >= 0; )
                        {
                            if (refsDetected == null)
                                refsDetected = new List<RefSpan>();
                            refsDetected.Add(refs[n]);
                        }
                    }
                    // scan remainder
                    if (qs < 0 || qs == end - 1)
                        break;
                    qs++;
                    qe = str.IndexOf('"', qs, end - qs);
                    if (qe < 0)
                        qe = end;
                    if (qe > qs)
                        DetectUiPropRefs(str, qs, qe - qs, ref refsDetected);
                    pos = qe + 1;
                }
            }
            return refsDetected == null ? 0 : refsDetected.Count;
        }
        #endregion
        // Quoted String Handling

        public static string EscapeSpecialChars(string str, bool skipRefs, int start = 0, int length = -1)
        {
            // Doubles every '"' and every '%' in the range, so say "hi" 50% becomes say ""hi""
            // 50%%. With skipRefs, a '%' where a reference begins is instead copied with its whole
            // span unchanged. Null or empty input is returned as given, and a range containing
            // neither character comes back as a plain substring.
            if (String.IsNullOrEmpty(str))
                return str;
            // end is the range length here, and eType is the index one past the range.
            int end = length < 0 ? str.Length - start : length;
            if (end == 0)
                return String.Empty;
            int q = str.IndexOf('"', start, end), pc = str.IndexOf('%', start, end);
            if (q < 0 && pc < 0)
                return str.Substring(start, end);
            StringBuilder escaped
                = new StringBuilder(end + (pc >= 0 ? 3 : 0) + (q >= 0 ? 4 : 0));
            int eType = start + end;
            int pos = start;
            // Starting at the first '"' or '%', whichever comes first, lets the plain prefix be
            // copied in a single call.
            if (q >= start)
                pos = q;
            if (pc >= start && pc < pos)
                pos = pc;
            if (pos > start)
                escaped.Append(str, start, pos - start);
            while (pos < eType)
            {
                char ch = str[pos];
                if (ch == '"')
                {
                    // The quote is appended once here and once more below, which doubles it.
                    escaped.Append(ch);
                }
                else if (ch == '%')
                {
                    RefSpan span = new RefSpan();
                    // span.Start must equal pos, because DetectUIReferenceAt can skip an empty
                    // "%%" and report a later reference; in that case this '%' is doubled like any
                    // other.
                    if (skipRefs && DetectUIReferenceAt(str, pos, eType - pos, false, ref span) != UIRefKind.None
                        && span.Start == pos)
                    {
                        escaped.Append(str, span.Start, span.Length);
                        pos += span.Length;
                        continue;
                    }
                    else
                        escaped.Append(ch);
                }
                escaped.Append(ch);
                pos++;
            }
            return escaped.ToString();
        }

        /// <summary>
        /// Reverses EscapeSpecialChars: "" becomes " and %% becomes %, while a reference starting
        /// at a '%' is copied whole. Unpaired quotes and percent signs are kept as they are. When
        /// the range has neither character, the input string itself is returned if the range covers
        /// all of it, and otherwise a substring.
        /// </summary>
        public static string UnescapeSpecialChars(string str, int start = 0, int length = -1)
        {
            if (String.IsNullOrEmpty(str))
                return str;
            int end = length < 0 ? str.Length - start : length;
            if (end == 0)
                return String.Empty;
            if (str.IndexOf('"', start, end) < 0 && str.IndexOf('%', start, end) < 0)
            {
                if (start == 0 && end == str.Length)
                    return str;
                return str.Substring(start, end);
            }
            StringBuilder unescaped = new StringBuilder(end);
            int pos = start, eType = start + end;
            while (pos < eType)
            {
                char ch = str[pos];
                if (ch == '"')
                {
                    // Skip the first quote of a doubled pair; the second one is appended below.
                    if (pos + 1 < eType && str[pos + 1] == '"')
                    {
                        pos++;
                    }
                }
                else if (ch == '%')
                {
                    RefSpan span = new RefSpan();
                    // The start check matters here. In "50%% of %Tag%" at index 2,
                    // DetectReferences drops the empty "%%" and returns "%Tag%" at 8, so the pair
                    // is instead read as an escaped percent.
                    if (DetectUIReferenceAt(str, pos, eType - pos, false, ref span) != UIRefKind.None
                        && span.Start == pos)
                    {
                        unescaped.Append(str, span.Start, span.Length);
                        pos += span.Length;
                        continue;
                    }
                    else
                    {
                        if (pos + 1 < eType && str[pos + 1] == '%')
                        {
                            pos++;
                        }
                    }
                }
                unescaped.Append(ch);
                pos++;
            }
            return unescaped.ToString();
        }

        /// <summary>
        /// Parses reference at specified position
        /// </summary>
        /// <param name="verifySyntax">Check for invalid symbols in found reference start at specified position,
        /// if the parameter is false, then always return valid reference should it be detected, even if it contains
        /// spaces, other invalid symbols, etc.</param>
        public static UIRefKind DetectUIReferenceAt(
                string s, int pos, int len,
                bool verifySyntax, ref RefSpan result)
        {
            // Math.Min(1, len) limits the search to the single character at pos, so anything other
            // than an opener there gives None, and so does len 0.
            if (GetUIRefStart(s, pos, Math.Min(1, len)) != pos)
            {
                return UIRefKind.None;
            }
            // With maxCountLevel0 = 1, the list holds the first non-empty top-level reference in
            // the range plus any spans nested in it. That reference may start after pos when an
            // empty "%%" at pos was skipped, which is why callers compare result.Start with pos.
            ReferenceParsedData refs = DetectReferences(s, pos, len, 1, false);
            if (refs == null)
            {
                return UIRefKind.None;
            }
            result = refs[0];
            // More than one entry means nested references, which are reported as Complex without
            // classifying the body.
            if (refs.Count > 1)
            {
                return UIRefKind.Complex;
            }
            return IdentifyUIReferenceKind(s, refs[0], verifySyntax);
        }
        #region *** Replacing ***
        /// <summary>
        /// Replaces parts of references detected which are equal to oldName,
        /// prepend/append relevant separators ':' and '.' if necessary if newName.
        /// Replaces whole reference content if oldName and detected reference are equal
        /// in case-ignoring mode.
        /// </summary>
        public static bool ApplyControlNameChange(ref string expression, string oldName, string newName)
        {
            if (String.IsNullOrEmpty(oldName))
            {
                throw new ArgumentException("oldName");
            }
            if (String.IsNullOrEmpty(newName))
            {
                throw new ArgumentException("newName");
            }
            // copied is the index up to which expression has already been written into sb. It only
            // moves forward, so this relies on the spans arriving in ascending order, as
            // DetectUiPropRefs scans left to right. sb stays null until the first replacement, and
            // that also decides the return value.
            int copied = 0;
            StringBuilder sb = null;
            List<RefSpan> refs = null;
            string replaceControlName = newName;
            if (DetectUiPropRefs(expression, 0, -1, ref refs) > 0)
            {
                foreach (RefSpan span in refs)
                {
                    int newNameStart = 0;
                    int lengthShift = 0;
                    // A page name ends with ':'. lengthShift puts the end-of-word check on that
                    // colon itself, and ':' is appended to the replacement so the separator
                    // survives.
                    if (oldName[oldName.Length - 1] == ':')
                    {
                        // oldName is page name
                        lengthShift = -1;
                        if (replaceControlName[replaceControlName.Length - 1] != ':')
                        {
                            replaceControlName += ":";
                        }
                    }
                    else if (oldName[0] == ':')
                    {
                        // oldName is control name
                        newNameStart = 1;
                        // For a control name, newNameStart moves the start-of-word check one
                        // character in, so the character before it is the colon of oldName itself,
                        // and the replacement gets a leading ':'.
                        if (replaceControlName[0] != ':')
                        {
                            replaceControlName = ":" + replaceControlName;
                        }
                    }
                    // Only the first case-insensitive match inside each span is considered. With
                    // oldName ":Btn" and newName "Ok" in "%P1:Btn.Text%", the match is at 3, the
                    // character before index 4 is ':' and the one at 7 is '.'. The four characters
                    // ":Btn" therefore become ":Ok", giving "%P1:Ok.Text%".
                    int nameStart = expression.IndexOf(oldName, span.InnerStart, span.InnerLength, StringComparison.OrdinalIgnoreCase);

                    int nameLength = 0;
                    if (nameStart >= 0)
                    {
                        // verify that oldName was found as full word (can be suffixed or prefixed with '.' or ':' or start/end of span)
                        int endOfOldName = nameStart + oldName.Length + lengthShift;
                        int beginOfNewName = nameStart + newNameStart;
                        if ((beginOfNewName <= span.InnerStart || expression[beginOfNewName - 1] == ':'
                                || expression[beginOfNewName - 1] == '.')
                            && (endOfOldName >= span.InnerEnd || expression[endOfOldName] == ':'
                                || expression[endOfOldName] == '.'))
                        {
                            nameLength = oldName.Length;
                        }
                    }
                    else if (replaceControlName[replaceControlName.Length - 1] != ':'
                        && String.Compare(expression, span.InnerStart,
                            oldName, newNameStart, oldName.Length - newNameStart,
                                StringComparison.OrdinalIgnoreCase) == 0
                        && span.InnerLength > oldName.Length - newNameStart
                        && expression[span.InnerStart + oldName.Length - newNameStart] == '.')
                    {
                        // control path like 'ControlName.Property'
                        replaceControlName = replaceControlName.TrimStart(':');
                        // This branch handles a body that starts with the bare control name
                        // followed by '.', with no page part. In "%Btn.Text%", oldName ":Btn"
                        // matches without its colon, so the first three inner characters are
                        // replaced by "Ok", giving "%Ok.Text%".
                        nameStart = span.InnerStart;
                        nameLength = oldName.Length - newNameStart;
                    }
                    if (nameLength > 0)
                    {
                        if (sb == null)
                        {
                            sb = new StringBuilder(expression.Length);
                        }
                        // Copy the unchanged text between the previous replacement and this match,
                        // append the new name, then skip over the old name's characters.
                        if (copied < nameStart)
                        {
                            sb.Append(expression, copied, nameStart - copied);
                            copied = nameStart;
                        }

                        sb.Append(replaceControlName);
                        copied += nameLength;
                    }
                }
            }
            // Append the tail after the last replacement; expression is reassigned only when
            // something changed.
            if (sb != null)
            {
                if (copied < expression.Length)
                {
                    sb.Append(expression, copied, expression.Length - copied);
                }
                expression = sb.ToString();
            }
            return sb != null;
        }
        /// <summary>
        /// Walks control's tree and replaces control name found in all detected references
        /// whose start equals to old name,
        /// appends/prepends leading page/control part specifiers relevantly to new control name.
        /// </summary>
        public static bool ApplyNameChangeWalker(object target, string oldName, string newName)
        {
            // Applies the rename to target itself when it implements INameChangeDependant, then
            // recurses into each child that WalkChildren passes in, always asking it to continue.
            // The result is true if any visited node reported a change.
            bool replaced = false;
            INameChangeDependant ncd = target as INameChangeDependant;
            if (ncd != null)
            {
                replaced |= ncd.ApplyControlNameChange(oldName, newName);
            }
            IPathNode r = target as IPathNode;
            if (r != null)
            {
                r.WalkChildren(
                    new NodeWalkerDelegate(
                        delegate(object t, SearchPath path)
                        {
                            replaced |= Utilities.ApplyNameChangeWalker(t, oldName, newName);
                            return TraverseResult.Continue;
                        }), null);
            }
            return replaced;
        }
        /// <summary>
        /// Renames a plain path such as "P1:Btn", not references inside an expression. Whenever
        /// false is returned, result is src unchanged. A case-insensitive match of the whole string
        /// returns newName as it is.
        /// </summary>
        public static bool ReplaceControlName(string src, string oldName, string newName, out string result)
        {
            if (String.IsNullOrEmpty(newName))
            {
                result = src;
                return false;
            }
            if (String.IsNullOrEmpty(src))
            {
                result = src;
                return false;
            }
            if (String.Compare(src, oldName, StringComparison.OrdinalIgnoreCase) == 0)
            {
                result = newName;
                return true;
            }
            // Without ':' in src, src is compared with oldName minus any leading ':' and is
            // replaced by newName without one: "Btn" with oldName ":Btn" and newName ":Ok" gives
            // "Ok".
            int con = src.IndexOf(':');
            if (con < 0)
            {
                int i = oldName[0] == ':' ? 1 : 0;
                if (src.Length == oldName.Length - i
                    && String.Compare(src, 0, oldName, i, src.Length, StringComparison.OrdinalIgnoreCase) == 0)
                {
                    result = newName.TrimStart(':');
                    return true;
                }
                result = src;
                return false;
            }
            // A control oldName replaces the part from the colon on: "P1:Btn" with ":Btn" and "Ok"
            // gives "P1:" + "Ok" = "P1:Ok".
            if (oldName[0] == ':')
            {
                if (oldName.Length - 1 == src.Length - (con + 1)
                    && String.Compare(src, con, oldName, 0, oldName.Length, StringComparison.OrdinalIgnoreCase) == 0)
                {
                    result = newName[0] == ':'
                        ? src.Substring(0, con) + newName : src.Substring(0, con + 1) + newName;
                    return true;
                }
                result = src;
                return false;
            }
            // A page oldName replaces the prefix up to the colon: "P1:Btn" with "P1:" and "P2"
            // gives "P2" + ":Btn" = "P2:Btn".
            if (oldName[oldName.Length - 1] == ':')
            {
                if (src.StartsWith(oldName, StringComparison.OrdinalIgnoreCase))
                {
                    result = newName[newName.Length - 1] == ':'
                        ? newName + src.Substring(con + 1, src.Length - con - 1)
                        : newName + src.Substring(con, src.Length - con);
                    return true;
                }
                result = src;
                return false;
            }
            result = src;
            return false;
        }
        #endregion // Replacing
        #region *** Expression Text Parsing ***
        #region **** Parentheses And Function Args ****
        /// <summary>
        /// Returns the index of the ')' that closes the '(' at start, or -1 when the range ends
        /// first. Each '(' raises the level and each ')' lowers it. With skipQuoted, double-quoted
        /// text is jumped over, and an unclosed quote gives -1. For "f(a,(b))" from index 1, the
        /// level is 1 at 1, 2 at 4, 1 at 6 and 0 at 7, which is returned.
        /// </summary>
        public static int MatchBracket(string str, int start, int length, bool skipQuoted)
        {
            int lvl = str[start] == ')' ? 1 : 0;
            int pos = start;
            int end = length < 0 ? start + str.Length : start + length;
            while (pos < end)
            {
                if (skipQuoted && str[pos] == '"')
                {
                    pos = str.IndexOf('"', pos + 1, end - pos - 1);
                    if (pos < 0)
                    {
                        return -1;
                    }
                    pos++;
                }
                else
                {
                    if (str[pos] == '(')
                    {
                        lvl++;
                    }
                    else if (str[pos] == ')' && --lvl <= 0)
                    {
                        return pos;
                    }
                    pos++;
                }
            }
            return -1;
        }

        /// <summary>
        /// Finds one argument beginning at start: the text up to the first delimiter that lies
        /// outside parentheses and double quotes. Groups are skipped with MatchBracket and strings
        /// by their closing quote, and an unbalanced group or quote gives false. The span excludes
        /// the delimiter, so GetArgs resumes at arg.End + 1. A delimiter right at start also gives
        /// false, because the argument is empty.
        /// </summary>
        public static bool NextArg(string s, int start, int length, char delimiter, ref RefSpan arg)
        {
            int end = length < 0 ? s.Length : start + length;
            // The search for the script comment covers only the given range. Any
            // apostrophe cuts the range there, even one inside quotes.
            int scriptComment = s.IndexOf('\'', start, end - start);
            if (scriptComment >= 0)
                end = scriptComment;
            int spos = start, pos = start, cnt;
            while (pos < end)
            {
                char ch = s[pos];
                if (ch == '(')
                {
                    pos = MatchBracket(s, pos, end - pos, true);
                    if (pos < 0)
                    {
                        return false;
                    }
                    pos++;
                }
                else if (ch == '"')
                {
                    pos = s.IndexOf('"', pos + 1, end - pos - 1);
                    if (pos < 0)
                    {
                        return false;
                    }
                    pos++;
                }
                else if (ch == delimiter)
                {
                    break;
                }
                else
                {
                    pos++;
                }
            }
            arg.Reset();
            cnt = pos - spos;
            if (cnt > 0)
            {
                arg.Span._pos = spos;
                arg.Span._length = cnt;
                // Leading and trailing whitespace are recorded as margins rather than cut from the
                // span; marginEnd grows while the last inner character is whitespace.
                arg.marginStart = CountSpaces(s, spos, cnt);
                while (arg.InnerEnd - 1 > arg.InnerStart && Char.IsWhiteSpace(s[arg.InnerEnd - 1]))
                {
                    arg.marginEnd++;
                }
                return true;
            }
            return false;
        }
        #endregion

        #region **** Functions Detecting ****
        /// <summary>
        /// Detects if there is a call to function in 's' matched to 'func'
        /// </summary>
        public static int DetectScriptFunction(string s, int start, int length, string func,
            out List<RefSpan> args)
        {
            // Matches func case-insensitively after leading whitespace, requires '(' after
            // optional whitespace, and finds its closing ')' with quotes skipped. It returns the
            // character count from start through that ')', or -1 with args null when any step
            // fails. For "  Max(a, b) + 1" and func "max", '(' is at 5 and ')' is at 10. The args
            // are (6, 1) and (8, 2), the second with one leading space, and 11 is returned.
            // "Max()" gives null args.
            int end = length < 0 ? s.Length : start + length;
            int n = start + CountSpaces(s, start, end - start);
            // check if matched func
            if (String.Compare(s, n, func, 0, func.Length, StringComparison.OrdinalIgnoreCase) != 0)
            {
                args = null;
                return -1;
            }
            n += func.Length;
            n += CountSpaces(s, n, end - n);
            // verify if func call has left args parentheses
            if (n >= end || s[n] != '(')
            {
                args = null;
                return -1;
            }
            // match right args parentheses
            end = MatchBracket(s, n, end - n, true);
            if (end < 0)
            {
                args = null;
                return -1;
            }
            n++;

            // detect args
            args = GetArgs(s, n, end - n, ',');

            return end + 1 - start;
        }
        #endregion

        #region **** Function Args Detecting ****
        /// <summary>
        /// Splits the range into argument spans by calling NextArg repeatedly and stepping one past
        /// each delimiter. It stops at the range end or at the first empty or unbalanced argument,
        /// and returns null when no argument was found.
        /// </summary>
        public static List<RefSpan> GetArgs(string s, int start, int length, char argSeparator)
        {
            RefSpan arg = new RefSpan();
            List<RefSpan> args = null;
            int pos = start, end = length < 0 ? s.Length : start + length;
            while (pos < end && NextArg(s, pos, end - pos, argSeparator, ref arg))
            {
                if (args == null)
                {
                    args = new List<RefSpan>();
                }
                args.Add(arg);
                pos = arg.End + 1;
            }
            return args;
        }
        #endregion

        #region **** UI Reference Scope ****
        /// <summary>
        /// Tells whether pos in line lies inside an open reference body. The text before pos is
        /// scanned with a stack of open '%' and '{' markers, where '%' closes an open '%' and '}'
        /// closes an open '{'. One ':' and then one '.' are tracked, both reset at every marker. A
        /// second colon, a colon after the dot, a second dot or an unmatched '}' stops the scan as
        /// an error. For "x = %P1:Btn.Te" at pos 14 the result is true, with lastPercent 4,
        /// lastColon 7, lastPoint 11 and endPos 14.
        /// </summary>
        public static bool IsInUIPropScope(string line, int pos, out int lastPercent, out int lastColon, out int lastPoint, out int endPos)
        {
            lastPercent = lastColon = lastPoint = endPos = -1;
            if (String.IsNullOrEmpty(line))
            {
                return false;
            }
            if (pos < 0 || pos > line.Length)
            {
                return false;
            }
            List<Tuple<int, char>> opens = null;
            bool leftBracketsError = false;
            bool insideDouble = false;
            for (int i = 0; i < pos && !leftBracketsError; i++)
            {
                char ch = line[i];
                if (ch == '%' || ch == '{')
                {
                    lastColon = lastPoint = -1;
                    if (opens == null)
                    {
                        opens = new List<Tuple<int, char>>();
                    }
                    else if (ch == '%' && opens.Count > 0 && opens[opens.Count - 1].Item2 == '%')
                    {
                        opens.RemoveAt(opens.Count - 1);
                        // insideDouble is set when a close leaves another marker open, which means
                        // pos sits in an outer body after a nested reference; such positions are
                        // reported as outside.
                        insideDouble = opens.Count > 0;
                        continue;
                    }
                    opens.Add(new Tuple<int, char>(i, ch));
                    leftBracketsError = false;
                }
                else if (ch == '}')
                {
                    lastColon = lastPoint = -1;
                    if (opens == null || opens.Count == 0 || opens[opens.Count - 1].Item2 != '{')
                    {
                        leftBracketsError = true;
                    }
                    else
                    {
                        opens.RemoveAt(opens.Count - 1);
                        insideDouble = opens.Count > 0;
                    }
                }
                else if (!leftBracketsError && opens != null && opens.Count > 0)
                {
                    // inside ref
                    if (ch == ':')
                    {
                        if (lastPoint < 0 && lastColon < 0)
                        {
                            lastColon = i;
                        }
                        else
                        {
                            leftBracketsError = true;
                        }
                    }
                    else if (ch == '.')
                    {
                        if (lastPoint < 0)
                        {
                            lastPoint = i;
                        }
                        else
                        {
                            leftBracketsError = true;
                        }
                    }
                }
            }
            if (opens != null && opens.Count > 0)
            {
                lastPercent = opens[opens.Count - 1].Item1;
                // From pos on, the name is followed over letters, underscores, and digits after a
                // letter. A closing '%' or '}', or a first ':' or '.' not seen before, ends it
                // with endPos past that character. Whitespace, a repeated separator or any other
                // character ends it at that character, and a '{' makes the result false. At the
                // end of the line, endPos is the line length.
                if (!leftBracketsError && !insideDouble)
                {
                    // check closing '%' after pos, we must make sure that we are still inside opened reference
                    if (pos < line.Length)
                    {
                        bool wasLetter = pos > 0 ? Char.IsLetter(line[pos - 1]) : false;
                        endPos = pos;
                        while (endPos < line.Length)
                        {
                            char ch = line[endPos];
                            if (Char.IsWhiteSpace(ch))
                            {
                                break;
                            }
                            if (Char.IsLetter(ch) || ch == '_')
                            {
                                wasLetter = true;
                            }
                            else if (wasLetter && Char.IsDigit(ch))
                            {
                            }
                            else if (ch == '%' || ch == '}')
                            {
                                endPos++;
                                break;
                            }
                            else if (ch == ':')
                            {
                                if (lastColon >= 0)
                                {
                                    break;
                                }
                                endPos++;
                                break;
                            }
                            else if (ch == '.')
                            {
                                if (lastPoint >= 0)
                                {
                                    break;
                                }
                                endPos++;
                                break;
                            }
                            else if (ch == '{')
                            {
                                endPos = -1;
                                break;
                            }
                            else
                            {
                                break;
                            }
                            endPos++;
                        }
                    }
                    else
                    {
                        endPos = line.Length;
                    }
                    if (endPos >= 0)
                    {
                        return true;
                    }
                }
            }
            lastPercent = -1;
            lastColon = -1;
            endPos = -1;
            return false;
        }
        #endregion

        #region **** Script Comment ****
        /// <summary>
        /// True when the line from startPos holds a non-whitespace character that is not an
        /// apostrophe; blank text or text that is only a comment gives false.
        /// </summary>
        public static bool HasScript(string line, int startPos)
        {
            for (int i = startPos; i < line.Length; i++)
            {
                char ch = line[i];
                if (!Char.IsWhiteSpace(ch))
                {
                    if (ch == '\'')
                    {
                        break;
                    }
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Find start of comment in the line (' can be met inside string delimitted with double quotes),
        /// </summary>
        public static int GetCommentStart(string lineText, int startPos = 0)
        {
            // Counts the double quotes seen so far and returns the first apostrophe found at an
            // even count, that is, outside any string. A doubled quote inside a string adds two
            // and keeps the parity. A null line gives -1, as does a line without such an
            // apostrophe.
            int qq = 0;
            for (int i = startPos, ie = lineText != null ? lineText.Length : 0; i < ie; i++)
            {
                char ch = lineText[i];
                if (ch == '"')
                {
                    qq++;
                    continue;
                }
                if (ch == '\'' && (qq & 1) == 0)
                {
                    return i;
                }
            }
            return -1;
        }

        /// <summary>
        /// Splits at the comment start, moving the cut back over whitespace so that the spaces
        /// before the apostrophe go with the comment. For "a = 1  ' note" the apostrophe at 7 moves
        /// the cut to 5, giving expr "a = 1" and comment "  ' note". Without a comment, comment is
        /// null and expr is the rest of script from startPos, or script itself when startPos is 0.
        /// </summary>
        public static void SplitExpressionAndComment(string script, int startPos, out string expr, out string comment)
        {
            int ce = GetCommentStart(script, startPos);
            if (ce >= 0)
            {
                for (; ce > startPos && Char.IsWhiteSpace(script[ce - 1]); ce--) 
                { }
                comment = script.Substring(ce);
                expr = script.Substring(startPos, ce - startPos);
            }
            else
            {
                comment = null;
                expr = startPos > 0 ? script.Substring(startPos) : script;
            }
        }
        #endregion

        #region *** Update functions ***
        /// <summary>
        /// Converts mcSource when it starts with pattern, compared case-insensitively, and
        /// everything after the pattern is digits: with "VR:" and "VR({0})", "vr:12" gives
        /// "VR(12)". An empty remainder also matches, so "VR:" alone gives "VR()". Otherwise it
        /// returns null, which tells the caller to try the next form.
        /// </summary>
        private static string ToNewBindingFormat(string mcSource, string pattern, string format)
        {
            if (mcSource.StartsWith(pattern, StringComparison.OrdinalIgnoreCase))
            {
                if (CountDigits(mcSource, pattern.Length, -1) == mcSource.Length - pattern.Length)
                {
                    return String.Format(format, mcSource.Substring(pattern.Length));
                }
            }
            return null;
        }

        /// <summary>
        /// Rewrites an old-style binding string into the call-like form. Text that already holds a
        /// '%' or '{' is returned unchanged, as is anything no rule matches, and null gives null.
        /// The prefixes VR:, TABLE:, IN: and READ_OP: followed by digits are tried in that order.
        /// Then AXIS:name:digits is tried, which becomes "name AXIS(digits)".
        /// </summary>
        public static string ToNewBindingFormat(string mcSource)
        {
            if (mcSource == null)
                return null;
            // new syntax ref is referenced
            if (GetUIRefStart(mcSource, 0, mcSource.Length) >= 0)
            {
                return mcSource;
            }
            string result = null;
            // try 'VR:' prefix
            if ((result = ToNewBindingFormat(mcSource, "VR:", "VR({0})")) != null)
            {
                return result;
            }
            // try 'Table:' prefix
            if ((result = ToNewBindingFormat(mcSource, "TABLE:", "TABLE({0})")) != null)
            {
                return result;
            }
            // try 'IN:' prefix
            if ((result = ToNewBindingFormat(mcSource, "IN:", "IN({0})")) != null)
            {
                return result;
            }
            // try 'READ_OP:' prefix
            if ((result = ToNewBindingFormat(mcSource, "READ_OP:", "READ_OP({0})")) != null)
            {
                return result;
            }
            // The offsets 5 and 6 come from the five characters of "AXIS:" plus the colon after
            // the name. For "AXIS:X1:3" the name has 2 word characters and index 7 is ':'. One
            // digit follows, and 1 + 2 + 6 equals the length 9, so the result is "X1 AXIS(3)".
            if (mcSource.StartsWith("AXIS:", StringComparison.OrdinalIgnoreCase))
            {
                int wordChars = CountWordChars(mcSource, 5);
                if (wordChars > 0)
                {
                    if (mcSource.Length > 5 + wordChars
                        && mcSource[5 + wordChars] == ':')
                    {
                        int digits = CountDigits(mcSource, 6 + wordChars);
                        if (digits > 0 && digits + wordChars + 6 == mcSource.Length)
                        {
                            return String.Format("{0} AXIS({1})", 
                                mcSource.Substring(5, wordChars),
                                mcSource.Substring(6 + wordChars, digits));
                        }
                    }
                }
            }

            return mcSource;
        }
        #endregion
        #endregion // Expression Text Parsing
        #endregion // UI Reference And Path Parsing
    }
}

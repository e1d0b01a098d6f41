using System;
using System.Text;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using Jalvador.TECP;

namespace Jalvador.HMI.Support
{
    // Implements an expression that gets evaluated on the client
    //
    //  - any sections of the expression delimited by % signs are pre-parsed as IDataPoints
    //     this allows encoding expressions like the following:
    //     IF %sys_Axis_Seq;%==$0F THEN DO %slot_Loader_PreHeatPositioner_t;%.Move0
    //
    //  - after the expression is sent to the server for evaluation, if it returns a string
    //    beginning with %[, the server encountered an error while evaluating the expression
    //
    //  - the expression optionally begins with a question mark to tell the server to echo a response
    //
    //  - among its constructor arguments are: string execString, int start, int len
    //     execString is the original expression; start is the index within that expression where
    //     the MCExecData content begins (the position after the colon) and len is how long the
    //     expression is (so I can substring it out)
    //
    internal class MCExecData : IDataPoint, IDisposable
    {
        private int ConstSessionID;

        public static IDataPoint MCExecExpr = new ConstData(0);

        // these two and their relationship are the important aspects of this class
        private string m_ExecString = null;
        private DataPointValue[] m_uiRefs = null;

        protected uint m_ExtraTimeout;

        public MCExecData(string execString, int start, int len, bool makeItPrint, ComponentMetadata owner, uint extraTimeout)
        {
            Initialize(execString, start, len, makeItPrint, owner, extraTimeout);
        }

        private void Initialize(string execString, int start, int len, bool makeItPrint, ComponentMetadata owner, uint extraTimeout)
        {
            if (String.IsNullOrEmpty(execString))
            {
                throw new TGDParseException(owner, "Null or empty string provided as expression for execution");
            }

            // The builder is created only once a '%' is met. Until then characters are not copied,
            // and text with no markers falls through to the Substring branch.
            StringBuilder sb = null;  // delay inserting/allocating until needed
            List<DataPointValue> uiRefs = null;
            bool inQuotes = false;

            // A negative or overlong len is clamped to run to the end of the string. For example,
            // length 20, start 5, len 30 gives len 15.
            if (len < 0 || start + len > execString.Length)
                len = (execString.Length - start);

            // Walks only [start, start+len). A single quote outside double quotes starts a comment
            // and ends the expression; the rest of the fragment is dropped.
            for (int i = start, endOfFragment = start + len; i < endOfFragment; ++i)
            {
                if (execString[i] == '\'' && !inQuotes)
                {
                    // if you find a comment token outside of quotes, we be done
                    break;
                }
                else if (execString[i] == '"')
                {
                    inQuotes = !inQuotes;
                }
                else if (execString[i] == '%')
                {
                    // Inside quotes "%%" becomes one literal '%'. Outside quotes it is handed to
                    // ParsePropDataPoint like any other '%'.
                    if (inQuotes && i < (endOfFragment - 1) && execString[i + 1] == '%')
                    {
                        // two percents in a row are intended as a literal
                        InitStringBuilder(execString, start, len, i, makeItPrint, ref sb);
                        sb.Append('%');
                        i++;
                        continue;
                    }
                    int jPos;

                    // ParsePropDataPoint manages the "percents" reading for us; we don't have to care
                    IDataPoint val = owner.ParsePropDataPoint(execString, i, endOfFragment - i, out jPos);
                    InitStringBuilder(execString, start, len, i, makeItPrint, ref sb);
                    if (uiRefs == null)
                        uiRefs = new List<DataPointValue>(2);
                    // InsertPos is the builder length at this point, i.e. an offset into
                    // m_ExecString. That offset counts the leading '?' when makeItPrint is set.
                    // AddUiRefs depends on these offsets rising in order.
                    uiRefs.Add(new DataPointValue { Source = val, InQuotedString = inQuotes, InsertPos = sb.Length });
                    // i will be incremented ('cus it's a 'for' loop), but jPos is where we want to go
                    i = jPos - 1;  // account for i getting bumped at the top of the loop
                }
                else
                {
                    if (sb != null)
                    {
                        sb.Append(execString[i]);
                    }
                }
            }

            if (sb != null)
            {
                if (makeItPrint)
                    sb.Append(';');

                m_ExecString = sb.ToString();
            }
            else
            {
                // No marker was met, so the whole fragment is kept as is, including any text after
                // a comment token.
                m_ExecString = execString.Substring(start, len);
                if (makeItPrint)
                    m_ExecString = '?' + m_ExecString + ';';
            }

            if (uiRefs != null)
                m_uiRefs = uiRefs.ToArray();

            m_ExtraTimeout = extraTimeout;

        }

        /// <summary>
        /// Creates the builder once, seeded with '?' when printing plus everything from start up to
        /// i. Later calls are no-ops.
        /// </summary>
        private static void InitStringBuilder(string execString, int start, int len, int i, bool makeItPrint, ref StringBuilder sb)
        {
            if (sb == null)
            {
                sb = new StringBuilder(len);
                if (makeItPrint)
                    sb.Append('?');
                sb.Append(execString, start, i - start);
            }
        }

        public string AddUiRefs(string valueToSet)
        {
            // A null or empty valueToSet means a plain read; anything else turns the expression
            // into an assignment.
            bool setting = !String.IsNullOrEmpty(valueToSet);

            if (m_uiRefs != null || setting)
            {
                // This is only a capacity estimate. It is the replacement text plus the assigned
                // value, added to the template length below.
                int newLength = (valueToSet != null) ? valueToSet.Length : 0;
                if (m_uiRefs != null)
                {
                    for (int i = 0; i < m_uiRefs.Length; ++i)
                    {
                        int sessionID;
                        Object val = m_uiRefs[i].Source.GetValue(out sessionID);
                        // An unreadable source stops the whole command. Nothing is sent with a
                        // missing value.
                        if (val == null || val == TGD.UndefinedValue)
                        {
                            m_uiRefs[i].Value = string.Empty;
                            throw new TGDRuntimeException(null, string.Format("Cannot get value of: {0}", m_uiRefs[i].Source.Description));
                        }
                        else
                        {
                            m_uiRefs[i].Value = val.ToString();
                            if (m_uiRefs[i].InQuotedString)
                                m_uiRefs[i].Value = EncodeQuotes(m_uiRefs[i].Value);
                        }
                        newLength += m_uiRefs[i].Value.Length;
                    }
                }

                StringBuilder newStr = new StringBuilder(m_ExecString.Length + newLength + 1);
                if (m_uiRefs != null)
                {
                    int lastPos = 0;
                    for (int i = 0; i < m_uiRefs.Length; ++i)
                    {
                        // Copies the template text between the previous insertion point and this
                        // one, then the live value. For example, template "?A;" with InsertPos 2
                        // and value "7" gives "?A7;".
                        newStr.Append(m_ExecString, lastPos, (m_uiRefs[i].InsertPos - lastPos));
                        newStr.Append(m_uiRefs[i].Value);
                        lastPos = m_uiRefs[i].InsertPos;
                    }

                    if (lastPos < m_ExecString.Length)
                    {
                        newStr.Append(m_ExecString, lastPos, (m_ExecString.Length - lastPos));
                    }
                }
                else
                {
                    newStr.Append(m_ExecString);
                }

                if (setting)
                {
                    // Strip off the ? at the beginning and ; at the end
                    newStr.Remove(0, 1);
                    newStr.Remove(newStr.Length-1, 1);

                    // Append value to the end
                    newStr.Append('=');
                    newStr.Append(valueToSet);
                }

                return newStr.ToString();
            }

            // With no markers and no value to assign, the cached template is returned as is.
            return m_ExecString;
        }

        public object GetValue(out int sessionID)
        {
            // The session ID reported is this instance's own field, not the one returned by the
            // data point sources.
            sessionID = ConstSessionID;

            string execString = AddUiRefs(null);

            TelteRix.WriteLine("MCExec: executing ({0})", execString);

            object val = null;
            TECPErrorCode err = TECPErrorCode.NO_ERROR;
            string reason;
            // The reply wait is the shared transmit timeout plus this instance's extra timeout.
            err = SharedEnvironment.Instance.Dynamic.TECPClient.Execute(execString, ref val, TECPClient.SyncMode.SYNC_TIMEOUT, SharedEnvironment.Instance.TransmitTimeout + m_ExtraTimeout, out reason);
            if (err != TECPErrorCode.NO_ERROR)
            {
                throw new TGDRuntimeExecException(String.Format("Executing '{0}' failed: ({1}) {2}", execString, err, reason), reason);
            }

            string valString = val as string;
            // A successful transport can still carry a controller-side evaluation error, which is
            // signalled by a "%[" prefix on the reply.
            if (valString != null && valString.StartsWith("%["))
            {
                throw new TGDRuntimeExecException(String.Format("Executing '{0}' failed: {1}", execString, valString), valString);
            }

            return val;
        }

        public virtual int SetValue(object value)
        {
            throw new InvalidOperationException("Cannot set value on a ExecData");
        }

        public Type ValueType { get { return null; } }
		
        public int SessionID { get { return this.ConstSessionID; } }
	
        public DataPointCode ContentCode { get { return DataPointCode.Expression; } }
	
        public string Description { get { return (m_ExecString != null) ? m_ExecString.ToString() : "<null>"; } }
	
        public string SpyName { get { return this.Description; } }
	
        public string SpyValue
        {
	        // Reading this property runs the command on the controller and can throw.
	        get { 
                int sessionID;
                Object val = this.GetValue(out sessionID);
                return (val != null) ? val.ToString() : "<null>";
            }
        }

        // must be called when this object is no longer needed
        //
        public void Dispose()
        {
            m_uiRefs = null;
            m_ExecString = null;
        }

        private static string EncodeQuotes(string s)
        {
            // Counts quotes first so the common case with no quotes returns the input without
            // allocating.
            int found = 0;
            for (int i = 0; i < s.Length; i++)
            {
                if (s[i] == '"')
                {
                    found++;
                }
            }

            if (found == 0)
                return s;

            StringBuilder sb = new StringBuilder(s, s.Length + found + 1);
            sb.Replace("\"", "\"\"");
            return sb.ToString();
        }

    }
}

/*
 * Saves a code element's position (program name, line, line base, column, plus optional SFC and
 * network fields) as XML attributes and reads it back. `SaveAsXml` always writes the attribute
 * layout and stamps it with version "1". `LoadFromXml` picks the attribute reader or the older
 * child-element reader from that version stamp. `BreakpointEventArgs` pairs a breakpoint with the
 * event that happened to it.
 */
using System;
using System.Linq;
using System.Xml;
using System.Xml.Linq;

namespace Jalvador.PlugIns.IEC61131_3.Models
{
    #region CodeElementSerializer
    /// <summary>
    /// The caller supplies every XML key name except the version key. A null or empty key for an
    /// SFC or network field turns that field off in both directions: it is neither written nor
    /// matched when reading.
    /// </summary>
    internal class CodeElementSerializer<T> where T : CodeElement
    {
        #region Fields

        public readonly string s_keyProgramName;

        public readonly string s_keyLine;
        public readonly string s_keyLineBase;
        public readonly string s_keyCol;
        public readonly string s_keyIsSFCChild;
        public readonly string s_keySFCChildType;
        public readonly string s_keySFCChildID;
        public readonly string s_keyNetworkID;
        public readonly string s_keyIsNetworkHeader;
        /// <summary>
        /// This is the only key name fixed in the class, because `LoadFromXml` must find it before
        /// it knows which layout to parse.
        /// </summary>
        public readonly string s_keyCodeElementVersion = "CodeElementVersion";
        /// <summary>
        /// Used as the version when the element has no version attribute. With 0, an unstamped
        /// element is read as child elements. With any other value, it is read as attributes.
        /// </summary>
        int _defaultVersion = 0;

        #endregion

        #region Constructors

        public CodeElementSerializer(string keyProgramName, string keyLine, string keyLineBase, string keyCol, string keyIsSFCChild, string keySFCChildType, string keySFCChildID, int defaultVersion, string keyNetworkID, string keyIsNetworkHeader)
        {
            this.s_keyProgramName = keyProgramName;
            this.s_keyLine = keyLine;
            this.s_keyLineBase = keyLineBase;
            this.s_keyCol = keyCol;
            this.s_keyIsSFCChild = keyIsSFCChild;
            this.s_keySFCChildType = keySFCChildType;
            this.s_keySFCChildID = keySFCChildID;
            this.s_keyIsNetworkHeader = keyIsNetworkHeader;
            this.s_keyNetworkID = keyNetworkID;
            _defaultVersion = defaultVersion;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Writes attributes only, so the caller must already have the element open on the writer.
        /// The line is written as seen under `CodeLineBase`, and that base is written next to it,
        /// so `SetLine` on load can rebuild the same position.
        /// </summary>
        public virtual void SaveAsXml(T data, System.Xml.XmlWriter sw)
        {
            sw.WriteAttributeString(s_keyCodeElementVersion, "1"); //currently there is just one serializer version
            sw.WriteAttributeString(s_keyProgramName, data.ProgramName);
            sw.WriteAttributeString(s_keyLine, data.GetLine(data.CodeLineBase).ToString());
            sw.WriteAttributeString(s_keyLineBase, data.CodeLineBase.ToString());
            sw.WriteAttributeString(s_keyCol, data.Col.ToString());
            if (!String.IsNullOrEmpty(s_keyIsSFCChild))
                sw.WriteAttributeString(s_keyIsSFCChild, data.IsSFCChild.ToString());
            if (!String.IsNullOrEmpty(s_keySFCChildID))
                sw.WriteAttributeString(s_keySFCChildID, data.SFCChildID.ToString());
            if (!String.IsNullOrEmpty(s_keySFCChildType))
                sw.WriteAttributeString(s_keySFCChildType, ((int)data.SFCChildType).ToString());
            if (!String.IsNullOrEmpty(s_keyNetworkID))
                sw.WriteAttributeString(s_keyNetworkID, data.NetworkId.ToString());
            if (!String.IsNullOrEmpty(s_keyIsNetworkHeader))
                sw.WriteAttributeString(s_keyIsNetworkHeader, data.IsInNetworkHeader.ToString());
        }

        /// <summary>
        /// Returns false on any exception, including `Int32.Parse` failures inside `ReadV0`. Fields
        /// assigned before the failure stay set on `data`, so a false result can leave the element
        /// partly updated.
        /// </summary>
        public virtual bool LoadFromXml(T data, System.Xml.XmlElement element)
        {
            try
            {
                int codeElementVersion = _defaultVersion;

                foreach (System.Xml.XmlAttribute item in element.Attributes)
                {
                    // A version value that fails to parse makes `TryParse` set the variable to 0.
                    // The loop then keeps going, so a malformed stamp such as "x" is read as
                    // version 0 rather than with the default.
                    if (item.Name == s_keyCodeElementVersion && Int32.TryParse(item.Value, out codeElementVersion))
                        break;
                }

                // Only 0 selects the child-element layout. Any other number, for example 1 or 2,
                // goes to the attribute reader.
                if (codeElementVersion == 0)
                    return ReadV0(data, element);
                else
                    return ReadVCurrent(data, element);
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Matches attributes by name in whatever order they appear and ignores unknown names. A
        /// value that fails to parse returns false at once. Line and line base are held in locals
        /// until the loop ends, so their order in the element does not matter.
        /// </summary>
        private bool ReadVCurrent(T data, XmlElement element)
        {
            int? line = null;
            int? lineBase = null;

            foreach (System.Xml.XmlAttribute item in element.Attributes)
            {
                if (item.Name == s_keyProgramName)
                {
                    data.ProgramName = item.Value;
                }
                else if (item.Name == s_keyLine)
                {
                    int lint = 0;
                    if (!Int32.TryParse(item.Value, out lint))
                        return false;
                    line = lint;
                }
                else if (item.Name == s_keyLineBase)
                {
                    int lintb = 0;
                    if (!Int32.TryParse(item.Value, out lintb))
                        return false;
                    lineBase = lintb;
                }
                else if (item.Name == s_keyCol)
                {
                    int cint = 0;
                    if (!Int32.TryParse(item.Value, out cint))
                        return false;
                    data.Col = cint;
                }
                else if (!String.IsNullOrEmpty(s_keyIsSFCChild) && item.Name == s_keyIsSFCChild)
                {
                    // An empty value is not an error here. Each optional field falls back to its
                    // "unset" value (false, -1 or `L2I_INVALID`) instead of failing the load.
                    if (String.IsNullOrEmpty(item.Value))
                        data.IsSFCChild = false; //if it's empty just set it to false
                    else
                    {
                        bool b = false;
                        if (!Boolean.TryParse(item.Value, out b))
                            return false;
                        data.IsSFCChild = b;
                    }
                }
                else if (!String.IsNullOrEmpty(s_keySFCChildID) && item.Name == s_keySFCChildID)
                {
                    if (String.IsNullOrEmpty(item.Value))
                        data.SFCChildID = -1; //if it's empty just set it to -1
                    else
                    {
                        int i = -1;
                        if (!Int32.TryParse(item.Value, out i))
                            return false;
                        data.SFCChildID = i;
                    }
                }
                else if (!String.IsNullOrEmpty(s_keySFCChildType) && item.Name == s_keySFCChildType)
                {
                    if (String.IsNullOrEmpty(item.Value))
                        data.SFCChildType = IECObjectPOU_SFC.Level2Item.L2I_INVALID; //if it's empty just set it to Invalid
                    else
                    {
                        int i = 0;
                        if (!Int32.TryParse(item.Value, out i))
                            return false;
                        data.SFCChildType = (IECObjectPOU_SFC.Level2Item)i;
                    }
                }
                else if (!String.IsNullOrEmpty(s_keyNetworkID) && item.Name == s_keyNetworkID)
                {
                    if (String.IsNullOrEmpty(item.Value))
                        data.NetworkId = -1;
                    else
                    {
                        int i = -1;
                        if (!Int32.TryParse(item.Value, out i))
                            return false;

                        data.NetworkId = i;
                    }
                }
                else if (!String.IsNullOrEmpty(s_keyIsNetworkHeader) && item.Name == s_keyIsNetworkHeader)
                {
                    if (String.IsNullOrEmpty(item.Value))
                        data.IsInNetworkHeader = false;
                    else
                    {
                        bool b = false;
                        if (!Boolean.TryParse(item.Value, out b))
                            return false;
                        data.IsInNetworkHeader = b;
                    }
                }
            }

            if (line != null)
            {
                if (lineBase == null)
                {
                    if (data.Col == -1)
                        lineBase = 1; //the column will be invalid if line number is now zero-based
                    else
                        lineBase = 0;
                }

                data.SetLine(line.Value, lineBase.Value);
            }

            return true;
        }

        /// <summary>
        /// Reads the older layout, where each value is the text of a child element. A core element
        /// (program name, line, base, column) with no child node returns false. Malformed numbers
        /// make `Parse` throw, which `LoadFromXml` turns into false. This layout has no network
        /// fields, so `NetworkId` and `IsInNetworkHeader` are left untouched.
        /// </summary>
        private bool ReadV0(T data, XmlElement element)
        {
            int? line = null;
            int? lineBase = null;

            foreach (var item in element.ChildNodes.OfType<System.Xml.XmlElement>())
            {
                if (item.Name == s_keyProgramName)
                {
                    if (item.FirstChild != null)
                        data.ProgramName = item.FirstChild.Value;
                    else
                        return false;
                }
                else if (item.Name == s_keyLine)
                {
                    if (item.FirstChild != null)
                        line = Int32.Parse(item.FirstChild.Value);
                    else
                        return false;
                }
                else if (item.Name == s_keyLineBase)
                {
                    if (item.FirstChild != null)
                        lineBase = Int32.Parse(item.FirstChild.Value);
                    else
                        return false;
                }
                else if (item.Name == s_keyCol)
                {
                    if (item.FirstChild != null)
                        data.Col = Int32.Parse(item.FirstChild.Value);
                    else
                        return false;
                }
                else if (!String.IsNullOrEmpty(s_keyIsSFCChild) && item.Name == s_keyIsSFCChild)
                {
                    // A missing or empty text node resets the optional SFC fields to their unset
                    // values rather than failing.
                    if (item.FirstChild != null && !String.IsNullOrEmpty(item.FirstChild.Value))
                        data.IsSFCChild = Boolean.Parse(item.FirstChild.Value);
                    else
                        data.IsSFCChild = false; //if it's empty just set it to false
                }
                else if (!String.IsNullOrEmpty(s_keySFCChildID) && item.Name == s_keySFCChildID)
                {
                    if (item.FirstChild != null && !String.IsNullOrEmpty(item.FirstChild.Value))
                        data.SFCChildID = Int32.Parse(item.FirstChild.Value);
                    else
                        data.SFCChildID = -1; //if it's empty just set it to -1
                }
                else if (!String.IsNullOrEmpty(s_keySFCChildType) && item.Name == s_keySFCChildType)
                {
                    if (item.FirstChild != null && !String.IsNullOrEmpty(item.FirstChild.Value))
                        data.SFCChildType = (IECObjectPOU_SFC.Level2Item)Int32.Parse(item.FirstChild.Value);
                    else
                        data.SFCChildType = IECObjectPOU_SFC.Level2Item.L2I_INVALID; //if it's empty just set it to Invalid
                }
            }

            // Uses the same base inference as `ReadVCurrent`, so both layouts give the same
            // position for the same line, base and column.
            if (line != null)
            {
                if (lineBase == null)
                {
                    if (data.Col == -1)
                        lineBase = 1; //the column will be invalid if line number is now zero-based
                    else
                        lineBase = 0;
                }
                data.SetLine(line.Value, lineBase.Value);
            }

            return true;
        }

        #endregion
    }
    #endregion

    #region Other events
    /// <summary>
    /// Read-only carrier: both values are fixed by the constructor and exposed only through
    /// getters.
    /// </summary>
    public class BreakpointEventArgs : EventArgs
    {
        #region Fields
        BreakpointEvent _event;
        Breakpoint _bkp;
        #endregion

        #region Constructors
        public BreakpointEventArgs(Breakpoint bkp, BreakpointEvent e)
        {
            _event = e;
            _bkp = bkp;
        }
        #endregion

        #region Accessors
        public BreakpointEvent Event { get { return _event; } }
        public Breakpoint Breakpoint { get { return _bkp; } }
        #endregion
    }
    #endregion
}

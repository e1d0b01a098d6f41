/*
 * Describes one on-screen key and moves it to and from XML. FromXml reads size and label
 * attributes and cmd, holdcmd and render child elements through IJalvadorXmlReader callbacks.
 * ReadMultiCommand turns each command element into an object array of exec strings and extendkey
 * rows, which it reads as LayoutDef.Row through ReadKeyExtender. SaveToXml writes the same
 * structure back and leaves out values equal to the reader's defaults, so a saved key reads back
 * unchanged. GetFirstStringCmd links the two directions: a missing display attribute takes the
 * first string command, and SaveToXml drops display when it equals that string.
 */
using System;
using System.Xml;
using System.Globalization;
using System.Collections.Generic;

using Jalvador.HMI.Support;
using Jalvador.HMI.Controls;
using Jalvador.HMI.Controls.Rendering;
using XmlNodeReadResult = Jalvador.BaseLib.XmlNodeReadResult;

namespace Jalvador.HMI.Controls {

    internal class KeyDef {

    	/// <summary>
    	/// Render parameter set used when a key names none; it matches the "button" entry built by
    	/// DefaultRenderParamDictionary.
    	/// </summary>
    	private const string s_defaultParamsName 	= "button";
		public const string s_keyKey				= "key";
        private const string s_keyDisplay           = "display";
        private const string s_keyWidth             = "width";
        private const string s_keyExtraGapWidth     = "exgwidth";
        private const string s_keyExtraGapHeight    = "exgheight";
        private const string s_keyHeight            = "height";
        private const string s_keyCmd               = "cmd";
        private const string s_keyHoldCmd           = "holdcmd";
		private const string s_keyExec				= "exec";
        private const string s_keyInheritedRenderParamsName  = "render";
        private const string s_keyExtendKey			= "extendkey";
        private const string s_keyAltText			= "alttext";     
      
        public readonly string DisplayText;
        /// <summary>
        /// Each element is either an exec string or a LayoutDef.Row of extension keys; null when
        /// the element is absent or empty.
        /// </summary>
        public readonly object[] Cmd;
        public readonly object[] HoldCmd;
        /// <summary>
        /// Size and gaps relative to a default key of width and height 1 and gaps 0; SaveToXml
        /// writes them only when they differ from these values.
        /// </summary>
        public readonly double Width;
        public readonly double Height;
        public readonly double ExtraGapWidth;
        public readonly double ExtraGapHeight;
		public readonly string InheritedRenderParamsName;
		public readonly string AltText;
			
		/// <summary>
		/// Inline parameters from a render child element; null when the key has none or FromXml
		/// found it empty.
		/// </summary>
		internal RenderParameters RenderParams;
    

        public KeyDef(
            string displayText,
            string altText,
            object[] cmd,
            object[] holdCmd,
            double width,
            double height,
            double extraGapWidth,
            double extraGapHeight,
            RenderParameters rp,
            string inheritedRenderParamsName) {

            this.DisplayText            = displayText;
            this.Cmd                    = cmd;
            this.HoldCmd                = holdCmd;
            this.Width                  = width;
            this.Height                 = height;
            this.ExtraGapWidth          = extraGapWidth;
            this.ExtraGapHeight         = extraGapHeight;
            this.RenderParams           = rp;
            // The fallback makes InheritedRenderParamsName non-null, so SaveToXml writes a render
            // attribute for every key built with a null or non-empty name.
            this.InheritedRenderParamsName   = inheritedRenderParamsName ?? s_defaultParamsName;
            this.AltText				= altText;
        }

        public static KeyDef FromXml(IJalvadorXmlReader reader) {

            string displayText = null;
			string altText = null;
            object[] cmd = null;
            object[] holdCmd = null;
            double width = 1;
            double height = 1;
            double extraGapWidth = 0;
            double extraGapHeight = 0;
            RenderParameters renderParams = null;
            string inheritedRenderName = null;

			// The first callback handles attributes and the second handles child elements, and
			// Unknown leaves the name to the reader. "render" means two things here: as an
			// attribute it names an inherited parameter set, and as a child element it holds
			// inline RenderParameters.
			reader.ReadXmlNode(
				(n, v) => {
					switch (n) {
						case s_keyDisplay:
							displayText = v;
							break;
						case s_keyInheritedRenderParamsName:
							inheritedRenderName = v;
							break;
						case s_keyWidth:
							// Invariant culture parses "1.5" the same on every locale; a malformed
							// number makes Double.Parse throw FormatException, and the whole key
							// fails.
							width = Double.Parse(v, (NumberFormatInfo)CultureInfo.InvariantCulture.NumberFormat);
							break;
						case s_keyHeight:
							height = Double.Parse(v, (NumberFormatInfo)CultureInfo.InvariantCulture.NumberFormat);
							break;
						case s_keyExtraGapWidth:
							extraGapWidth = Double.Parse(v, (NumberFormatInfo)CultureInfo.InvariantCulture.NumberFormat);
							break;
						case s_keyExtraGapHeight:
							extraGapHeight = Double.Parse(v, (NumberFormatInfo)CultureInfo.InvariantCulture.NumberFormat);
							break;
						case s_keyAltText:
							altText = v;
							break;
						default:
							return XmlNodeReadResult.Unknown;
					}
					return XmlNodeReadResult.Parsed;
                },
                (r) => {
                    switch(r.Name) {
                        case s_keyCmd:
                            cmd = KeyDef.ReadMultiCommand(r);
                            break;
                        case s_keyHoldCmd:
                            holdCmd = KeyDef.ReadMultiCommand(r);
                            break;
                        case s_keyInheritedRenderParamsName:
                            renderParams = RenderParameters.FromXml(r);
                            break;
                        default:
                            return XmlNodeReadResult.Unknown;
                    }
					return XmlNodeReadResult.Parsed;
				},
				null);

            // For example, <key><cmd>A</cmd></key> has no display attribute, so DisplayText
            // becomes "A"; when cmd holds only extendkey rows, DisplayText stays null.
            if (displayText == null) {
                displayText = KeyDef.GetFirstStringCmd(cmd);
            }

            return new KeyDef(displayText, altText, cmd, holdCmd, 
                width, height, extraGapWidth, extraGapHeight, renderParams, inheritedRenderName);
        }

        /// <summary>
        /// Skips LayoutDef.Row entries; returns null for a null or empty array, or for one with no
        /// string entry.
        /// </summary>
        public static string GetFirstStringCmd(object[] commands) {
            if (commands != null && commands.Length > 0) {
                for (int i = 0; i < commands.Length; i++) {
                    if (commands[i] is string) {
                        return (string)commands[i];
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// For example, &lt;cmd&gt;ls&lt;/cmd&gt; gives ["ls"], and
        /// &lt;cmd&gt;&lt;exec&gt;a&lt;/exec&gt;&lt;extendkey&gt;…&lt;/extendkey&gt;&lt;/cmd&gt;
        /// gives ["a", row].
        /// </summary>
        internal static object[] ReadMultiCommand(IJalvadorXmlReader reader) {

            List<object> retVal = null;
            string singleExec = null;

			reader.ReadXmlNode(
				null,
                (r) => {
                    switch (r.Name) {
						case s_keyExec:
							// The list is created lazily, so a null list later means no exec or
							// extendkey child was seen.
							if (retVal == null) {
								retVal = new List<object>(2);
							}
                            retVal.Add(r.ReadString());
                            break;
						case s_keyExtendKey:
							if (retVal == null) {
								retVal = new List<object>(2);
							}
                            var newRow = ReadKeyExtender(r);
                            // An extendkey with no keys child yields null and adds no entry.
                            if (newRow != null) {
                                retVal.Add(newRow);
                            }
                            break;
						default:
							return XmlNodeReadResult.Unknown;
					}
					return XmlNodeReadResult.Parsed;
				},
                (text) => {
                    // Each text callback overwrites the previous one, so only the last text block
                    // is kept.
                    singleExec = text;
                });

			// Bare text goes after all child entries, whatever its position in the source:
			// <cmd>x<exec>a</exec></cmd> gives ["a", "x"].
			if (retVal != null) {
                if (singleExec != null) {
                    retVal.Add(singleExec);
                }
				return retVal.ToArray();
			}
            else if (singleExec != null) {
                return new object[] { singleExec };
            }
			// Null when the element had neither recognised children nor text.
			return null;
        }

        private static LayoutDef.Row ReadKeyExtender(IJalvadorXmlReader reader) {

			LayoutDef.Row retVal = null;

			reader.ReadXmlNode(
				null,
				(r) => {
                    switch(r.Name) {
						// If several keys children appear, only the last one read is kept.
						case "keys":
							retVal = LayoutDef.Row.FromXml(r);
							break;
						default:
							return XmlNodeReadResult.Unknown;
					}
					return XmlNodeReadResult.Parsed;
				},
				null);
			return retVal;
        }

		public void SaveToXml(XmlWriter sw) {
			sw.WriteStartElement(s_keyKey);
			// Display is skipped when it equals the first string command because FromXml restores
			// it from there; with no string command it is always written.
			if (this.DisplayText != null) {
                string cmdString = KeyDef.GetFirstStringCmd(this.Cmd);
                if (cmdString == null || string.CompareOrdinal(cmdString, this.DisplayText) != 0) {
                    sw.WriteAttributeString(s_keyDisplay, this.DisplayText);
                }
			}
            if (this.AltText != null) {
                sw.WriteAttributeString(s_keyAltText, this.AltText);
            }
			// Exact double comparisons against the FromXml defaults: 1 for width and height, 0 for
			// the gaps.
			if (this.Width != 1) {
				sw.WriteAttributeString(s_keyWidth, this.Width.ToString(CultureInfo.InvariantCulture));
			}
			if (this.ExtraGapWidth != 0) {
				sw.WriteAttributeString(s_keyExtraGapWidth, this.ExtraGapWidth.ToString(CultureInfo.InvariantCulture));
			}
			if (this.Height != 1) {
				sw.WriteAttributeString(s_keyHeight, this.Height.ToString(CultureInfo.InvariantCulture));
			}
			if (this.ExtraGapHeight != 0) {
				sw.WriteAttributeString(s_keyExtraGapHeight, this.ExtraGapHeight.ToString(CultureInfo.InvariantCulture));
			}
			if (!String.IsNullOrEmpty(this.InheritedRenderParamsName)) {
				sw.WriteAttributeString(s_keyInheritedRenderParamsName, this.InheritedRenderParamsName);
			}
			// Empty command arrays are not written and so read back as null.
			if (this.Cmd != null && this.Cmd.Length > 0) {
                KeyDef.WriteCommandToXml(sw, this.Cmd, s_keyCmd);
            }
            if (this.HoldCmd != null && this.HoldCmd.Length > 0) {
                KeyDef.WriteCommandToXml(sw, this.HoldCmd, s_keyHoldCmd);
            }
			sw.WriteEndElement();
		}
        
        /// <summary>
        /// A lone string is written as bare text and several strings as exec elements, and
        /// ReadMultiCommand accepts both forms. Entries that are neither string nor LayoutDef.Row
        /// are not written.
        /// </summary>
        private static void WriteCommandToXml(XmlWriter sw, object[] commands, string key) {
            sw.WriteStartElement(key);
            for (int i = 0; i < commands.Length; i++) {
                if (commands[i] is LayoutDef.Row) {
                    KeyDef.WriteExetndKeyCommadToXml(sw, commands[i] as LayoutDef.Row);
                }
                else if (commands[i] is string) {
                    // Length counts rows too, so a string beside a row is wrapped in an exec
                    // element.
                    if (commands.Length > 1) {
                        sw.WriteElementString(s_keyExec, commands[i] as string);
                    }
                    else {
                        sw.WriteString(commands[i] as string);
                    }
                }
            }
            sw.WriteEndElement();
        }

        private static void WriteExetndKeyCommadToXml(XmlWriter sw, LayoutDef.Row keys) {
            sw.WriteStartElement(s_keyExtendKey);
            keys.SaveToXml(sw);
            sw.WriteEndElement();
        } 
    }
}

/*
 * Holds named sets of key colours, fonts, rounding and style, and merges them. Each
 * RenderParameters lists in _ownFields the styling fields that were set on it explicitly. Combine
 * fills only fields this instance lacks, while OverwriteFrom lets the master win, and both copy
 * only the master's own fields through FieldInfo handles gathered once by reflection.
 * RenderParamDictionary applies these merges across lists, pairing entries by base name or by
 * name, and DefaultRenderParamDictionary seeds the button, cbutton and sbutton sets from system
 * colours. FromXml and SaveToXml map element names to fields through s_xml2field.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Reflection;
using System.Xml;

using Jalvador.HMI.Support;
using XmlNodeReadResult = Jalvador.BaseLib.XmlNodeReadResult;

namespace Jalvador.HMI.Controls.Rendering {
	/// <summary>
	/// The wrapper classes make colour, int and style values reference types, so a field can be
	/// null; when fields are copied by reflection, the wrapper instances are shared, not cloned.
	/// </summary>
	public class PaintColor {
		public Color Color;
		public PaintColor(Color c) {
			this.Color = c;
		}
		public PaintColor(string s) {
			Serializers.TryParseColor(s, out this.Color);
		}
	}

	public class PaintInt {
		public int Value;
		public PaintInt(int value) {
			this.Value = value;
		}
	}

	public class PaintStyle {
		public RenderingStyle Value;
		public PaintStyle(RenderingStyle value) {
			this.Value = value;
		}
	}

	internal class RenderParamDictionary {

		public readonly List<RenderParameters> Params = new List<RenderParameters>(3);
		
		public RenderParamDictionary() {
		}

		/// <summary>
		/// Each entry goes through the RenderParameters copy constructor, so later merges on this
		/// dictionary replace fields on the copies and leave the source entries alone.
		/// </summary>
		public RenderParamDictionary(IEnumerable<RenderParameters> src) {
			if (src != null) {
				foreach (var val in src) {
					this.Add(new RenderParameters(val));
				}
			}
		}
		
		public void Add(RenderParameters rp) {
			this.Params.Add(rp);
		}
	
		/// <summary>
		/// For example, an entry {Name "myKey", BasedOn "button"} gets its unset fields from the
		/// master "button". Only the first matching entry is filled, and a master with no match is
		/// added by reference.
		/// </summary>
		public void Combine(RenderParamDictionary master) {
			if (master == null || master.Params.Count == 0) {
				return;
			}

			foreach (var mp in master.Params) {
                RenderParameters destination = null;
				foreach (var dp in this.Params) {
					// An entry with no BasedOn matches a master of its own name.
					if (mp.IsParentOf(dp)) {
						destination = dp;
						break;
					}
				}
                if (destination != null) {
					destination.Combine(mp);
				}
				else {
                    this.Add(mp);               
				}
            }
		}

		/// <summary>
		/// Pairs entries by Name alone, ignoring case and BasedOn; the master's own fields replace
		/// the matching entry's values.
		/// </summary>
		public void OverwriteFrom(RenderParamDictionary master) {
			if (master == null || master.Params.Count == 0) {
				return;
			}

			foreach (var mp in master.Params) {
                RenderParameters destination = null;
				foreach (var dp in this.Params) {
                    if (String.Compare(mp.Name, dp.Name, StringComparison.OrdinalIgnoreCase) == 0) {
						destination = dp;
						break;
					}
				}
				if (destination != null) {
					destination.OverwriteFrom(mp);
				}
				else {
                    this.Add(mp);
				}
			}
		}
	}

    internal class DefaultRenderParamDictionary : RenderParamDictionary {

        public RenderParameters Btn;
        public RenderParameters SBtn;
        public RenderParameters CBtn;

        /// <summary>
        /// Btn is built first because the other two derive their face colours from it and share its
        /// RoundingRadius and RenderingStyle instances.
        /// </summary>
        public DefaultRenderParamDictionary() : base() {
            this.Btn = new RenderParameters(
                "button",
				new PaintColor(SystemColors.ControlText),
				new PaintColor(SystemColors.Control),
				new PaintColor(SystemColors.ControlText),
				new PaintColor(SystemColors.Control),
				null,
				null,
				new PaintInt(0),
                new PaintStyle(RenderingStyle.Classic3D));
            this.Add(Btn);

            this.CBtn = new RenderParameters(
				"cbutton",
				new PaintColor(SystemColors.ControlText),
				new PaintColor(Utilities.GetDestinguishableColor(0.3f, 0.4f, Btn.BrushFace.Color)),
				new PaintColor(SystemColors.ControlText),
				new PaintColor(Utilities.GetDestinguishableColor(0.3f, 0.4f, Btn.BrushFace_d.Color)),
				"HMIInternal",
				"HMIInternal",
				Btn.RoundingRadius,
				Btn.RenderingStyle);
            this.Add(CBtn);
          
            this.SBtn = new RenderParameters(
				"sbutton",
				new PaintColor(SystemColors.ControlText),
				new PaintColor(Utilities.GetDestinguishableColor(0.15f, 0.4f, Btn.BrushFace.Color)),
				new PaintColor(SystemColors.ControlText),
				new PaintColor(Utilities.GetDestinguishableColor(0.15f, 0.4f, Btn.BrushFace_d.Color)),
				"HMIInternal",
				"HMIInternal",
				Btn.RoundingRadius,
				Btn.RenderingStyle);
            this.Add(SBtn);
        }
    }
    
    internal class RenderParameters {

        public const string s_keyRender             = "render";
        private const string s_keyBasedOn   		= "basedon";
        private const string s_keyName      		= "name";

		// Mandatory variables
		public string Name;

		// Optional variables
		public PaintColor BrushText;
        public PaintColor BrushText_d;
		public PaintColor BrushFace;
        public PaintColor BrushFace_d;

		public string Font;
        public string AltFont;

		public PaintStyle RenderingStyle;
		public PaintInt RoundingRadius;

		public string BasedOn;
        
        /// <summary>
        /// The eight styling fields that merges and string parsing can resolve; Name and BasedOn
        /// are left out, so merges never copy them.
        /// </summary>
        static private FieldInfo[] s_mergeFields;
		static private FieldInfo s_fBrushText;
		static private FieldInfo s_fBrushText_d;
		static private FieldInfo s_fBrushFace;
		static private FieldInfo s_fBrushFace_d;
		static private FieldInfo s_fFont;
		static private FieldInfo s_fAltFont;
		static private FieldInfo s_fRenderingStyle;
		static private FieldInfo s_fRoundingRadius;
		
		/// <summary>
		/// Element-name to field-name pairs, read forward by FromXml and in reverse by SaveToXml.
		/// </summary>
		static private KeyValuePair<string, string>[] s_xml2field;
		static RenderParameters() {
            s_xml2field = new KeyValuePair<string, string>[] {
                    new KeyValuePair<string, string>(s_keyName, "Name"),
                    new KeyValuePair<string, string>("text", "BrushText"),
                    new KeyValuePair<string, string>("face", "BrushFace"),
                    new KeyValuePair<string, string>("text_d", "BrushText_d"),
                    new KeyValuePair<string, string>("face_d", "BrushFace_d"),
                    new KeyValuePair<string, string>("font", "Font"),
                    new KeyValuePair<string, string>("altfont", "AltFont"),
                    new KeyValuePair<string, string>("style", "RenderingStyle"),
                    new KeyValuePair<string, string>("rounding", "RoundingRadius"),                    
                };
            // DeclaredOnly, Instance and Public select the public fields only, so the private
            // _ownFields is never a merge field; a misspelled name would yield a null entry.
            FieldInfo[] fis = typeof(RenderParameters).GetFields(
                BindingFlags.DeclaredOnly |
                BindingFlags.Instance |
                BindingFlags.Public
            );
            s_mergeFields = new FieldInfo[8];

			int c = 0;

            s_fBrushText = s_mergeFields[c++] = GetFieldByName(fis, "BrushText");
			s_fBrushText_d = s_mergeFields[c++] = GetFieldByName(fis, "BrushText_d");
			s_fBrushFace = s_mergeFields[c++] = GetFieldByName(fis, "BrushFace");
			s_fBrushFace_d = s_mergeFields[c++] = GetFieldByName(fis, "BrushFace_d");
			s_fFont = s_mergeFields[c++] = GetFieldByName(fis, "Font");
			s_fAltFont = s_mergeFields[c++] = GetFieldByName(fis, "AltFont");
			s_fRenderingStyle = s_mergeFields[c++] = GetFieldByName(fis, "RenderingStyle");
            s_fRoundingRadius = s_mergeFields[c++] = GetFieldByName(fis, "RoundingRadius");
        }
		
		/// <summary>
		/// Searches only the merge fields, so the string overload of AddOwnValue can set only
		/// styling fields.
		/// </summary>
		private static FieldInfo GetFieldByName(string fieldName) {
			return GetFieldByName(s_mergeFields, fieldName);
		}
		private static FieldInfo GetFieldByName(FieldInfo[] repository, string fieldName) {
			for (int i = 0; i < repository.Length; i++) {
				if (String.CompareOrdinal(repository[i].Name, fieldName) == 0) {
					return repository[i];
				}
			}
			return null;
		}

		/// <summary>
		/// Combines two RenderParameter objects where fields that are not defined in a given instance but are
		/// in the master are added to the current RenderParameters. BasedOn is not used in the process.
		/// </summary>
		/// <param name="master">Master renderparameters whose unspecificed fields are added to this.</param>
		public void Combine(RenderParameters master) {
			// A master with no own fields contributes nothing.
			if (master == null || master._ownFields == null) {
				return;
			}

			foreach (var fi in master._ownFields) {
				// Add the value only to fields that are not already defined.
				if (this._ownFields == null || !this._ownFields.Contains(fi)) {
					object val = fi.GetValue(master);
					AddOwnValue(fi, val);
				}
			}
		}

		/// <summary>
		/// Overwrites all unspecified fields and fields specified in this RenderParameters with values from 
		/// the supplied master RenderParameters that are defined there. 
		/// </summary>
		/// <param name="master">Master RenderParameters that overwrites fields specifield in this RenderParameters.</param>
		public void OverwriteFrom(RenderParameters master) {
			if (master == null || master._ownFields == null) {
				return;
			}

			foreach (var fi in master._ownFields) {
				// A field already owned is set directly, so it is not recorded twice in
				// _ownFields.
				if (this._ownFields != null && this._ownFields.Contains(fi)) {
					object val = fi.GetValue(master);
					fi.SetValue(this, val);
				}
				else {
					AddOwnValue(fi, fi.GetValue(master));
				}
			}
		}
     
        public RenderParameters() { 
        }

		/// <summary>
		/// A null argument leaves its field unset and out of _ownFields, so a later Combine can
		/// fill it.
		/// </summary>
		public RenderParameters(string name, PaintColor text, PaintColor face, PaintColor text_d, PaintColor face_d,
            string font, string altFont, PaintInt rounding, PaintStyle style) {
            
            this.Name = name;

			if (face != null) { 
				this.AddOwnValue(s_fBrushFace, face);
			}
			if (face_d != null) {
				this.AddOwnValue(s_fBrushFace_d, face_d);
			}
			if (text != null) {
				this.AddOwnValue(s_fBrushText, text);
			}
			if (text_d != null) {
				this.AddOwnValue(s_fBrushText_d, text_d);
			}
			if (font != null) {
				this.AddOwnValue(s_fFont, font);
			}
            if (altFont != null) {
                this.AddOwnValue(s_fAltFont, altFont);
            }
			if (rounding != null) {
				this.AddOwnValue(s_fRoundingRadius, rounding);
			}
			if (style != null) {			
				this.AddOwnValue(s_fRenderingStyle, style);
			}
        }
        
        /// <summary>
        /// OverwriteFrom on an empty instance takes all of the master's own fields; Name and
        /// BasedOn are copied separately because merges skip them. A null src gives an empty
        /// instance.
        /// </summary>
        public RenderParameters(RenderParameters src) {
			this.OverwriteFrom(src);
			if (src != null) {
				this.Name = src.Name;
				this.BasedOn = src.BasedOn;
			}
        }
		
		public bool IsParentOf(RenderParameters child) {
			// A child {Name "myKey", BasedOn "button"} has "button" as its parent; a child named
			// "button" with no BasedOn also has "button" as its parent.
			string parentName = child.BasedOn ?? child.Name;			
			return String.Compare(this.Name, parentName, StringComparison.OrdinalIgnoreCase) == 0;
		}
        
        /// <summary>
        /// Name and basedon come from attributes, and styling values from child elements matched to
        /// s_xml2field ignoring case.
        /// </summary>
        public static RenderParameters FromXml(IJalvadorXmlReader reader) {
            RenderParameters retVal = new RenderParameters();
            
			reader.ReadXmlNode(
				(n, v) => {
					switch (n) {
						case s_keyBasedOn:
							retVal.BasedOn = v;
							break;
						case s_keyName:
							retVal.Name = v;
							break;
						default:
							return XmlNodeReadResult.Unknown;
					}
					return XmlNodeReadResult.Parsed;
                },
				(r) => {
                    foreach (KeyValuePair<string,string> item in RenderParameters.s_xml2field) {
                    	if (String.Compare(item.Key, r.Name, StringComparison.OrdinalIgnoreCase) == 0) {
                    		retVal.AddOwnValue(item.Value, r.ReadString());
                    		return XmlNodeReadResult.Parsed;
                    	}
					}
					return XmlNodeReadResult.Unknown;
				},
				null
			);
            
			// An instance that has only name or basedon is also returned as null.
			if (retVal._ownFields == null) {
				// empty render parameters. 
				return null;
			}
			
			return retVal;
        }
        
        /// <summary>
        /// Parses the text by the field's type, for example "rounding" with "4" becomes
        /// PaintInt(4); an unknown field name does nothing.
        /// </summary>
        private void AddOwnValue(string fieldName, string value) {
			
			FieldInfo fi = GetFieldByName(fieldName);
			
			if (fi != null) {
				
				if (fi.FieldType == typeof(PaintColor)) {
					Color c;
					// A colour that fails to parse is logged and skipped, so the field stays
					// unset.
					if (!Serializers.TryParseColor(value, out c)) {
						TelteRix.WriteLine("Failed to parse color: {0}", value);
						return;	
					}
					AddOwnValue(fi, new PaintColor(c));
					return;
				}
				
				if (fi.FieldType == typeof(string)) {
					AddOwnValue(fi, value);
					return;
				}
				
				if (fi.FieldType == typeof(PaintStyle)) {
					// Enum.Parse ignores case and throws ArgumentException for an unknown style
					// name, and Int32.Parse below throws FormatException for non-numeric text.
					object retVal = Enum.Parse(typeof(RenderingStyle), value, true);
					AddOwnValue(fi, new PaintStyle((RenderingStyle)retVal));
					return;
				}
				
				if (fi.FieldType == typeof(PaintInt)) {
					int intValue = Int32.Parse(value);
					AddOwnValue(fi, new PaintInt(intValue));
					return;
				}
			}
        }
		
		/// <summary>
		/// Always appends; callers check Contains where a duplicate entry matters.
		/// </summary>
		private void AddOwnValue(FieldInfo f, object value) {
			f.SetValue(this, value);
			if (this._ownFields == null) {
				this._ownFields = new List<FieldInfo>();
			}
			this._ownFields.Add(f);
		}
		
		/// <summary>
		/// Stays null until the first value is set, and every method treats null as "no own
		/// values".
		/// </summary>
		private List<FieldInfo> _ownFields;
        
        public void SaveToXml(XmlWriter sw) {
            
			// Nothing is written without own fields, not even Name or BasedOn.
			if (_ownFields == null || _ownFields.Count == 0) {
				return;
			}
			
			sw.WriteStartElement(s_keyRender);
			
			if (!String.IsNullOrEmpty(this.Name)) {
				sw.WriteAttributeString(s_keyName, this.Name);
			}
			
			if (!String.IsNullOrEmpty(this.BasedOn)) {
				sw.WriteAttributeString(s_keyBasedOn, this.BasedOn);
			}
			
			foreach (var fi in this._ownFields) {
                // Finds the element name for this field by searching s_xml2field in reverse.
                foreach (KeyValuePair<string,string> item in RenderParameters.s_xml2field) {
                    if (String.Compare(item.Value, fi.Name, StringComparison.OrdinalIgnoreCase) == 0) {
                    	object val = fi.GetValue(this);
                    	Type fieldType = val.GetType();
						if (fieldType == typeof(PaintColor)) {
                        	sw.WriteElementString(item.Key, Serializers.SerializeColor(((PaintColor)val).Color));
						}
						else if (fieldType == typeof(Font)) {
							sw.WriteElementString(item.Key, Serializers.SerializeFont((Font)val));
						}
						else if (fieldType == typeof(PaintInt)) {
                        	sw.WriteElementString(item.Key, ((PaintInt)val).Value.ToString());
						}
						else if (fieldType == typeof(PaintStyle)) {
                        	// Writes the enum name, which FromXml parses back ignoring case.
                        	sw.WriteElementString(item.Key, ((PaintStyle)val).Value.ToString());
						}
						else {
                        	// String fields such as Font and AltFont land here and are written as
                        	// they are.
                        	sw.WriteElementString(item.Key, val.ToString());
						}
						break;
					}
				}
			}

			sw.WriteEndElement();
        }
	}
}

/*
 * Converts SharpDX vectors and matrices to and from invariant-culture text, and defines the
 * classes that XmlSerializer maps to a robot description: a list of geometry files plus a tree of
 * joint and assoc nodes. Vector and matrix fields are excluded from serialization and travel
 * through string proxy properties that call the two helpers. Because of this, values are always
 * written with '.' decimals, whatever the current culture.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Jalvador.Lib3D.Model.XML {
	
	public static class Vector3Helper {
		/// <summary>
		/// For example, (1, 2.5, -3) becomes "1 2.5 -3".
		/// </summary>
		public static string ToString(SharpDX.Vector3 v) {
			return string.Format(System.Globalization.NumberFormatInfo.InvariantInfo,
				"{0} {1} {2}", v.X, v.Y, v.Z);
		}
        public static SharpDX.Vector3 FromString(string sValue) {
			if (string.IsNullOrWhiteSpace (sValue))
				throw new System.ArgumentException(Jalvador.Lib3D.Properties.Localizable.StrNullOrEmptyStringProvided, "sValue");
			// Commas, spaces and tabs all separate values, so "1,2,3" and "1 2\t3" both parse.
			// Tokens after the third are ignored, and a non-numeric token makes float.Parse throw
			// FormatException.
			var tokens = sValue.Split (new char[] { ',', ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
			if (tokens.Length < 3)
				throw new System.ArgumentException(Jalvador.Lib3D.Properties.Localizable.Str3ValuesExpected, "sValue");
            return new SharpDX.Vector3(
				float.Parse (tokens [0], System.Globalization.NumberFormatInfo.InvariantInfo),
				float.Parse (tokens [1], System.Globalization.NumberFormatInfo.InvariantInfo),
				float.Parse (tokens [2], System.Globalization.NumberFormatInfo.InvariantInfo)
				);
		}

    }
	
	public static class MatrixHelper {
        /// <summary>
        /// Includes line breaks so that the multi-line text produced by ToString parses back.
        /// </summary>
        private static readonly char[] _separators = { ',', ' ', '\t', '\n', '\r' };

        /// <summary>
        /// Writes m[i, j] row by row, one row per line. Every value is followed by a space, so each
        /// line ends with one.
        /// </summary>
        public static string ToString(SharpDX.Matrix m) {
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < 4; i++) {
                for (int j = 0; j < 4; j++) {
                    if (j == 0 && i > 0)
                        sb.AppendLine();
                    sb.Append(m[i, j].ToString(System.Globalization.NumberFormatInfo.InvariantInfo));
                    sb.Append(' ');
                }
            }
            return sb.ToString();
        }
        public static SharpDX.Matrix FromString(string sValue) {
			if (string.IsNullOrWhiteSpace (sValue))
				throw new System.ArgumentException(Jalvador.Lib3D.Properties.Localizable.StrNullOrEmptyStringProvided, "sValue");
			// Token i * 4 + j fills row i, column j; for example, token 6 goes to row 1, column 2.
			// Tokens past the sixteenth are ignored.
			var tokens = sValue.Split (_separators, StringSplitOptions.RemoveEmptyEntries);
			if (tokens.Length < 16)
				throw new System.ArgumentException(Jalvador.Lib3D.Properties.Localizable.Str16ValuesExpected, "sValue");
            SharpDX.Matrix result = new SharpDX.Matrix();
            for (int i = 0; i < 4; i ++) {
                for (int j = 0; j < 4; j ++) {
                    result[i,j] = float.Parse (tokens [i * 4 + j], System.Globalization.NumberFormatInfo.InvariantInfo);
                }
            }
            return result;
		}

    }
	
	public class node {
        [System.Xml.Serialization.XmlAttribute]
		public string name;

        /// <summary>
        /// XmlSerializer omits the attribute when the value is true. When the attribute is absent
        /// on reading, the field keeps its initializer value of true.
        /// </summary>
        [System.Xml.Serialization.XmlAttribute]
        [System.ComponentModel.DefaultValue(true)]
        public bool visible = true;
    }

	public class geometry {
        [System.Xml.Serialization.XmlAttribute]
		public string file;

        [System.Xml.Serialization.XmlAttribute]
        public string prefix;

        [System.Xml.Serialization.XmlAttribute]
        public string suffix;

        [System.Xml.Serialization.XmlAttribute]
        public string hint;

        [System.Xml.Serialization.XmlIgnore]
        public SharpDX.Matrix? transform;

        [System.Xml.Serialization.XmlAttribute("transform")]
        public string transformString
        {
			get { return transform.HasValue ? MatrixHelper.ToString(transform.Value) : null; }
            // An empty or whitespace attribute reads as no transform instead of being rejected by
            // MatrixHelper.FromString.
            set { transform = string.IsNullOrWhiteSpace(value) ? (SharpDX.Matrix?)null : MatrixHelper.FromString(value); }
        }
	}
	
	public class assoc : node {}
	
	public class joint : node {
        [System.Xml.Serialization.XmlAttribute]
		public Joint.JointType type;

        /// <summary>
        /// Each child is written as an &lt;assoc&gt; or &lt;joint&gt; element according to its
        /// runtime type, and read back as that type.
        /// </summary>
        [System.Xml.Serialization.XmlElement("assoc", typeof(assoc))]
        [System.Xml.Serialization.XmlElement("joint", typeof(joint))]
        public List<node> children;

        [System.Xml.Serialization.XmlIgnore]
        public SharpDX.Vector3 pointBase;

        [System.Xml.Serialization.XmlIgnore]
        public SharpDX.Vector3 axisZ;

        [System.Xml.Serialization.XmlAttribute("pointBase")]
        public string pointBaseString
        {
            get { return Vector3Helper.ToString(pointBase); }
            set { pointBase = Vector3Helper.FromString(value); }
        }

        [System.Xml.Serialization.XmlAttribute("axisZ")]
        public string axisZString
        {
            get { return Vector3Helper.ToString(axisZ); }
            set { axisZ = Vector3Helper.FromString(value); }
        }

        [System.Xml.Serialization.XmlAttribute]
        public float move_base;

        [System.Xml.Serialization.XmlAttribute]
        public float move_min;

        [System.Xml.Serialization.XmlAttribute]
        public float move_max;
	}
	
	/// <summary>
	/// Root of the description. The node hierarchy sits inside a &lt;tree&gt; element whose items
	/// are &lt;joint&gt; or &lt;assoc&gt;.
	/// </summary>
	public class robo {
        public List<geometry> geometries;

        [System.Xml.Serialization.XmlArray("tree")]
        [System.Xml.Serialization.XmlArrayItem("joint", typeof(joint))]
        [System.Xml.Serialization.XmlArrayItem("assoc", typeof(assoc))]
		public List<node> children;
	}

}

/*
 * Holds a line number that raises a change notification only when the value actually differs, and
 * writes that number as a single XML attribute.
 */
using System.Xml;
using Jalvador.BaseLib;

namespace Jalvador.SharedLibrary
{
	public class CodeLineElement : NotifyPropertyChangedBaseEx
	{
        protected static string _keyLine = "Line";
        protected int _line;
		
		public virtual int Line
		{
            get { return _line; }
            set { if (value != _line) { _line = value; NotifyPropertyChanged("Line"); } }
		}

		public virtual void SaveAsXml(XmlWriter sw)
		{
            sw.WriteAttributeString(_keyLine, this.Line.ToString());
		}
	}
}

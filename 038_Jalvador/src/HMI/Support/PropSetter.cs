/*
 * Holds a property and a pending value, and later writes that value to a target by reflection. A
 * string value for a property of another type is parsed back through XmlTGDReader and
 * TGD.ReadValue, registered with the owner metadata via AddResolvable, then assigned; any other
 * value, including a string for a string property, is assigned unchanged.
 */
using System;
using System.IO;
using System.Reflection;

namespace Jalvador.HMI.Support
{
	class PropSetter
	{
		public object Value;
		private PropertyInfo _propInfo;

		public PropSetter(PropertyInfo propInfo, object val)
		{
			Value       = val;
			_propInfo = propInfo;
		}

		public void ApplyTo(object target, ComponentMetadata ownerContext)
		{
			object value;
			string svalue = Value as string;
			Type propType = _propInfo.PropertyType;
			if (svalue != null && propType != typeof(string)) {
				// we are rehydrating some complex types, convert them back from their TGD defined format
				using (StringReader sr = new StringReader(svalue)) {
					using (XmlTGDReader r = new XmlTGDReader(sr)) {
						value = TGD.ReadValue(r, _propInfo.PropertyType.FullName, _propInfo.Name, ownerContext);
						ownerContext.AddResolvable(value);
					}
				}
			} else {
				value = Value;
			}

			_propInfo.SetValue(target, value, null);
		}

		public override string ToString()
		{
			// A null value prints as "null".
			return String.Format("{0} {1}", _propInfo.Name, Value != null ? Value.ToString() : "null");
		}

		public string PropName {
			get { return _propInfo.Name; }
		}

		public PropertyInfo PropInfo {
			get { return _propInfo; }
		}
	}
}

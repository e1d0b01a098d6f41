/*
 * Extends the base user variable with the content host it belongs to and a styled flag that raises
 * a change notification only when its value actually changes. CloneFor builds a variable for
 * another host with the same name, type and value, plus copies of the binding and the action list.
 */
using System;
using System.Diagnostics;

using Jalvador.BaseLib;
using Jalvador.HMIComponents.Properties;
using Jalvador.TGDLib;


namespace Jalvador.HMIComponents.Editor
{
	[DebuggerDisplay("{Name}")]
	public class UserVariable : UserVariableBase
	{
		public UserVariable(ContentHost host, string name, System.Type type, object value) : base(name, type, value)
		{
			if (type == null)
			{
				throw new ArgumentException(Localizable.StrVariableTypeNotRecognizedOrNull);
			}

			Host = host;
		}

		public UserVariable(ContentHost host, string name, string typeName, object value) : this(host, name, TypeFromString(typeName), value) { }

		public ContentHost Host { get; private set; }

		public bool IsStyled
		{
			get { return _isStyled; }
			set { if (_isStyled != value) { _isStyled = value; NotifyPropertyChanged("IsStyled"); } }
		}
		private bool _isStyled;

		internal UserVariable CloneFor(ContentHost contentHost)
		{
			// IsStyled is not carried over, so the clone starts unstyled. Binding and action list
			// are cloned only when present.
			var clone = new UserVariable(contentHost, Name, Type, Value);
			if (_binding != null) clone._binding = _binding.Clone();
			if (ActionList != null) clone.ActionList = ActionList.Clone();
			return clone;
		}
	}
}

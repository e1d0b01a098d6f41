/*
 * Holds a named, typed user variable whose name, type, value, binding and value-changed action
 * list raise property-change notifications when replaced. Type names resolve to System.Type, to
 * short aliases for the four supported simple types, and to VariableType categories. NextPathNode
 * and WalkChildren share the node names "binding", "event" with selector "ValueChanged", and
 * "Value".
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;

using Jalvador.BaseLib;
using static Jalvador.CommunicationsLibrary.EDPROG;
using Jalvador.HMIComponents.Properties;
using Jalvador.TGDLib;

namespace Jalvador.HMIComponents.Editor
{
	[DebuggerDisplay("{Name}")]
	public class UserVariableBase : ValidatableNode, IBindingHolder, INamed
	{
		private string _name;
		protected System.Type _type;
		protected object _value;
		protected PropertyDataBinding _binding;

		public readonly MemberEvent ValueChangedEvent = new MemberEvent("ValueChanged");

		public UserVariableBase(string name, System.Type type, object value)
		{
			if (type == null)
			{
				throw new ArgumentException(Localizable.StrVariableTypeNotRecognizedOrNull);
			}

			_name = name;
			_value = value;
			_type = type;
		}

		public UserVariableBase(string name, string typeName, object value) : this(name, TypeFromString(typeName), value) { }

		/// <summary>
		/// Searches the assembly that defines int, then the one that defines Color. "System.Int32"
		/// resolves from the first and "System.Drawing.Color" from the second. Any other name
		/// yields null, which the constructor rejects.
		/// </summary>
		protected static System.Type TypeFromString(string typeName)
		{
			var r = typeof(int).Assembly.GetType(typeName);
			if (r != null) return r;

			r = typeof(System.Drawing.Color).Assembly.GetType(typeName);
			if (r != null) return r;

			return null;
		}

		// Variable names must begin with a letter or an underscore, then they can contain letters, digits, and underscores.
		public static bool HasNameInvalidCharacters(string name)
		{
			// A leading underscore also ends the first-character check, so "_1" passes while "1a"
			// fails at its first character. Char.IsLetter accepts any Unicode letter. An empty
			// name returns false.
			bool isFirst = true;
			foreach (char c in name)
			{
				if (c == '_')
				{
					isFirst = false;
				}
				else if (isFirst)
				{
					if (!Char.IsLetter(c)) return true;
					isFirst = false;
				}
				else
				{
					if (!Char.IsLetterOrDigit(c)) return true;
				}
				
			}
			return false;
		}

		public class SupportedTypeInfo
		{
			public SupportedTypeInfo(Type type, string typeAlias, object defaultValue)
			{
				Type = type;
				TypeAlias = typeAlias;
				DefaultValue = defaultValue;
			}

			public Type Type { get; private set; }
			public string TypeAlias { get; private set; }
			public object DefaultValue { get; private set; }
		}

		static List<SupportedTypeInfo> _supportedTypes = new List<SupportedTypeInfo>
		{
			new SupportedTypeInfo(typeof(int), "INTEGER", 0),
			new SupportedTypeInfo(typeof(double), "FLOAT", 0.0),
			new SupportedTypeInfo(typeof(string), "STRING", string.Empty),
			new SupportedTypeInfo(typeof(bool), "BOOLEAN", BoxedBool.False),
		};
		public static List<SupportedTypeInfo> SupportedTypes { get { return _supportedTypes; } }
		/// <summary>
		/// Matches on the type's full name: "System.Double" gives "FLOAT", and unmatched names come
		/// back unchanged.
		/// </summary>
		public static string GetSimpleTypeName(string typeName)
		{
			var found = _supportedTypes.FirstOrDefault(st => st.Type.FullName == typeName);
			return found != null ? found.TypeAlias : typeName;
		}

		#region IHolder
		public string Name { get { return _name; } set { if (value != _name) { _name = value; NotifyPropertyChanged("Name"); } } }
		public System.Type Type { get { return _type; } set { if (value != _type) { _type = value; NotifyPropertyChanged("Type"); } } }
		public static VariableType TypeToVariableType(System.Type type)
		{
			return TypeToVariableType(type == null ? null : type.FullName);
		}

		/// <summary>
		/// Any name not listed maps to HMI_Value, including int, double and bool. Only a null or
		/// empty name, such as a null Type passed to the overload above, maps to Numeric.
		/// </summary>
		public static VariableType TypeToVariableType(string typeName)
		{
			var ttype = VariableType.HMI_Value;
			if (String.IsNullOrEmpty(typeName)) ttype = VariableType.Numeric;
			else if (typeName == typeof(string).FullName) ttype = VariableType.String;
			else if (typeName == typeof(System.Drawing.Color).FullName) ttype = VariableType.HMI_Color;
			else if (typeName == typeof(System.Drawing.Image).FullName || typeName == typeof(System.Drawing.Bitmap).FullName) ttype = VariableType.HMI_Image;
			else if (typeName == typeof(System.Windows.Forms.Control).FullName) ttype = VariableType.HMI_Control;
			return ttype;
		}
		/// <summary>
		/// The values are compared as object references, so assigning a separately boxed equal
		/// number still counts as a change and raises a notification.
		/// </summary>
		public virtual object Value { get { return _value; } set { if (value != _value) { _value = value; NotifyPropertyChanged("Value"); } } }
		#endregion

		/// <summary>
		/// IsBound is announced as well because it is derived from _binding.
		/// </summary>
		public virtual PropertyDataBinding Binding { get { return _binding; } set { if ((object)_binding != (object)value) { _binding = value; NotifyPropertyChanged("Binding"); NotifyPropertyChanged("IsBound"); } } }
		public bool IsBound { get { return _binding != null; } }
		public bool IsBindable { get { return true; } }
		public PropertyDataBinding GetBindingCopy()
		{
			// With no binding, returns a new binding with ReadWrite for both mode arguments
			// instead of null.
			return _binding != null ? _binding.Clone() : new PropertyDataBinding(null, HMIBindingMode.ReadWrite, HMIBindingMode.ReadWrite, null, 0, null);
		}

		/// <summary>
		/// The list is stored on ValueChangedEvent, so replacing it here replaces the event's list.
		/// </summary>
		public virtual EventActionList ActionList
		{
			get { return ValueChangedEvent.ActionList; }
			set
			{
				if ((object)value != (object)ValueChangedEvent.ActionList)
				{
					ValueChangedEvent.ActionList = value;
					NotifyPropertyChanged("ActionList");
				}
			}
		}

		#region ValidatableNode implementation
		public override IEnumerable<string> PrivateValidationErrors { get { return null; } }

		// Unnamed User variables are not allowed...
		public override bool ValidateNodeData(IValidatorContext validator, string contextControlName, SearchPath location)
		{
			// ...but we'll leave that to the rest of the validation, e.g. in the HMIEditor.
			return true;
		}

		/// <summary>
		/// An "event" node with any other selector, or a Value that is not an IPathNode, yields
		/// null.
		/// </summary>
		public override IPathNode NextPathNode(SearchPath.Node node)
		{
			switch (node.NodeName)
			{
				case "binding":
					return Binding;

				case "event":
					if (node.Selector == "ValueChanged") return ValueChangedEvent;
					break;

				case "Value":
					return Value as IPathNode;
			}
			return null;
		}
		/// <summary>
		/// One path node is added on first use, relabelled before each handler call, and removed
		/// once at the end, so the caller's path is left as it was. A Stop result skips the
		/// remaining children and is returned.
		/// </summary>
		public override TraverseResult WalkChildren(NodeWalkerDelegate handler, SearchPath location)
		{
			var result = TraverseResult.Continue;
			SearchPath.Node localNode = null;

			if (Binding != null)
			{
				if (localNode == null) localNode = location.SafeAdd();
				localNode.SafeSet("binding");
				result = handler(Binding, location);
			}

			if (result != TraverseResult.Stop && ActionList != null)
			{
				if (localNode == null) localNode = location.SafeAdd();
				localNode.SafeSet("event", ValueChangedEvent.Name);
				result = handler(ValueChangedEvent, location);
			}

			if (result != TraverseResult.Stop && Value is IValueHost)
			{
				if (localNode == null) localNode = location.SafeAdd();
				localNode.SafeSet("Value");
				result = handler(Value, location);
			}

			if (localNode != null) location.SafeRemoveLast();
			return result;
		}

		#endregion
	}
}

using System;
using System.ComponentModel;
using System.Windows;
using Jalvador.BaseLib;

namespace Jalvador.PlugIns.OscilloscopeTool {
	/// <summary>Encapsulates a description of ValueWithNameFromIOLine or ValueWithNameFromAxis</summary>
	public interface IValueAndName : IDisposable {
		int Value { get; }
		string Name { get; set; }
		string Description { get; }
	}

	//============================================================================
	/// <summary>Holds a value together with a display name and a description</summary>
	class ValueWithNameBase : NotifyPropertyChangedBase, IValueAndName, IDisposable {
		int _value;
		string _name;
		string _description;
		//--------------------------------------------------------------------
		/// <summary>Value - also available as part of control group tag member</summary>
		public int Value {
			get { return _value; }
			set {
				if (_value != value) {
					_value = value;
					NotifyPropertyChanged(nameof(Value));
				}
			}
		}

		//................................................................
		/// <summary>Name of the button - also available as part of control group tag member</summary>
		public string Name {
			get { return _name; }
			set {
				if (_name != value) {
					_name = value;
					NotifyPropertyChanged(nameof(Name));
				}
			}
		}

		//................................................................
		/// <summary>Description of traces - e.g. axis type</summary>
		public string Description {
			get { return _description; }
			set {
				if (_description != value) {
					_description = value;
					NotifyPropertyChanged(nameof(Description));
				}
			}
		}

		//========================================================================
		// Constructor - perform all initialisation here
		public ValueWithNameBase(int value, string name = null, string description = null) {
			// Fields are set directly so construction raises no notifications.
			_value = value;
			// A null, empty or whitespace name falls back to the value as text, e.g. 5 gives "5".
			_name = string.IsNullOrWhiteSpace(name) ? value.ToString() : name;
			_description = description;
		}

		//========================================================================
		public virtual void Dispose() {
		}
	}
}

/*
 * Holds one program entry of a ProgramExecutionOrder: a name and an enabled flag, stored as two
 * XML attributes and draggable as a move. Changing IsEnabled reports the new value to the owner,
 * which raises its ProgramEnabled event; the constructor sets the flag without doing so.
 */
using System;
using System.Windows;
using System.Xml.Linq;
using Jalvador.BaseLib;
using Jalvador.SharedLibrary;

namespace Jalvador.PlugIns.IEC61131_3.Models.TaskManagement
{
	public class ProgramInTask : NotifyPropertyChangedBase, IXmlSerializable, IDisposable, IDragDropSource
	{
		public ProgramInTask(string name, bool enabled, ProgramExecutionOrder owner)
		{
			this._name = name;
			_isEnabled = enabled;
			this._owner = owner;
		}

		#region IDisposable Member
		/// <summary>
		/// Only detaches the entry from its owner; the owning list disposes entries before dropping
		/// them.
		/// </summary>
		public void Dispose()
		{
			if (_owner != null)
			{
				_owner = null;
			}
		}
		#endregion

		#region Properties

		public string Name
		{
			get
			{
				return _name;
			}
			set
			{
				if (_name != value)
				{
					_name = value;
					NotifyPropertyChanged("Name");
				}
			}
		}

		public bool IsEnabled
		{
			get
			{
				return _isEnabled;
			}
			set
			{
				if (_isEnabled != value)
				{
					_isEnabled = value;
					NotifyPropertyChanged("IsEnabled");

					_owner.RaiseProgramEnabled(this.Name, this.IsEnabled);
				}
			}
		}

		
		#endregion

		private const string s_keyName = "name";
		private const string s_keyEnabled = "enabled";

		private string _name;
		private bool _isEnabled;

		private ProgramExecutionOrder _owner;

		#region IXmlSerializable Member
		public void FromXml(XElement element)
		{
			// Missing attributes give an empty name and a disabled entry.
			this.Name = element.GetAttributeValueOrDefault<string>(s_keyName, string.Empty);
			this.IsEnabled = element.GetAttributeValueOrDefault<bool>(s_keyEnabled, false);
		}

		public XElement ToXml(string elementName)
		{
			return new XElement(elementName,
								new XAttribute(s_keyName, Name),
								new XAttribute(s_keyEnabled, IsEnabled));
		}
		#endregion

		#region IDragDropSource Members
		/// <summary>
		/// Wraps this entry in a DataObject keyed by its type and starts a WPF drag that allows
		/// only Move.
		/// </summary>
		public void DoDragDrop(DependencyObject source)
		{
			DataObject dataObj = new DataObject();
			DragDropEffects effects = DragDropEffects.Move;
			dataObj.SetData(typeof (ProgramInTask), this);
			DragDrop.DoDragDrop(source, dataObj, effects);
		}
		#endregion
	}
}

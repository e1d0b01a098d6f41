namespace Jalvador.PlugIns.IEC61131_3.Views.Ladder
{
	using System;
	using Jalvador.BaseLib;
	using Jalvador.CommunicationsLibrary;
	using Jalvador.PlugIns.IEC61131_3.Models;
	using Jalvador.PlugIns.IEC61131_3.Services;
	using Jalvador.SharedLibrary;

	/// <summary>
	/// Class container for a IO cell state value.
	/// </summary>
	internal class CellStateValueProvider : NotifyPropertyChangedBase, IK5RuntimeObject
	{
		#region Member Attributes

		// subscriber count
		private int _subscribeCounter;

		// the online communication manager
		private OnlineManager _manager;

		// the formatted state value
		private string _value = string.Empty;

		// the parent POU
		private string _parent = string.Empty;

		#endregion

		#region ctor

		/// <summary>
		/// Initializes a new instance of the <see cref="CellStateValueProvider" /> class.
		/// </summary>
		/// <param name="path">The path.</param>
		/// <param name="parent">The parent program.</param>
		/// <param name="manager">The manager.</param>
		public CellStateValueProvider(string path, string parent, OnlineManager manager)
		{
			this.VariablePath = path;
			this._parent = parent;
			this._manager = manager;
		}

		#endregion


		#region Methods

		#region ILD2RuntimeObject

		/// <inheritdoc/>
		public string VariablePath { get; private set; }

		/// <inheritdoc/>
		public Type Type
		{
			get { return typeof(string); }
		}

		/// <inheritdoc/>
		public string VariableType
		{
			get { return "STRING"; }
		}

		/// <inheritdoc/>
		public string RuntimeValue
		{
			get { return this._value; }
		}

		/// <inheritdoc/>
		public bool HasRuntimeValue
		{
			get { return true; }
		}

		/// <inheritdoc/>
		public bool IsRuntimeValueValid
		{
			get { return !string.IsNullOrEmpty(this._value); }
		}

		/// <inheritdoc/>
		public string SourceString(ICommunicationsContext context)
		{
			return null;
		}

		/// <inheritdoc/>
		public uint OnlineID { get; set; }

		/// <inheritdoc/>
		public bool IsArray => false;

		#endregion

		#region Methods

		/// <inheritdoc/>
		public event EventHandler RuntimeValueChanged;

		#endregion

		#region IK5RuntimeObject

		///<inheritdoc />
		/// <remarks>cell states cannot be forced</remarks>
		public bool CanForceRuntimeValue(string value, IECContainer project)
		{
			return false;
		}

		///<inheritdoc />
		/// <remarks>cell states cannot be forced</remarks>
		public void ForceRuntimeValue(string value, IECContainer project)
		{
		}

		///<inheritdoc />
		public void NotifyRuntimeValueChanged()
		{
			NotifyPropertyChanged("RuntimeValue");
			if (RuntimeValueChanged != null)
			{
				RuntimeValueChanged(this, EventArgs.Empty);
			}
		}

		#endregion

		#region IRefCountedObject

		///<inheritdoc />
		public void AddRef()
		{
		}

		///<inheritdoc />
		public void Dispose()
		{
		}

		///<inheritdoc />
		public void RemoveRef()
		{
		}

		#endregion

		#region IK3RuntimeObject

		///<inheritdoc />
		public void Subscribe(ICommunicationsContext context)
		{
			// Reference counted, so only the first subscriber registers with the online manager
			// and later ones just count.
			_subscribeCounter++;
			if (_subscribeCounter == 1)
			{
				// we are now subscribed, register with the communication manager
				this.OnlineID = this._manager.SubscribeFor(this, this._parent);
			}
		}

		///<inheritdoc />
		public void Unsubscribe()
		{
			// Extra unsubscribe calls are ignored, so the counter never goes negative.
			if (_subscribeCounter > 0)
			{
				_subscribeCounter--;

				if (_subscribeCounter == 0)
				{
					// we are now unsubscribed, update communication manager 
					this._manager.UnsubscribeFor(this);
					// An OnlineID of 0 marks the cell as not registered, and UpdateRuntimeValue
					// then does nothing.
					this.OnlineID = 0;
				}
			}
		}

		///<inheritdoc />
		public string GetVariablePath(string instanceName)
		{
			return this.VariablePath;
		}


		/// <inheritdoc/>
		public bool UpdateRuntimeValue(ICommunicationsContext context, bool force, string instance)
		{
			// Returns false until the cell is subscribed and has a nonzero online id.
			if (_subscribeCounter == 0 || this.OnlineID == 0)
			{
				return false;
			}

			string tempVal = this._manager.GetStringValue(this.VariablePath, this.Type, this._parent);
			// Listeners are notified only when the formatted string actually changes, which avoids
			// redundant UI refreshes on every poll.
			if (tempVal != this._value)
			{
				this._value = tempVal;
				this.NotifyRuntimeValueChanged();
			}

			return true;
		}

		#endregion

		#endregion
	}
}

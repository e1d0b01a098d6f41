/*
 * Tracks the live value of one array element whose indices come from other values at runtime.
 * _variablePath is a composite format template; each update evaluates the index providers, formats
 * them as whole numbers and fills the template. When the resulting path differs from the current
 * VariablePath, the online-manager subscription moves to the new path before the string value is
 * read. Subscribe and Unsubscribe keep a count, and the last Unsubscribe drops the online
 * subscription.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Jalvador.SharedLibrary;
using Jalvador.BaseLib;

namespace Jalvador.PlugIns.IEC61131_3.Models
{
	internal class ArrayRuntimeValueProvider : IK5RuntimeObject
	{
		OnlineManager _onlineManager;
		/// <summary>
		/// An empty string means no value has been read yet, so the getter returns the localized
		/// not-available text instead.
		/// </summary>
		string _runtimeValue = String.Empty;

		/// <summary>
		/// Number of Subscribe calls not yet matched by Unsubscribe; updates only run while it is
		/// above zero, unless forced.
		/// </summary>
		int _subscribeCount;

		IEnumerable<ArrayIndexProvider> _arrayIndeces;
		/// <summary>
		/// Format template with placeholders such as {0} and {1}, one for each index provider, in
		/// order.
		/// </summary>
		string _variablePath;

		public ArrayRuntimeValueProvider(OnlineManager onlineManager, string path, IEnumerable<ArrayIndexProvider> arrayIndeces, string parent, string variableType, Type type)
		{
			_onlineManager = onlineManager;
			_arrayIndeces = arrayIndeces;
			_variablePath = path;
			VariableType = variableType;
			Type = type;
			Parent = parent;
		}

		public string Parent { get; private set; }
		
		public string VariablePath { get; private set; }

		public Type Type { get; private set; }

		public string VariableType { get; private set; }

		public string RuntimeValue
		{
			get
			{
				if (!string.IsNullOrEmpty(_runtimeValue))
				{
					return _runtimeValue;
				}
				else
				{
					return SharedLibrary.Properties.Localizable.StrNA;
				}
			}
			private set
			{
				_runtimeValue = value;
				NotifyRuntimeValueChanged();
			}
		}

		public bool HasRuntimeValue
		{
			get { return true; }
		}

		public bool IsRuntimeValueValid
		{
			get { return !string.IsNullOrEmpty(_runtimeValue); }
		}

		public string SourceString(Jalvador.CommunicationsLibrary.ICommunicationsContext context)
		{
			return null;
		}

		public uint OnlineID { get; set; }

		public bool IsArray
		{
			get { return false; }
		}

		public bool CanForceRuntimeValue(string value, IECContainer project)
		{
			return false;
		}

		public string GetVariablePath(string instanceName)
		{
			return this.VariablePath;
		}

		/// <summary>
		/// Both reference-counting calls do nothing; the subscription count alone decides when the
		/// online subscription ends.
		/// </summary>
		void IRefCountedObject.AddRef()
		{ }

		void IRefCountedObject.RemoveRef()
		{ }

		public void Dispose()
		{
			_onlineManager = null;
			_arrayIndeces = null;
			_variablePath = null;
			VariableType = null;
			Type = null;
			VariablePath = null;
			// Goes through the private setter, so RuntimeValueChanged still fires during disposal.
			RuntimeValue = null;
			Parent = null;
		}

		public void ForceRuntimeValue(string value, IECContainer project)
		{
			throw new NotSupportedException();
		}

		public void Subscribe(Jalvador.CommunicationsLibrary.ICommunicationsContext context)
		{
			++_subscribeCount;
		}

		public void Unsubscribe()
		{
			if (_subscribeCount > 0)
			{
				--_subscribeCount;
				if (_subscribeCount == 0)
				{
					this._onlineManager.UnsubscribeFor(this);
					// Clearing the path means the next update always sees a changed path and
					// subscribes again.
					this.VariablePath = string.Empty;
				}
			}
		}

		public bool UpdateRuntimeValue(Jalvador.CommunicationsLibrary.ICommunicationsContext context, bool force, string variableInstanceName)
		{
			// The non-short-circuit '|' lets a forced update run with no subscribers. The return
			// value reports whether subscribers remain, not whether a value was read.
			if (_subscribeCount > 0 | force)
			{
				try
				{
					// Index values 3.0 and 1.0 give "3" and "1", so "A[{0},{1}]" becomes "A[3,1]".
					// A value that is not a double makes .Value throw, and the catch returns
					// false.
					string[] indeces =
					   _arrayIndeces.Select(ai => (ai.ProvideValue().Value as double?).Value.ToString("F0")).ToArray();

					string path = string.Format(_variablePath, indeces);
					if (path != VariablePath)
					{
						// A nonzero OnlineID marks an existing subscription, which must be
						// released before subscribing to the new path.
						if (this.OnlineID != 0)
						{
							_onlineManager.UnsubscribeFor(this);
						}
						this.VariablePath = path;
						_onlineManager.SubscribeFor(this, Parent);
					}
					this.RuntimeValue = _onlineManager.GetStringValue(this.VariablePath, this.Type, Parent);
				}
				catch (Exception)
				{
					return false;
				}
			}
			return _subscribeCount > 0;
		}

		public event EventHandler RuntimeValueChanged;

		public void NotifyRuntimeValueChanged()
		{
			if (RuntimeValueChanged != null)
			{
				RuntimeValueChanged(this, new EventArgs());
			}
		}
	}
}

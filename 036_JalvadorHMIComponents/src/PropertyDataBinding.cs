using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;

using Jalvador.BaseLib;
using Jalvador.TGDLib;
using Jalvador.HMIComponents.Properties;

namespace Jalvador.HMIComponents
{
	/// <summary>
	/// Implements the abstract PropertyData contribution for controls.
	/// </summary>
    public class PropertyDataBinding : ValidatableNode, INameChangeDependant
    {
        /// <summary>
        /// Gets or sets the <see cref="MCSourceBase"/> object.
        /// </summary>
        public MCSourceBase MCSource
        {
			get
			{
				return _mcSource;
			}
			set
			{
				if (_mcSource == value)
					return;

				// Detach from the previous source so its changes no longer reach this binding.
				if (_mcSource != null)
				{
					_mcSource.PropertyChanged -= mcSource_PropertyChanged;
				}
				_mcSource = value;
				NotifyPropertyChanged(nameof(MCSource));
				// Mode depends on the source's IsEditable, so it is announced again with the new
				// source.
				NotifyPropertyChanged(nameof(Mode));

				if (_mcSource != null)
				{
					// Ensure that connection is established just once.
					_mcSource.PropertyChanged -= mcSource_PropertyChanged;
					_mcSource.PropertyChanged += mcSource_PropertyChanged;
				}
				FireValidationEvent();
			}
        }

		private void mcSource_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			// If IsEditable property changes must ensure vamode is limited.
			if (e.PropertyName == nameof(MCSourceBase.IsEditable))
				NotifyPropertyChanged(nameof(Mode));

			MCSourcePropertyChanged?.Invoke(this, e);

			if (e.PropertyName != nameof(MCSourceBase.IsValid)) // The 'IsValid'-Event does not invalidate the value per se
				FireValidationEvent();
		}

		/// <summary>
		/// Is fired, when a property of the MCSource has changed.
		/// </summary>
		public event PropertyChangedEventHandler MCSourcePropertyChanged;

		/// <summary>
		/// The Mode for this data binding.
		/// </summary>
		public virtual HMIBindingMode Mode
		{
			// Effective mode: ReadOnly while the source is missing or not editable, then capped by
			// AllowedMode. The stored _mode is kept for when the source becomes editable.
			get { return LimitMode(_mcSource?.IsEditable == true ? _mode : HMIBindingMode.ReadOnly, AllowedMode); }
			set
			{
				if (_mode != value)
				{
					_mode = value;
					NotifyPropertyChanged(nameof(Mode));
				}
			}
		}

		/// <summary>
		/// True if the assigned value for Mode hat passed validation.
		/// </summary>
		public bool HasValidMode
		{
			get { return _hasValidMode; }
			set
			{
				if (_hasValidMode != value)
				{
					_hasValidMode = value;
					NotifyPropertyChanged(nameof(HasValidMode));
				}
			}
		}

		/// <summary>
		/// The Mode allowed for this databinding.
		/// </summary>
		public virtual HMIBindingMode AllowedMode
		{
			get { return _allowedMode; }
			set
			{
				if (_allowedMode != value)
				{
					_allowedMode = value;
					NotifyPropertyChanged(nameof(AllowedMode));
					NotifyPropertyChanged(nameof(Mode));
				}
			}
		}

        /// <summary>
        /// Gets or sets the refresh time in milliseconds.
        /// </summary>
        public int RefreshTime
        {
			get
			{
				return _refreshTime;
			}
			set
			{
				if (_refreshTime != value)
				{
					_refreshTime = value;
					NotifyPropertyChanged(nameof(RefreshTime));
					FireValidationEvent();
				}
			}
        }

		/// <summary>
		/// True if the assigned value for RefreshTime has passed validation.
		/// </summary>
		public bool HasValidRefreshTime
		{
			get { return _hasValidRefreshTime; }
			set
			{
				if(_hasValidRefreshTime != value)
				{
					_hasValidRefreshTime = value;
					NotifyPropertyChanged(nameof(HasValidRefreshTime));
				}
			}
		}

		/// <summary>
		/// Gets or sets the continuous write event name.
		/// </summary>
		public string WriteEvent
		{
			get { return _writeEvent; }
			set
			{
				if (_writeEvent != value)
				{
					_writeEvent = value;
					NotifyPropertyChanged(nameof(WriteEvent));
					FireValidationEvent();
				}
			}
		}

		/// <summary>
		/// True if the assigned value for WriteEvent has passed validation.
		/// </summary>
		public bool HasValidWriteEvent
		{
			get { return _hasValidWriteEvent; }
			set
			{
				if (_hasValidWriteEvent != value)
				{
					_hasValidWriteEvent = value;
					NotifyPropertyChanged(nameof(HasValidWriteEvent));
				}
			}
		}

		/// <summary>
		/// Gets or sets the trailing comment-string.
		/// </summary>
		public string Comment
		{
			get
			{
				return _comment;
			}
			set
			{
				if (_comment != value)
				{
					_comment = value;
					NotifyPropertyChanged(nameof(Comment));
				}
			}
		}

		/// <summary>
		/// Returns the 'limited' mode respecting the binding limitations.
		/// </summary>
		public static HMIBindingMode LimitMode(HMIBindingMode mode, HMIBindingMode limit)
        {
			// Relies on the enum order, with ReadOnly below ReadWrite: ReadWrite limited
			// to ReadOnly gives ReadOnly.
			return mode <= limit ? mode : limit;
        }

		//========================================================= internal stuff
		private MCSourceBase _mcSource;

		protected HMIBindingMode _mode;
		private bool _hasValidMode;	// Whether the assigned Mode is valid or not.
		private HMIBindingMode _allowedMode; // Which modes are allowed?

		private int _refreshTime; // ms
		private bool _hasValidRefreshTime;	// Whether the assigned RefreshTime has passed validation or not.

		private string _writeEvent = "LostFocus";
		private bool _hasValidWriteEvent;	// Whether the assigned WriteEvent has passed validation or not.

		private string _comment;	// A Comment to be attached to ON STATEMENTs
		
		public PropertyDataBinding(MCSourceBase mcSource, HMIBindingMode mode, HMIBindingMode allowedMode, string writeEvent, int refreshTime, string comment = null)
        {
			// The field is set before MCSource and Mode, so the first Mode notifications already
			// see the limit.
			_allowedMode = allowedMode;
			MCSource = mcSource;
			Mode = mode;
			WriteEvent = writeEvent;
			RefreshTime = refreshTime;
			Comment = comment;
		}

		/// <summary>
		/// src.Mode is the effective, limited mode, so the copy stores that as its own raw mode.
		/// </summary>
		public PropertyDataBinding(PropertyDataBinding src) :	// deep copy constructor.
									this(src.MCSource?.Clone(), src.Mode, src.AllowedMode, src.WriteEvent, src.RefreshTime, src.Comment) 
		{ 
		}

		#region ValidatableNode implementation
		public override bool ValidateNodeData(IValidatorContext validator, string contextControlName, SearchPath location)
		{
			bool valid = true;

			if (_mcSource != null)
				valid &= _mcSource.ValidateAgainst(validator, contextControlName, location);

			if (contextControlName != null)
			{
				// The write event has to exist on the control only for ReadWrite bindings with
				// a non-empty event name.
				HasValidWriteEvent = contextControlName != null && (Mode != HMIBindingMode.ReadWrite || String.IsNullOrEmpty(WriteEvent) || validator.HasControlEvent(contextControlName, WriteEvent, _error));
			}
			else
			{
				HasValidWriteEvent = true;
			}

			HasValidRefreshTime = validator.MC.IsRefreshTimeValid(RefreshTime);
			if (!HasValidRefreshTime)
			{
				AddError(String.Format(Localizable.StrWrongRefreshTimeX, RefreshTime));
				valid = false;
			}

			// Mode is checked against the source's editability only, not against AllowedMode.
			HasValidMode = Mode <= (MCSource == null || MCSource.IsEditable ? HMIBindingMode.ReadWrite : HMIBindingMode.ReadOnly);
			if (!HasValidMode)
			{
				AddError(String.Format(Localizable.StrWrongModeX, Mode));
				valid = false;
			}

			// A missing source makes the node invalid. The write event counts only when the mode
			// is not ReadOnly.
			return valid && HasValidRefreshTime && (Mode == HMIBindingMode.ReadOnly || HasValidWriteEvent) && _mcSource?.IsValid == true;
		}

		/// <summary>
		/// Source errors follow the node's own errors; either list is used alone when the other is
		/// null.
		/// </summary>
		public override IEnumerable<string> PrivateValidationErrors => _mcSource?.PrivateValidationErrors == null ? base.PrivateValidationErrors : (base.PrivateValidationErrors?.Concat(_mcSource.PrivateValidationErrors) ?? _mcSource.PrivateValidationErrors);
		#endregion

		// Fix PropertyDataBinding instance after cloning. This is actually a workaround for the dotnet Clone issue. 
		// Clone() directly called on PropertyDataBinding instance does not copy the PropertyChanged event handlers. 
		// The next function explicitely removes all PropertyChanged event handlers greww upt to this point.
		public PropertyDataBinding Clone()
		{
			// The memberwise copy still shares the source and the copied MCSourcePropertyChanged
			// subscribers, which are dropped here.
			PropertyDataBinding pdb = MemberwiseCloneNoEvents() as PropertyDataBinding;
			// The setter finds the shared source and detaches from it, which does nothing because
			// this copy was never attached. It then subscribes to the new copy, so the original
			// source keeps notifying only the original binding. With no source the setter returns
			// early.
			pdb.MCSource = _mcSource?.Clone();

			return pdb;
		}

		protected override object MemberwiseCloneNoEvents()
		{
			PropertyDataBinding t = base.MemberwiseCloneNoEvents() as PropertyDataBinding;
			t.RemoveAllMCSourcePropertyChangedHandlers();

			return t;
		}

		private void RemoveAllMCSourcePropertyChangedHandlers()
		{
			PropertyChangedEventHandler handler = MCSourcePropertyChanged;
			if (handler != null)
			{
				foreach (Delegate d in handler.GetInvocationList())
				{
					// Removes a delegate to preserve to event.
					MCSourcePropertyChanged -= (PropertyChangedEventHandler)d;
				}
			}
		}

        /// <summary>
        /// Workaround to let PropertyDataBinding - which is do derivative of ValidatableNode - give up its children.
        /// </summary>
		public override IPathNode NextPathNode(SearchPath.Node node)
		{
			// No child node is exposed, so tree walks never reach the source through this binding.
			return null;
		}
		public override TraverseResult WalkChildren(NodeWalkerDelegate handler, SearchPath location)
		{
			return TraverseResult.Continue;
		}

		//==============================================================================================
		public virtual bool ApplyControlNameChange(string oldName, string newName)
		{
			bool changed = false;

			// INameChangeDependant
			if (MCSource is INameChangeDependant controlDependent)
			{
				changed |= controlDependent.ApplyControlNameChange(oldName, newName);
			}

			return changed;
		}

		public string ToScript()
		{
			if (MCSource == null)
				return null;
			string statement = MCSource.ToExecRead();

			// if no comment starter is present yet, add comment
			if (Utilities.GetCommentStart(statement, 0) < 0)
				return statement + Comment;

			// If there is a comment present already, just return the statement
			return statement;
		}
	}
}

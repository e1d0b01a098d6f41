using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace Jalvador.SharedLibrary
{
	/// <summary>
	/// View model for one module in the diagram; it builds and owns view models for the module's
	/// children and forwards their ModelChanged events upward.
	/// </summary>
	public abstract class DiagramModuleViewModel<TDiagramModuleView>
		: ViewModelWithPeriodicUpdate<TDiagramModuleView>, IDiagramModuleViewModel
		where TDiagramModuleView : FrameworkElement, IDiagramModuleView, new()
	{
		private IDiagramViewModel _diagramViewModel;
		private IModuleControl _module;
		private IEnumerable<IDiagramModuleViewModel> _children;
		private Point _topologyPosition = new Point(0, 0);

		/// <summary>
		/// Constructor.
		/// </summary>
		public DiagramModuleViewModel(IDiagramViewModel diagramViewModel, IModuleControl module, Func<TDiagramModuleView> moduleViewCreator)
				: base(moduleViewCreator)
		{
			if (diagramViewModel == null) throw new ArgumentNullException("diagramViewModel");
			if (module == null) throw new ArgumentNullException("module");

			_diagramViewModel = diagramViewModel;

			Module = module;

			// Redundant after the Module setter, which already calls UpdateChildren; harmless
			// because Children ignores an identical reference, but each call builds a new array,
			// so children are rebuilt twice.
			UpdateChildren();
		}

		/// <summary>
		/// Dispose all resources.
		/// </summary>
		protected override void DisposeCore()
		{
			base.DisposeCore();

			var module = Module;
			// Unsubscribe before clearing so the module no longer keeps this disposed view model
			// alive through its event.
			if (module != null) module.PropertyChanged -= OnModule_PropertyChanged;
			Module = null;

			// Setting null disposes the child view models created here and detaches their
			// ModelChanged handlers.
			Children = null;
		}

		private void OnModule_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			// Raise PropertyChanged for the bindings to IsSelected to work.
			if (e.PropertyName == "IsSelected") NotifyPropertyChanged(e.PropertyName);

			// When Children change, create new view models.
			if (e.PropertyName == "Children")
			{
				// Create the ViewModels for the children.
				UpdateChildren();

				// Raise ModelChanged, so the dictionary can be updated.
				RaiseModelChanged();
			}
		}

		private void OnChildModelModelChanged(object sender, EventArgs e)
		{
			// Bubbles a change anywhere in the subtree up to this level, so one listener at the
			// root sees every change.
			RaiseModelChanged();
		}

		private void UpdateChildren()
		{
			var module = Module;
			var children = module == null ? null : module.Children;
			Children = children == null
				? null
				: children.Select(ch => ch.CreateDiagramViewModel(_diagramViewModel)).ToArray();
		}

		/// <summary>
		/// Gets the source module.
		/// </summary>
		public IModuleControl Module
		{
			get { return _module; }
			private set
			{
				if (_module != value)
				{
					if (_module != null) _module.PropertyChanged -= OnModule_PropertyChanged;
					_module = value;
					if (_module != null)
					{
						// Removing first keeps the handler attached only once, even if it was
						// already subscribed.
						_module.PropertyChanged -= OnModule_PropertyChanged;
						_module.PropertyChanged += OnModule_PropertyChanged;
					}
					NotifyPropertyChanged("Module");
					NotifyPropertyChanged("IsSelected");

					// Create the ViewModels for the children.
					UpdateChildren();
				}
			}
		}

		/// <summary>
		/// Gets the child modules.
		/// </summary>
		public IEnumerable<IDiagramModuleViewModel> Children
		{
			get { return _children; }
			set
			{
				// Reference comparison only: assigning the same collection does nothing, while a
				// new collection with equal items disposes and replaces the old view models.
				if (_children != value)
				{
					if (_children != null)
						foreach (var m in _children)
						{
							// Detach before disposing so a disposed child cannot raise into this
							// view model.
							m.ModelChanged -= OnChildModelModelChanged;

							// NOTE: We don't own the children, but we created the ViewModels, so we have to dispose them.
							m.Dispose();
						}
					_children = value;
					if (_children != null)
						foreach (var m in _children)
						{
							m.ModelChanged -= OnChildModelModelChanged;
							m.ModelChanged += OnChildModelModelChanged;
						}
					NotifyPropertyChanged("Children");
					NotifyPropertyChanged("Axes");
					NotifyPropertyChanged("NonAxes");
				}
			}
		}

		/// <summary>
		/// Gets the subset of the 'Children' collection that consists of intelligent axes.
		/// </summary>
		public IEnumerable<IDiagramModuleViewModel> Axes
		{
			get
			{
				var children = _children;
				// Filters lazily on each enumeration, so the result follows the current children
				// rather than a snapshot.
				return children == null ? null : children.Where(ch => ch.Module is IIntelligentAxis);
			}
		}

		/// <summary>
		/// Gets the subset of the 'Children' collection that does NOT consist of intelligent axes.
		/// </summary>
		public IEnumerable<IDiagramModuleViewModel> NonAxes
		{
			get
			{
				var children = _children;
				return children == null ? null : children.Where(ch => !(ch.Module is IIntelligentAxis));
			}
		}

		/// <summary>
		/// Gets or sets a value indicating whether this module is selected.
		/// </summary>
		public bool IsSelected
		{
			get
			{
				var module = Module;
				return module != null && module.IsSelected;
			}
			set
			{
				var module = Module;
				if (module != null) module.IsSelected = value;
			}
		}

		public Point TopologyPosition
		{
			get { return _topologyPosition; }
			set
			{
				if (_topologyPosition != value)
				{
					_topologyPosition = value;
					NotifyPropertyChanged("TopologyPosition");
				}
			}
		}

		#region IViewModel<IDiagramModuleView> Members
		IDiagramModuleView IViewModel<IDiagramModuleView>.View
		{
			// Explicit implementation; the cast holds because TDiagramModuleView is constrained to
			// IDiagramModuleView.
			get { return (IDiagramModuleView)View; }
		}
		#endregion



		#region IPeriodicUpdate implementation
		public override IDisposable GetUpdateLock()
		{
			// Each call returns a fresh composite lock; the caller must dispose it to release the
			// view model, module and child locks it took.
			return new UpdateLock(this);
		}

		private class UpdateLock : IDisposable
		{
			private readonly object _myLock = new object();
			private DiagramModuleViewModel<TDiagramModuleView> _viewModel;
			private IDisposable _viewModelUpdateLock;
			private IDisposable _moduleUpdateLock;
			private IDisposable[] _childUpdateLocks;

			public UpdateLock(DiagramModuleViewModel<TDiagramModuleView> viewModel)
			{
				lock (_myLock)
				{
					_viewModel = viewModel;
					_viewModelUpdateLock = viewModel.CreateUpdateLock();
					var puModule = viewModel.Module as IPeriodicUpdate;

					// Subscribing before the child locks are taken means a Children change during
					// construction still triggers UpdateChildLocks.
					viewModel.PropertyChanged += OnViewModel_PropertyChanged;

					_moduleUpdateLock = puModule == null ? null : puModule.GetUpdateLock();

					UpdateChildLocks();
				}
			}

			private void OnViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
			{
				if (e.PropertyName == "Children") UpdateChildLocks();
			}

			private void UpdateChildLocks()
			{
				lock (_myLock)
				{
					var children = _viewModel.Children;
					// When Children becomes null the old child locks stay held until Dispose.
					if (children != null)
					{
						// Dispose existing locks.
						if (_childUpdateLocks != null) foreach (var ul in _childUpdateLocks) ul.Dispose();

						// Get locks for the new childen.
						_childUpdateLocks = children
							.Select(ch => new { ch, puch = ch as IPeriodicUpdate })
							.Where(a => a.puch != null)
							.Select(a => a.puch.GetUpdateLock())
							.ToArray();
					}
				}
			}

			/// <summary>
			/// Idempotent: every field is nulled after release, so a second Dispose does nothing.
			/// </summary>
			public void Dispose()
			{
				lock (_myLock)
				{
					if (_viewModel != null)
					{
						_viewModel.PropertyChanged -= OnViewModel_PropertyChanged;
						_viewModel = null;
					}

					if (_viewModelUpdateLock != null)
					{
						_viewModelUpdateLock.Dispose();
						_viewModelUpdateLock = null;
					}

					if (_moduleUpdateLock != null)
					{
						_moduleUpdateLock.Dispose();
						_moduleUpdateLock = null;
					}

					if (_childUpdateLocks != null)
					{
						foreach (var ul in _childUpdateLocks) ul.Dispose();
						_childUpdateLocks = null;
					}
				}
			}
		}

		/// <summary>
		/// Do a sync update on all child modules that are marked with the 'IPeriodicUpdate' interface.
		/// </summary>
		protected override void SyncUpdateCore(bool fullUpdate, CommunicationsLibrary.ICommunicationsContext context)
		{
			// Local copy so a concurrent Children replacement cannot swap the collection mid-loop.
			var children = _children;
			if (children != null)
				foreach (var ch in children)
				{
					var pu = ch as IPeriodicUpdate;
					if (pu != null) pu.SyncUpdate(fullUpdate, context);
				}
		}
		#endregion
	}
}

namespace Jalvador.SharedLibrary.ToolBox
{
	using System.Diagnostics;
	using System.Windows;

	using Jalvador.BaseLib;

	/// <summary>
	/// Represents the category of the tool box.
	/// </summary>
	[DebuggerDisplay("ToolBoxCategory {Name} ({Components.Count})")]
	public class ToolBoxCategory : NotifyPropertyChangedBase, IToolBoxItem, INamed
	{
		/// <summary>
		/// Id mirrors the name, so renaming also changes the identifier.
		/// </summary>
		private string _name;
		private ResourceKey _iconKey;
		private bool _isActive;
		private IFindReplaceTextParams _filter;
		/// <summary>
		/// Visibility is nullable and starts as true; null counts as a distinct third state for
		/// bindings.
		/// </summary>
		private bool? _isVisible = true;

		private bool _isToolBarCategory = true;

		/// <summary>
		/// Initializes a new instance of the <see cref="ToolBoxCategory"/> class.
		/// </summary>
		/// <param name="name">The name.</param>
		/// <param name="components">The components.</param>
		public ToolBoxCategory(
			string name,
			ObservableCollectionEx<IToolBoxComponent> components)
		{
			this._name = name;
			this.Components = components;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="ToolBoxCategory" /> class.
		/// </summary>
		/// <param name="name">The name.</param>
		/// <param name="components">The components.</param>
		/// <param name="iconKey">The icon key.</param>
		public ToolBoxCategory(
			string name,
			ObservableCollectionEx<IToolBoxComponent> components,
			ResourceKey iconKey) : this(name, components)
		{
			this.IconKey = iconKey;
		}

		/// <summary>
		/// Gets the name.
		/// </summary>
		/// <value>
		/// The name.
		/// </value>
		public string Name
		{
			get => this._name;

			protected set
			{
				if (this._name != value)
				{
					this._name = value;
					this.NotifyPropertyChanged(nameof(this.Name));
					// Id has no backing field of its own, so its change is announced together with
					// Name.
					this.NotifyPropertyChanged(nameof(this.Id));
				}
			}
		}

		/// <summary>
		/// Gets the identifier.
		/// </summary>
		public string Id => this._name;

		/// <summary>
		/// Gets the key of the icon.
		/// </summary>
		/// <value>
		/// The key of the icon.
		/// </value>
		public ResourceKey IconKey
		{
			get => this._iconKey;

			protected set
			{
				if (this._iconKey != value)
				{
					this._iconKey = value;
					this.NotifyPropertyChanged(nameof(this.IconKey));
				}
			}
		}

		/// <summary>
		/// Gets a value indicating whether this instance is visible.
		/// </summary>
		/// <value>
		/// <c>true</c> if this instance is visible; otherwise, <c>false</c>.
		/// </value>
		public bool? IsVisible
		{
			get => this._isVisible;
			set
			{
				if (this._isVisible != value)
				{
					this._isVisible = value;
					this.NotifyPropertyChanged(nameof(this.IsVisible));
				}
			}
		}

		/// <summary>
		/// Gets the components.
		/// </summary>
		/// <value>
		/// The components.
		/// </value>
		public ObservableCollectionEx<IToolBoxComponent> Components { get; private set; }

		/// <summary>
		/// Gets a value indicating whether this instance is active.
		/// </summary>
		/// <value>
		/// <c>true</c> if this instance is active; otherwise, <c>false</c>.
		/// </value>
		public bool IsActive
		{
			get => this._isActive;

			set
			{
				if (this._isActive != value)
				{
					this._isActive = value;
					this.NotifyPropertyChanged(nameof(this.IsActive));
				}
			}
		}

		/// <summary>
		/// Gets or sets the filter.
		/// </summary>
		/// <value>
		/// The filter.
		/// </value>
		public IFindReplaceTextParams Filter
		{
			get => this._filter;
			set
			{
				// The filter is pushed to every current component; components added later do not
				// receive it until the filter is set again.
				if (this._filter != value)
				{
					this._filter = value;

					foreach (var component in this.Components)
					{
						component.Filter = value;
					}

					this.NotifyPropertyChanged(nameof(this.Filter));
					// HasFilteredComponents is computed, so it has to be re-announced whenever the
					// filter changes.
					this.NotifyPropertyChanged(nameof(this.HasFilteredComponents));
				}
			}
		}

		/// <summary>
		/// Gets a value indicating whether this instance has filtered components.
		/// </summary>
		/// <value>
		/// <c>true</c> if this instance has filtered components; otherwise, <c>false</c>.
		/// </value>
		public bool HasFilteredComponents
		{
			get
			{
				// With no filter every category counts as having matches, even when it is empty.
				if (this._filter == null)
				{
					return true;
				}

				foreach (var component in this.Components)
				{
					// A component counts only if it both matches and is visible; component changes
					// alone do not raise a notification here.
					if (component.MatchesFilter && component.IsVisible)
					{
						return true;
					}
				}

				return false;
			}
		}

		/// <summary>
		/// Gets a value indicating whether check if tool box is configurable for a configurable toolbox.
		/// </summary>
		/// <value>
		/// <c>true</c> if this instance is a tool bar category; otherwise, <c>false</c>.
		/// </value>
		public bool ToolBarCategory
		{
			get => this._isToolBarCategory;

			set
			{
				if (this._isToolBarCategory != value)
				{
					this._isToolBarCategory = value;
					this.NotifyPropertyChanged(nameof(this.ToolBarCategory));
				}
			}
		}

		/// <summary>
		/// Renames the tool box category.
		/// </summary>
		/// <param name="newName">The new tool box category name.</param>
		public void Rename(string newName)
		{
			this.Name = newName;
		}
	}
}

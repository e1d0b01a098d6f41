using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace Jalvador.SharedLibrary
{
	/// <summary>
	/// Represents a style selector for the <see cref="MultiSelectTreeViewItem"/>. 
	/// </summary>
	public abstract class MultiSelectTreeViewItemStyleSelector : StyleSelector
	{
		private readonly bool _useCache;
		private readonly IDictionary<Style, Style> _stylesCache = new Dictionary<Style, Style>();
		/// <summary>
		/// Read once, when the selector is constructed, from the dictionary of the constructing
		/// thread. Used when the given style is null.
		/// </summary>
		private readonly Style _multiSelectStyleNoBase = MultiSelectTreeViewItemResourceDictionary.Instance.MultiSelectTreeViewItemStyle;

		/// <summary>
		/// Initializes a new instance of the <see cref="MultiSelectTreeViewItemStyleSelector"/> class.
		/// </summary>
		/// <param name="useCache">Specifies whether cache of the cached multiselect styles will be used.</param>
		protected MultiSelectTreeViewItemStyleSelector(bool useCache)
		{
			_useCache = useCache;
		}

		/// <summary>
		/// Returns a multi-select style with a base style.
		/// </summary>
		private Style UpgradeToTreeViewMultiSelectStyle(Style style)
		{
			var returnValue = style;
			var baseStyle = MultiSelectTreeViewItemResourceDictionary.Instance.MultiSelectTreeViewItemStyle;

			// When the dictionary has no such style, the given style is returned unchanged.
			if (baseStyle != null)
			{
				baseStyle.BasedOn = style;
				returnValue = baseStyle;
			}

			return returnValue;
		}

		/// <summary>
		/// Returns the multi-select style based on the specified style if the container is a <see cref="MultiSelectTreeViewItem"/>.
		/// </summary>
		protected Style UpgradeToMultiSelectStyle(Style style, DependencyObject container)
		{
			var returnValue = style;

			// Containers of any other type get the given style unchanged.
			if (container is MultiSelectTreeViewItem)
			{
				// upgrade to the MultiSelectTreeViewItem style only when style is not null. if it is - use generic multiselect style
				if (style == null)
				{
					returnValue = _multiSelectStyleNoBase;
				}
				else
				{
					// in case caching is on, return from cache
					if (_useCache && _stylesCache.TryGetValue(style, out var value))
					{
						returnValue = value;
					}
					else
					{
						// perform upgrade
						returnValue = UpgradeToTreeViewMultiSelectStyle(style);

						// add to cache if caching is on
						if (_useCache)
						{
							_stylesCache.Add(style, returnValue);
						}
					}
				}
			}

			return returnValue;
		}

		/// <summary>
		/// Returns the specified multi-select style based on the specified style if the container is a <see cref="MultiSelectTreeViewItem"/>.
		/// </summary>
		protected Style UpgradeToMultiSelectStyle(Style style, Style multicelectStyle, DependencyObject container)
		{
			var returnValue = style;

			if (container is MultiSelectTreeViewItem)
			{
				// For a MultiSelectTreeViewItem container, multicelectStyle must be non-null,
				// because its BasedOn is set here.
				returnValue = multicelectStyle;
				returnValue.BasedOn = style;
			}

			return returnValue;
		}
	}
}

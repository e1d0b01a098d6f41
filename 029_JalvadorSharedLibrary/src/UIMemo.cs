/*
 * Holds two groups of types. DestinationInfo records pair a destination path with a key. Subtypes
 * add either an installed component with its target control or a factory that creates one. All of
 * them are set only in constructors. UIMemo snapshots the selection of named selector controls
 * inside a container when constructed, and writes the same snapshot back each time Restore is
 * called. Each memo looks its control up by name on every call, so a rebuilt visual tree can be
 * restored as long as the names still match.
 */
using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media.Animation;
using System.Reflection;

namespace Jalvador.SharedLibrary
{
	#region UpdatableComponents

	public class InstalledUIComponentInfo : DestinationInfo
	{

		public InstalledUIComponentInfo(string destinationPath, ItemsControl targetControl, object key, object component) : base(destinationPath, key)
		{
			TargetControl = targetControl;
			Component = component;
		}

		public ItemsControl TargetControl { get; private set; }

		public object Component { get; private set; }

	}

  public class UIComponetInstallationInfo : DestinationInfo
  {
    public UIComponetInstallationInfo(string destinationPath, object key, Func<object> creator) : base(destinationPath, key)
    {
      Creator = creator;
    }

    public Func<object> Creator { get; private set; }
  }

	public abstract class DestinationInfo
	{
		protected DestinationInfo(string destination, object key)
		{
			DestinationPath = destination;
			Key = key;
		}

		public string DestinationPath { get; private set; }

    public object Key { get; private set; }
	}

	#endregion

	public class UIMemo
	{
		private List<ElementMemo> _memo;

		/// <summary>
		/// Storing happens here, in the order given. Restore later replays the memos in the same
		/// order.
		/// </summary>
		public UIMemo(FrameworkElement container, params ElementMemo[] elements)
		{
			_memo = new List<ElementMemo>(elements);
			foreach (var memo in _memo)
				memo.Store(container);
		}

		public void Restore(FrameworkElement container)
		{
			foreach (var memo in _memo)
				memo.Restore(container);
		}

		#region class ElementMemo

		public abstract class ElementMemo
		{
			public abstract void Store(FrameworkElement container);

			public abstract void Restore(FrameworkElement container);

			/// <summary>
			/// Follows dot-separated field names from root by reflection. For "a.b" it reads
			/// root.a, then b on that value. DeclaredOnly skips fields inherited from base classes.
			/// A missing field returns null. A null value partway along makes the next GetType call
			/// throw.
			/// </summary>
			protected object FindElementByPath(string path, object root)
			{
				var current = root;

				var names = path.Split('.');

				for(int i = 0; i < names.Length; i++)
				{
					var field = current.GetType().GetField(names[i], BindingFlags.NonPublic | BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public);

					if (field == null)
						return null;

					current = field.GetValue(current);

					if (i == names.Length - 1)
						break;
				}

				return current;
			}
		}

		#endregion

		#region class IndexSelector : ElementMemo

		public class IndexSelector : ElementMemo
		{
			private string _elementName;
			/// <summary>
			/// -1 stays when Store never found the selector, so Restore then clears the selection.
			/// </summary>
			private int _selectedIndex = -1;

			public IndexSelector(string elementName)
			{
				_elementName = elementName;
			}

			public override void Store(FrameworkElement container)
			{
				var selector = container.FindVisualChildByName<Selector>(_elementName);

				if (selector != null)
					_selectedIndex = selector.SelectedIndex;
			}

			public override void Restore(FrameworkElement container)
			{
				var selector = container.FindVisualChildByName<Selector>(_elementName);

				if (selector != null)
					selector.SelectedIndex = _selectedIndex;
			}
		}

		#endregion

		#region class MultiSelectorByIndex : ElementMemo

		public class MultiSelectorByIndex : ElementMemo
		{
			private string _elementName;
			private int[] _selectedIndices;

			public MultiSelectorByIndex(string elementName)
			{
				_elementName = elementName;
			}

			public override void Store(FrameworkElement container)
			{
				var selector = container.FindVisualChildByName<MultiSelector>(_elementName);

				if (selector != null)
				{
					var SelectedItems = selector.SelectedItems;

					// Stores each selected item's index in Items, dropping items not found there.
					// With items [A,B,C] and C,A selected, the result is [2,0]. An empty selection
					// is stored as null.
					_selectedIndices =  SelectedItems == null || SelectedItems.Count == 0 ? 
						null :
						SelectedItems.OfType<object>().Select(s => new { s, si = selector.Items.IndexOf(s) }).Where(a => a.si >= 0).Select(a => a.si).ToArray();
				}
			}

			public override void Restore(FrameworkElement container)
			{
				var selector = container.FindVisualChildByName<MultiSelector>(_elementName);

				if (selector != null)
				{
					// Clearing first makes the restored set exactly the stored one. Indices past
					// the current item count are skipped.
					selector.SelectedItems.Clear();

					if (_selectedIndices != null)
						foreach (var i in _selectedIndices)
						{
							if (i < selector.Items.Count)
								selector.SelectedItems.Add(selector.Items[i]);
						}
				}
			}
		}

		#endregion

		#region class ValueSelector : ElementMemo

		public class ValueSelector : ElementMemo
		{
			private string _elementName;
			private object _selectedValue;
			private Func<Selector, object> _store;
			private Action<Selector, object> _restore;

			/// <summary>
			/// The caller picks what is saved and how it is put back. Neither delegate runs when no
			/// selector is found. If Store found none, _restore receives null.
			/// </summary>
			public ValueSelector(string elementName, Func<Selector, object> store, Action<Selector, object> restore)
			{
				_elementName = elementName;
				_store = store;
				_restore = restore;
			}

			public override void Store(FrameworkElement container)
			{
				var selector = container.FindVisualChildByName<Selector>(_elementName);

				if (selector != null)
					_selectedValue = _store(selector);
			}

			public override void Restore(FrameworkElement container)
			{
				var selector = container.FindVisualChildByName<Selector>(_elementName);

				if (selector != null)
					_restore(selector, _selectedValue);
			}
		}

		#endregion
	}
}

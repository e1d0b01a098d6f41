/*
 * Defines a selection dialog over recipe items and a validation rule for recipe value cells. The
 * constructor hands the item sequence to the selector control, optionally relabels the OK button
 * and sets the list header, and OK closes the dialog with DialogResult true. The exclude-overwrite
 * handler changes the selection of the items in place. CellValidationRule delegates the actual
 * check to the bound RawValueBase and reports its Error text.
 */
using System.CodeDom.Compiler;
using System.Linq;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

using Jalvador.BaseLib;
using Jalvador.SharedLibrary;
using Jalvador.Themes;

namespace Jalvador.PlugIns.RecipeSupport
{
	public partial class RecipeSelectWindow : TWindow
	{
		public static readonly DependencyProperty NewOnlyOptionProperty =
			DependencyProperty.Register(nameof(NewOnlyOption),
										typeof(bool),
										typeof(RecipeSelectWindow),
										new PropertyMetadata(BoxedBool.True));
		public static readonly DependencyProperty ListHeaderTextProperty =
			DependencyProperty.Register(nameof(ListHeaderText),
										typeof(string),
										typeof(RecipeSelectWindow),
										new PropertyMetadata(null));

		public static readonly DependencyProperty DisplayItemStatusProperty =
			DependencyProperty.Register(nameof(DisplayItemStatus),
										typeof(bool),
										typeof(RecipeSelectWindow),
										new PropertyMetadata(BoxedBool.True));
		public bool NewOnlyOption
		{
			get { return ((bool)(GetValue(NewOnlyOptionProperty))); }
			set { SetValue(NewOnlyOptionProperty, value); }
		}
		public string ListHeaderText
		{
			get { return (string)GetValue(ListHeaderTextProperty); }
			set { SetValue(ListHeaderTextProperty, value); }
		}
		public bool DisplayItemStatus
		{
			get { return (bool)GetValue(DisplayItemStatusProperty); }
			set { SetValue(DisplayItemStatusProperty, value); }
		}

		public List<Item> Items { get; } = new List<Item>();

		public RecipeSelectWindow(System.Collections.Generic.IEnumerable<RecipeSelectWindow.Item> items
							  , string strOkBtn = null
							  , string listTitle = null)
		{
			InitializeComponent();

			// The sequence is stored as given; OnSelect_ExcludeOverwrite reads it back through the
			// selector and acts only on entries that are Items.
			this.__ItemsSelector.Items = items;

			// A null or empty label keeps the button's default content.
			if (!string.IsNullOrEmpty(strOkBtn))
				this.__btnOk.Content = strOkBtn;

			this.ListHeaderText = listTitle;
		}

		private void ButtonOk_Click(object sender, RoutedEventArgs e)
		{
			this.DialogResult = true;
		}

		/// <summary>
		/// Selects each enabled item whose Overwrites is negative and deselects each enabled item
		/// at zero or above. Disabled items keep their state.
		/// </summary>
		private void OnSelect_ExcludeOverwrite(object sender, RoutedEventArgs e)
		{
			if (this.__ItemsSelector.Items != null)
			{
				foreach (Item item in this.__ItemsSelector.Items.OfType<Item>())
				{
					if (item.IsEnabled)
						item.IsSelected = item.Overwrites < 0;
				}
			}
		}
		public class Item : ItemSelectorControl.Item
		{
			public readonly int RecipeValuesIndex;
			public int Overwrites
			{
				get;
				private set;
			}
			public bool AllValuesMatch
			{
				get;
				private set;
			}
			public bool IsAttribute
			{
				get;
				private set;
			}
			public Item(string name, bool isAttribute, int recipeValuesIndex, int overwrites, bool allValuesMatch)
			{
				this.Name = name;
				this.IsAttribute = isAttribute;
				this.RecipeValuesIndex = recipeValuesIndex;
				this.Overwrites = overwrites;
				this.AllValuesMatch = allValuesMatch;
			}
		}
	} // RecipeSelectWindow

	public class CellValidationRule : ValidationRule
	{
		/// <summary>
		/// With CommittedValue the rule runs after the value has been written to the source, and
		/// the true argument also runs it when the target is updated from the source.
		/// </summary>
		public CellValidationRule()
			: base(ValidationStep.CommittedValue, true)
		{
		}

		public static readonly CellValidationRule Instance = new CellValidationRule();

		/// <summary>
		/// These pass-through overloads let the base class route into the two-argument Validate
		/// below.
		/// </summary>
		public override System.Windows.Controls.ValidationResult Validate(object value
										, System.Globalization.CultureInfo cultureInfo
										, System.Windows.Data.BindingExpressionBase owner)
		{
			return base.Validate(value, cultureInfo, owner);
		}
		public override System.Windows.Controls.ValidationResult Validate(object value
										, System.Globalization.CultureInfo cultureInfo
										, System.Windows.Data.BindingGroup owner)
		{
			return base.Validate(value, cultureInfo, owner);
		}
		/// <summary>
		/// With the CommittedValue step, WPF hands over the binding expression itself as value, so
		/// the row object is reached through DataItem. ValidateValue refreshes Error first, and any
		/// non-empty Error fails the cell with that message. A value that is not a
		/// BindingExpression, or an item that is not a RawValueBase, passes.
		/// </summary>
		public override ValidationResult Validate(object value, System.Globalization.CultureInfo cultureInfo)
		{
			System.Windows.Data.BindingExpression expr = value as System.Windows.Data.BindingExpression;
			if (expr != null)
			{
				RawValueBase rawValue = expr.DataItem as RawValueBase;
				if (rawValue != null)
				{
					rawValue.ValidateValue();
					if (!string.IsNullOrEmpty(rawValue.Error))
						return new ValidationResult(false, rawValue.Error);
				}
			}
			return ValidationResult.ValidResult;
		}
	}//CellValidationRule
} // namespace

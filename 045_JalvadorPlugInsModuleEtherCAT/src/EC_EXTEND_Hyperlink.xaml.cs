/*
 * Code-behind for a user control that carries a referenced model entry, a tooltip template and a
 * value entry as dependency properties, for bindings in its markup. Pressing the left mouse button
 * raises the control's own Click routed event.
 */
using System;
using System.Windows.Controls;
using System.Windows.Input;
using Jalvador.SharedLibrary.XmlContentModel;
using System.Windows;
using System.Windows.Documents;

namespace Jalvador.PlugIns.ModuleEtherCAT {
	/// <summary>
	/// Interaction logic for EC_EXTEND_Hyperlink.xaml
	/// </summary>
	public partial class EC_EXTEND_Hyperlink : UserControl {
		private static readonly Type _myType = typeof(EC_EXTEND_Hyperlink);

		public static readonly DependencyProperty ReferencedEntryProperty =
			DependencyProperty.Register("ReferencedEntry",
			typeof(XmlContentModel<EC_EXTENDContentModel>.EntryBase),
			_myType);

		public static readonly DependencyProperty ToolTipTemplateProperty =
			DependencyProperty.Register("ToolTipTemplate",
			typeof(DataTemplate),
			_myType);

		public static readonly DependencyProperty ValueEntryProperty =
			DependencyProperty.Register("ValueEntry",
			typeof(XmlContentModel<EC_EXTENDContentModel>.IValueEntry),
			_myType);

		public XmlContentModel<EC_EXTENDContentModel>.EntryBase ReferencedEntry {
			get { return (XmlContentModel<EC_EXTENDContentModel>.EntryBase)GetValue(ReferencedEntryProperty); }
			set { SetValue(ReferencedEntryProperty, value); }
		}

		public DataTemplate ToolTipTemplate {
			get { return (DataTemplate)GetValue(ToolTipTemplateProperty); }
			set { SetValue(ToolTipTemplateProperty, value); }
		}

		public XmlContentModel<EC_EXTENDContentModel>.IValueEntry ValueEntry {
			get { return (XmlContentModel<EC_EXTENDContentModel>.IValueEntry)GetValue(ValueEntryProperty); }
			set { SetValue(ValueEntryProperty, value); }
		}

		/// <summary>
		/// AddOwner reuses Hyperlink's Click routed event, so this control's Click and a
		/// Hyperlink's Click are the same event.
		/// </summary>
		public static readonly RoutedEvent ClickEvent = Hyperlink.ClickEvent.AddOwner(_myType);
		/// <summary>
		/// Each plain EventHandler is rebuilt as a RoutedEventHandler over the same target and
		/// method. A rebuilt delegate compares equal to one built earlier from the same handler,
		/// which is what makes remove work.
		/// </summary>
		public event EventHandler Click {
			add { AddHandler(ClickEvent, (RoutedEventHandler)Delegate.CreateDelegate(typeof(RoutedEventHandler), value.Target, value.Method)); }
			remove { RemoveHandler(ClickEvent, (RoutedEventHandler)Delegate.CreateDelegate(typeof(RoutedEventHandler), value.Target, value.Method)); }
		}

		public EC_EXTEND_Hyperlink() {
			InitializeComponent();

		}

		/// <summary>
		/// Fires on the preview press, before a mouse-up, so Click is raised when the button goes
		/// down.
		/// </summary>
		private void OnHyperlink_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e) {
			RaiseEvent(new RoutedEventArgs(ClickEvent));
		}
	}
}

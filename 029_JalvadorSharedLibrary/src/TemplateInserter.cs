using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Threading;

namespace Jalvador.SharedLibrary
{
	/// <summary>
	/// Adds a piece of XAML (a control template insertion, *CTI.xml resource) around one element of a
	/// control's template: once the template is applied, the loaded element takes the place of the
	/// target element, and the target moves into the first empty Decorator of the loaded element
	/// (or, when it has none, the loaded element is put beside the target in its Panel).
	/// A missing resource leaves the template as it is.
	/// </summary>
	public static class TemplateInserter
	{
		/// <summary>
		/// The target is the first element of the given type in the control's template.
		/// </summary>
		public static void InsertTemplateFromResource(Control control, Type targetType, string resourceUri)
		{
			InsertWhenApplied(control, resourceUri, () => FindVisualChild(control, targetType));
		}

		/// <summary>
		/// The target is the template part with the given name.
		/// </summary>
		public static void InsertTemplateFromResource(Control control, string partName, string resourceUri)
		{
			InsertWhenApplied(control, resourceUri, () => control.Template?.FindName(partName, control) as FrameworkElement);
		}

		private static void InsertWhenApplied(Control control, string resourceUri, Func<FrameworkElement> findTarget)
		{
			if (control == null || control.Template == null)
				return;
			// OnTemplateChanged runs before the new template is applied; the insertion waits for it.
			control.Dispatcher.BeginInvoke(new Action(() =>
			{
				control.ApplyTemplate();
				var target = findTarget();
				if (target == null)
					return;
				var inserted = LoadResource(resourceUri);
				if (inserted != null)
					Insert(target, inserted);
			}), DispatcherPriority.Loaded);
		}

		private static FrameworkElement LoadResource(string resourceUri)
		{
			try
			{
				var info = Application.GetResourceStream(new Uri(resourceUri, UriKind.RelativeOrAbsolute));
				if (info == null)
					return null;
				using (Stream stream = info.Stream)
				{
					return XamlReader.Load(stream) as FrameworkElement;
				}
			}
			catch (Exception ex) when (ex is IOException || ex is XamlParseException || ex is InvalidOperationException)
			{
				Logger.LogMessage(LogMessageType.Debug, ex.Message, ex, LogMessageSystemInfo.None);
				return null;
			}
		}

		private static void Insert(FrameworkElement target, FrameworkElement inserted)
		{
			var parent = VisualTreeHelper.GetParent(target);
			var holder = FindEmptyDecorator(inserted);
			if (parent is Panel panel)
			{
				int index = panel.Children.IndexOf(target);
				if (holder == null)
				{
					panel.Children.Insert(index + 1, inserted);
					return;
				}
				panel.Children.RemoveAt(index);
				holder.Child = target;
				panel.Children.Insert(index, inserted);
			}
			else if (parent is Decorator decorator && holder != null)
			{
				decorator.Child = null;
				holder.Child = target;
				decorator.Child = inserted;
			}
		}

		private static Decorator FindEmptyDecorator(DependencyObject root)
		{
			if (root is Decorator decorator && decorator.Child == null)
				return decorator;
			foreach (var child in LogicalTreeHelper.GetChildren(root))
			{
				if (child is DependencyObject d)
				{
					var found = FindEmptyDecorator(d);
					if (found != null)
						return found;
				}
			}
			return null;
		}

		private static FrameworkElement FindVisualChild(DependencyObject root, Type type)
		{
			for (int i = 0; i < VisualTreeHelper.GetChildrenCount(root); i++)
			{
				var child = VisualTreeHelper.GetChild(root, i);
				if (type.IsInstanceOfType(child) && child is FrameworkElement element)
					return element;
				var found = FindVisualChild(child, type);
				if (found != null)
					return found;
			}
			return null;
		}
	}
}

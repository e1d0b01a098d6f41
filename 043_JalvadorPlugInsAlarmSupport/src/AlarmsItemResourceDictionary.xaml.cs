/*
 * Defines the routed commands and handlers behind an alarms item's tree view entry: open, delete,
 * generate a server program (F7) and rename. A per-thread cached instance of the dictionary
 * supplies two item styles looked up by key. The CanExecute handlers enable a command only when
 * the sender's DataContext is an AlarmsItem (or an INamedItem for rename) and, where checked, the
 * item type grants the edit or delete capability. The Execute handlers take the item from the
 * sender's DataContext and act through the editor, the project or the item itself.
 */
using Pelrorix.Windows.Controls;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Jalvador.SharedLibrary;
using Jalvador.SharedLibrary.Properties;
using Jalvador.SharedLibrary.Themes;

namespace Jalvador.PlugIns.AlarmSupport
{
	/// <summary>
	/// Interaction logic for AlarmsItemResourceDictionary.xaml
	/// </summary>
	public partial class AlarmsItemResourceDictionary
	{
		/// <summary>
		/// Marked thread-static, so each thread that reads Instance builds and keeps its own
		/// dictionary.
		/// </summary>
		[ThreadStatic]
		static AlarmsItemResourceDictionary _instance;

		public static readonly RoutedUICommand Cmd_OpenItem = new RoutedUICommand(
		   Localizable.StrOpen, "Cmd_OpenItem", typeof(AlarmsItemResourceDictionary));

		public static readonly RoutedUICommand Cmd_DeleteItem = new RoutedUICommand(
			Localizable.CmdDelete, nameof(Cmd_DeleteItem), typeof(AlarmsItemResourceDictionary));

		/// <summary>
		/// F7 is registered as this command's input gesture, so the key invokes it wherever the
		/// command is bound.
		/// </summary>
		public static readonly RoutedUICommand Cmd_GenerateServerProgram = new RoutedUICommand(
			Properties.Localizable.StrGenerateNow,
			"Cmd_GenerateServerProgram",
			typeof(AlarmsItemResourceDictionary),
			new InputGestureCollection { new KeyGesture(Key.F7) });

		public static readonly RoutedUICommand Cmd_RenameItem = new RoutedUICommand(
		Localizable.StrRename, nameof(Cmd_RenameItem), typeof(AlarmsItemResourceDictionary));

		public AlarmsItemResourceDictionary()
		{
			InitializeComponent();
		}

		/// <summary>
		/// Built lazily on the first read on each thread; because the field is thread-static, the
		/// null check needs no lock.
		/// </summary>
		public static AlarmsItemResourceDictionary Instance
		{
			get
			{
				if (_instance == null)
					_instance = new AlarmsItemResourceDictionary();

				return _instance;
			}
		}

		/// <summary>
		/// The as-cast yields null when the key is absent or its resource is not a Style.
		/// </summary>
		public static Style AlarmsTreeViewItemStyle => Instance["ItemStyle"] as Style;

		public static Style AlarmTreeViewItemStyleInPackage => Instance["ItemStyleInPackage"] as Style;

		private void Cmd_OpenItem_Execute(object sender, ExecutedRoutedEventArgs e) => OpenItem(sender);

		/// <summary>
		/// Opens the editor only when the element's DataContext is an AlarmsItem; any other
		/// DataContext does nothing.
		/// </summary>
		private static void OpenItem(object sender) 
		{
			if ((sender as FrameworkElement).DataContext is AlarmsItem item)
				AlarmsItemEditor.RequestOpenEditor(item.Project.MainWindow, item);
		}

		private void Cmd_OpenItem_CanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			e.CanExecute = sender is FrameworkElement element &&
						element.DataContext is AlarmsItem &&
						AlarmItemFactory.ItemDescriptor.IsCapabilityEnabled(ProjectItemTypeCapabilities.UserCanEdit);
			// Marking the query handled stops it from routing further up the tree.
			e.Handled = true;
		}

		/// <summary>
		/// The item is read from e.OriginalSource, the element actually clicked, while the
		/// no-rights popup is placed under the sender.
		/// </summary>
		private void MouseDoubleClickHandler(object sender, MouseButtonEventArgs e)
		{
			if (AlarmItemFactory.ItemDescriptor.IsCapabilityEnabled(ProjectItemTypeCapabilities.UserCanEdit))
				OpenItem(e.OriginalSource);
			else
				ShowNoEditMsg(sender as UIElement, Localizable.ErrCannotOpenNoRights);
		}

		/// <summary>
		/// Shows a tooltip popup below the target, with the prohibited icon next to the given
		/// content.
		/// </summary>
		static internal void ShowNoEditMsg(UIElement target, Object content)
		{
			TooltipPopup pop = new TooltipPopup();
			pop.Show(target, System.Windows.Controls.Primitives.PlacementMode.Bottom,
				new IconAndMessage(IconSet.ProhibitedIcon24, content));
		}

		/// <summary>
		/// Builds a Yes/No dialog that defaults to No and embeds a DeleteProgramAction panel. Only
		/// on Yes is the item removed, together with local files if the panel asks for it. The
		/// project file is then saved, and any exception is logged rather than rethrown.
		/// </summary>
		private void Cmd_DeleteItem_Execute(object sender, ExecutedRoutedEventArgs e)
		{
			if (!(sender is FrameworkElement element && element.DataContext is AlarmsItem item))
				return;

			var taskDialog = new TaskDialog();
			taskDialog.TaskDialogWindow.IsCloseButtonEnabled = true;
			taskDialog.TaskDialogWindow.ShowInTaskbar = false;
			taskDialog.Header = Localizable.StrDeleteItem;

			MPMessageBox.SetOutlook(taskDialog, MPMessageBox.Outlook.Semi);

			taskDialog.Detail = null;
			// The dialog is owned by the window that hosts the element.
			taskDialog.TaskDialogWindow.Owner = taskDialog.ParentWindow = Window.GetWindow(element);
			taskDialog.TaskDialogButton = TaskDialogButton.YesNo;
			taskDialog.DefaultResult = TaskDialogResult.No;

			var panel = new DeleteProgramAction(taskDialog.TaskDialogWindow, new Object[] { item });
			taskDialog.Content = panel;

			if (taskDialog.Show() != TaskDialogResult.Yes)
				return;

			try {
				var project = item.Project;
				// An unset RemoveLocalFiles choice counts as false, so local files are kept.
				project?.RemoveItem(item, panel.RemoveLocalFiles.GetValueOrDefault());

				if (project.IsProject == true)
					project.SaveContentToFile(project.FileName, ProjectComponent.ProjectFile
					   , FolderCleanupMode.Minimal, /* saveRouter */false);

			} catch (Exception ex) {
				Logger.LogMessage(LogMessageType.Error, ex.Message, ex);
			}
		}

		/// <summary>
		/// Availability depends only on the delete capability; the Execute handler checks the
		/// DataContext itself.
		/// </summary>
		private void Cmd_DeleteItem_CanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			e.CanExecute = AlarmItemFactory.ItemDescriptor.IsCapabilityEnabled(ProjectItemTypeCapabilities.UserCanDelete);
		}

		/// <summary>
		/// When a document for the item is open in an AlarmsItemEditor, it is saved first and
		/// generation is abandoned if the save fails. When no document is open, the item generates
		/// directly. An open document whose content is not an AlarmsItemEditor leads to no action.
		/// </summary>
		private void Cmd_GenerateServerProgram_Execute(object sender, ExecutedRoutedEventArgs e)
		{
			AlarmsItem item = sender.GetDataContext<AlarmsItem>();

			if (item != null) {
				AlarmsItemEditor editor = null;

				var container = MPSingletons.MainWindow.HasOpenedDocumentFor(item);

				if (container != null) {
					editor = container.Content as AlarmsItemEditor;

					if (editor != null) {
						if (!editor.SaveDocument(true))
							return;

						editor.UpdateServerProgram();
					}
				} else
					item.UpdateServerProgram(sender);
			}
		}

		/// <summary>
		/// Enabled only when the item has data and that data reports no alarm error.
		/// </summary>
		private void Cmd_GenerateServerProgram_CanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			var innerMost = sender.GetDataContext<AlarmsItem>();
			e.CanExecute = innerMost?.Data != null && !innerMost.Data.HasAlarmError;
		}

		/// <summary>
		/// Rename runs only when the item supports renaming and currently allows it; it receives
		/// the tree view item header reached from the context menu.
		/// </summary>
		private void Cmd_RenameItem_Execute(object sender, ExecutedRoutedEventArgs e)
		{
			if (sender is FrameworkElement element)
			{
				if (element.DataContext is INamedItem renamer && renamer.IsSupportRename && renamer.CanRename)
					renamer.Rename(element.GetTreeViewItemHeaderFromContextMenu());
			}
		}

		private void Cmd_RenameItem_CanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			e.CanExecute = sender is FrameworkElement element &&
						element.DataContext is INamedItem renamer &&
						renamer.IsSupportRename &&
						renamer.CanRename;
		}
	}
}

/*
 * Shows and edits the plugin configuration. PluginStatusConverter turns a PlugInInfo, taken from
 * the first bound value, into status text chosen by its pending install action. For an
 * incompatible plugin that text is the nested exception messages. The settings page binds to
 * AppSolution.PlugInsManager, and its add, remove and restore commands queue install actions on
 * that manager. NeedsRestart comes from comparing the manager's XML config string with the stored
 * Settings.Default.PlugInsConfig, and SaveValues commits that string.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;


using Jalvador.MotionPerfect.LocalResources;
using Jalvador.MotionPerfect.Properties;
using Jalvador.SharedLibrary;

using Jalvador.BaseLib;

using PlugInInfo = Jalvador.MotionPerfect.PlugInsManager.PlugInInfo;
using InstallAction = Jalvador.MotionPerfect.PlugInsManager.InstallAction;
using System.Reflection;
using System.Diagnostics;
using System.Windows.Data;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Text;

namespace Jalvador.MotionPerfect
{
	/// <summary>
	/// Converts a plugin's install state to a status text
	/// </summary>
	class PluginStatusConverter : Singleton<PluginStatusConverter>, IMultiValueConverter
	{
		/// <summary>
		/// Walks the inner-exception chain and indents each level one tab deeper, ending each line
		/// with CRLF. For example, "A" with inner "B" appends "A\r\n\tB\r\n".
		/// </summary>
		static private void TraverseException(ExceptionInfo ex, StringBuilder errors)
		{
			string tabs = string.Empty;
			ExceptionInfo current = ex;

			while (current != null)
			{
				errors.Append(tabs);
				errors.Append(current.Message);
				errors.Append("\r\n");

				current = current.InnerException;
				tabs += "\t";
			}
		}

		/// <summary>
		/// Writes the exception's own chain, then each loader exception's chain, each starting
		/// again at zero indent. The result is always true.
		/// </summary>
		static private bool DumpException(ExceptionInfo ex, StringBuilder errors)
		{
			TraverseException(ex, errors);

			if (ex.LoaderExceptions != null)
			{
				foreach (ExceptionInfo exLoad in ex.LoaderExceptions)
					TraverseException(exLoad, errors);
			}

			return true;
		}

		#region IMultiValueConverter Members

		/// <summary>
		/// Returning Binding.DoNothing when there are no values or the first value is not a
		/// PlugInInfo leaves the target's current value untouched.
		/// </summary>
		public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
		{
			if (values.Length == 0 || !(values[0] is PlugInInfo))
				return Binding.DoNothing;

			PlugInInfo pi = values[0] as PlugInInfo;

			if (pi != null)
			{
				switch (pi.Action)
				{
					case PlugInsManager.InstallAction.None:
						{
							// All load exceptions are concatenated. If they produce no text, the
							// generic incompatibility string is used instead.
							if (pi.IsIncompatible)
							{ 
								// nice drill down error in case of exceptions
							
								StringBuilder sb = new StringBuilder();

								foreach (ExceptionInfo ex in pi.LoadExceptions)
									DumpException(ex, sb);
							
								string errors = sb.ToString();

								if (!string.IsNullOrEmpty(errors))
									return errors;

								return StringTable.ttIncompatiblePlugin;
							}

							return (pi.IsLoaded) ? StringTable.ttPluginIsLoaded : StringTable.ttPluginNotLoaded;
						}
					case PlugInsManager.InstallAction.Install:
						// Slot 0 takes the friendly name and slot 1 the assembly file version.
						return string.Format(StringTable.ttPlugin_0_v_1_WillBeInstalled, pi.FriendlyName, pi.AssemblyFileVersion);
					case PlugInsManager.InstallAction.Update:
						{
							string currentVersion = string.Empty;

							try
							{
								// Reads the version of the file currently at InstallPath. If
								// reading fails, the exception message becomes the status text.
								currentVersion = FileVersionInfo.GetVersionInfo(pi.InstallPath).FileVersion;
							}
							catch (Exception ex) // In case the plugin is corrupted
							{
								return ex.Message;
							}

							// The version read from the installed file fills slot 2, after the
							// name and the AssemblyFileVersion.
							return string.Format(StringTable.ttPlugin_0_v_1_WillBeUpdatedWith_2, pi.FriendlyName, pi.AssemblyFileVersion, currentVersion);
						}
					case PlugInsManager.InstallAction.Remove:
						return string.Format(StringTable.ttPlugin_0_v_1_WillBeRemoved, pi.FriendlyName, pi.AssemblyFileVersion);
					default:
						return Binding.DoNothing;
				}
			}
			else
			{
				return Binding.DoNothing;
			}
		}

		/// <summary>
		/// The conversion is one-way, so nothing is pushed back to the sources.
		/// </summary>
		public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
		{
			return new Object[] { Binding.DoNothing };
		}

		#endregion
	}

	public partial class PageSettings_PlugInsConfig : PageSettingsBase
	{
		/// <summary>
		/// Static routed commands, so every instance of the page shares the same command objects
		/// and localized texts.
		/// </summary>
		public static RoutedCommand Cmd_AddPlugin = new RoutedUICommand(StringTable.StrAddPlugin___, "Cmd_AddPlugin", typeof(PageSettings_PlugInsConfig));
		public static RoutedCommand Cmd_RemovePlugin = new RoutedUICommand(StringTable.StrRemovePlugin, "Cmd_RemovePlugin", typeof(PageSettings_PlugInsConfig));
		public static RoutedCommand Cmd_RestorePlugin = new RoutedUICommand(StringTable.StrUndoChanges, "Cmd_RestorePlugin", typeof(PageSettings_PlugInsConfig));
		
		public override string HelpKeyword { get { return "MotionPerfect/Options_Plug_in_Configuration"; } }

		/// <summary>
		/// Setting DataContext before InitializeComponent means bindings declared in the markup see
		/// the manager as their data context.
		/// </summary>
		public PageSettings_PlugInsConfig()
		{
			TreePath = StringTable.TitlePluginsConfiguration;
			DataContext = AppSolution.PlugInsManager;
			InitializeComponent();
		}

		#region Public Methods

		/// <summary>
		/// Commit all changes to system configuration settings
		/// </summary>
		public override void SaveValues()
		{
			// Compares the stored string with the new one. This only ever sets NeedsRestart to
			// true and never clears it.
			string oldCfg = Settings.Default.PlugInsConfig;
			Settings.Default.PlugInsConfig = AppSolution.PlugInsManager.CreateXmlConfig().ToString();

			if (oldCfg != Settings.Default.PlugInsConfig)
				NeedsRestart = true;
		}

		/// <summary>
		/// Attempt to cancel all changes back to configuration settings
		/// </summary>
		public override void ReloadValues()
		{
			// ReloadValues and ResetValues do the same work: drop queued actions, recompute the
			// used flags, then recompute the restart need.
			AppSolution.PlugInsManager.ClearPendingInstallActions();
			AppSolution.PlugInsManager.UpdateIsUsedFlags();
			UpdateRestartProperty();
		}

		/// <summary>
		/// Attempt to cancel all changes back to configuration settings
		/// </summary>
		public override void ResetValues()
		{
			AppSolution.PlugInsManager.ClearPendingInstallActions();
			AppSolution.PlugInsManager.UpdateIsUsedFlags();
			UpdateRestartProperty();
		}

		#endregion

		#region Private Methods

		/// <summary>
		/// we really need to call this *every time* something changes on this page.
		/// </summary>
		private void UpdateRestartProperty()
		{
			string oldCfg = Settings.Default.PlugInsConfig;
			string newCfg = AppSolution.PlugInsManager.CreateXmlConfig().ToString();
			// Restart is needed only when the generated config string differs from the saved one.
			NeedsRestart = oldCfg != newCfg;
		}

		//- Commands ----------------------//

		/// <summary>
		/// Add plugins to list
		/// </summary>
		private void Cmd_AddPlugin_Execute(object sender, ExecutedRoutedEventArgs e)
		{
			FileOpenDialog dlg = new FileOpenDialog(Jalvador.SharedLibrary.Properties.Localizable.StrPlugins);
			dlg.Filter = StringTable.FilterPluginFiles;
			dlg.Multiselect = true;

			if (dlg.ShowDialog() == true)
			{
				// Each selected file is handled inside its own try block, so an exception is
				// reported and the loop moves on to the next file.
				foreach (string fn in dlg.FileNames)
				{
					try
					{
						bool alreadyAdded = false;
						PlugInInfo newInfo = null;
						string assemblyPath = string.Empty;
						string friendlyName = string.Empty;
						string friendlyNameAlias = string.Empty;
						string friendlyDescription = string.Empty;
						string loadOrder = string.Empty;

						// A false result means the file held no plugins, and alreadyAdded means it
						// is already listed. Either case warns, and nothing is added.
						if (!AppSolution.PlugInsManager.LoadPlugin(fn, out alreadyAdded, out newInfo, out assemblyPath, out friendlyName, out friendlyNameAlias, out friendlyDescription, out loadOrder))
						{
							MPErrorReport.DisplayWarning(Window.GetWindow(this), StringTable.TitleNoPlugins, StringTable.StrFileDoesNotContainPlugins);
						}
						else if (alreadyAdded)
						{
							MPErrorReport.DisplayWarning(Window.GetWindow(this), StringTable.TitlePluginAdded, StringTable.StrFileIsAlreadyAdded);
						}
						else
						{
							if (newInfo != null)
							{
								string loadVersion = newInfo.AssemblyFileVersion;
								// If the version read below fails, this default stays in place and
								// the comparison still runs.
								string fileVersion = "0.0.0.0";

								try
								{
									fileVersion = FileVersionInfo.GetVersionInfo(assemblyPath).FileVersion;
								}
								catch (Exception ex) // May occur if assemblyPath is corrupted
								{
									Logger.LogMessage(LogMessageType.Warning, ex.Message, ex, LogMessageSystemInfo.None);
								}

								// A differing version asks whether to replace. Answering anything
								// but Yes stops the loop.
								if (loadVersion != fileVersion) // plugin is already installed with a different version, so ask this
								{
									if (MPMessageBox.Show(MPMessageBox.Outlook.Question, Window.GetWindow(this), StringTable.TitleReplacePlugin, string.Format(StringTable.StrReplace_0_of_1_with_2, loadVersion, newInfo.FriendlyName, fileVersion), Pelrorix.Windows.Controls.TaskDialogButton.YesNo, Pelrorix.Windows.Controls.TaskDialogResult.Yes, true) != Pelrorix.Windows.Controls.TaskDialogResult.Yes)
									{	
										// This break leaves the foreach, so the remaining selected
										// files are not processed.
										break; // outer for loop
									}
								}
                                else // we found the same plugin installed, with the same version
                                {
									MPMessageBox.Show(MPMessageBox.Outlook.Warning, Window.GetWindow(this), StringTable.TitleSamePluginVersion, string.Format(StringTable.StrCanNotAddSameVersion_0_OfPlugin_1, loadVersion, newInfo.FriendlyName), true);
									// An identical version is refused. The break also skips every
									// remaining selected file.
									break; // outer for loop
								}
							}

							// No conflict found, plugin will be added

							AppSolution.PlugInsManager.AddPlugin(fn, newInfo, assemblyPath, friendlyName, friendlyNameAlias, friendlyDescription, loadOrder);

							NeedsRestart = true;
						}
					}
					catch (Exception ex)
					{
						MPErrorReport.ReportError(Window.GetWindow(this), Jalvador.SharedLibrary.Properties.Localizable.StrError, ex);
					}
				}
			}
		}

		/// <summary>
		/// Enables removing a plugin that is not a system one
		/// </summary>
		private void Cmd_RemovePlugin_CanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			// Falls back to the data context of the element that raised the command when nothing
			// is selected, such as a control inside a list row.
			PlugInInfo pi = __PlugInsList.SelectedItem as PlugInInfo;

			if (pi == null)
			{
				FrameworkElement el = e.OriginalSource as FrameworkElement;
				if (el != null)
					pi = el.DataContext as PlugInInfo;
			}
			
			// System plugins, and plugins already queued for removal, cannot be removed.
			e.CanExecute = pi != null && !pi.IsSystem && pi.Action != InstallAction.Remove;
		}

		/// <summary>
		/// Remove plugin from list
		/// </summary>
		private void Cmd_RemovePlugin_Execute(object sender, ExecutedRoutedEventArgs e)
		{
			PlugInInfo pi = __PlugInsList.SelectedItem as PlugInInfo;

			if (pi == null)
			{
				FrameworkElement el = e.OriginalSource as FrameworkElement;
				if (el != null)
					pi = el.DataContext as PlugInInfo;
			}

			// The same conditions are checked again because Execute can run without CanExecute
			// being consulted.
			if (pi != null && !pi.IsSystem && pi.Action != InstallAction.Remove)
			{
				if (MPMessageBox.Show(MPMessageBox.Outlook.Question, Window.GetWindow(this), StringTable.StrRemovePlugin, string.Format(StringTable.StrRemove_0_plugin, pi.FriendlyName), Pelrorix.Windows.Controls.TaskDialogButton.YesNo, Pelrorix.Windows.Controls.TaskDialogResult.Yes, true) == Pelrorix.Windows.Controls.TaskDialogResult.Yes)
				{
					AppSolution.PlugInsManager.RemovePlugin(pi);

					NeedsRestart = true;
				}
			}
		}

		/// <summary>
		/// Enables undoing a pending change of a plugin
		/// </summary>
		private void Cmd_RestorePlugin_CanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			PlugInInfo pi = __PlugInsList.SelectedItem as PlugInInfo;

			if (pi == null)
			{
				FrameworkElement el = e.OriginalSource as FrameworkElement;
				if (el != null)
					pi = el.DataContext as PlugInInfo;
			}

			// Undo is offered only for actions other than None or Install.
			e.CanExecute = pi != null && pi.Action != InstallAction.None && pi.Action != InstallAction.Install;
		}

		/// <summary>
		/// Restore initial action for the plugin selected
		/// </summary>
		private void Cmd_RestorePlugin_Execute(object sender, ExecutedRoutedEventArgs e)
		{
			PlugInInfo pi = __PlugInsList.SelectedItem as PlugInInfo;

			if (pi == null)
			{
				FrameworkElement el = e.OriginalSource as FrameworkElement;
				if (el != null)
					pi = el.DataContext as PlugInInfo;
			}

			if (pi != null && pi.Action != InstallAction.None && pi.Action != InstallAction.Install)
			{
				AppSolution.PlugInsManager.RestorePlugin(pi);
				// The restart need is recomputed rather than cleared, because undoing may or may
				// not bring the config back to the saved string.
				UpdateRestartProperty();
			}
		}

		// plugins are temporary disabled until the restart of the application
		private void PluginIsUsedChecked(object sender, RoutedEventArgs e)
		{
			// Toggling a plugin's use changes the generated config, so the restart need must be
			// recomputed.
			UpdateRestartProperty();
		}

		#endregion
	}
}

using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Threading;
using Pelrorix.Windows.Controls;
using Jalvador.MotionPerfect.LocalResources;
using Jalvador.MotionPerfect.Properties;
using Jalvador.SharedLibrary;
using Jalvador.SharedLibrary.Properties;
using Jalvador.Themes;

namespace Jalvador.MotionPerfect
{
	public partial class FeatureConfigurationWindow : TWindow, INotifyPropertyChanged, IHelp, IComponentConnector
	{
		private class FeatureMemo
		{
			private Controller.Feature _current;

			private bool _isEnabled;

			private string _code = string.Empty;

			internal string Code
			{
				get
				{
					return _code;
				}
			}

			internal bool IsCodeModified
			{
				get
				{
					return _current.Code != _code;
				}
			}

			internal bool IsEnabledModified
			{
				get
				{
					return _current.IsEnabled != _isEnabled;
				}
			}

			internal Controller.Feature Feature
			{
				get
				{
					return _current;
				}
			}

			internal FeatureMemo(Controller.Feature feature)
			{
				_current = feature;
				_isEnabled = feature.IsEnabled;
				_code = feature.Code;
			}

			internal void Update()
			{
				_isEnabled = _current.IsEnabled;
				_code = _current.Code;
			}
		}

		private Controller _controller;

		private FeatureCodeFile _codeFile = new FeatureCodeFile();

		private List<FeatureMemo> _memo = new List<FeatureMemo>();

		private bool _hasChangedCode;

		private bool _hasChangedFeatureState;

		private const string s_CodeFileExt = "tfc";

		private ToolTip _tooltipEditAlert;

		private CollectionViewSource _features;

		private string _codeFileName;

		private string _controllerSecurityCode;

		private bool _inCancelEdit;

		private bool _allowCancelEdit = true;

		internal TextBox __controllerType;

		internal TextBox __controllerSecurityCode;

		internal CheckBox __DisplayAllFeatures;

		internal DataGrid __FeatureSelectionContainer;

		internal DataGridTemplateColumn __columnCode;

		private bool _contentLoaded;

		public event PropertyChangedEventHandler PropertyChanged;

		protected virtual void NotifyPropertyChanged([CallerMemberName] string propertyName = null)
		{
			if (this.PropertyChanged != null)
			{
				this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
			}
		}

		public Controller Controller
		{
			get
			{
				return _controller;
			}
		}

		public string FeatureCodeFileName
		{
			get
			{
				return _codeFileName;
			}
			set
			{
				if (value != _codeFileName)
				{
					_codeFileName = value;
					NotifyPropertyChanged("FeatureCodeFileName");
				}
			}
		}

		public string ExtendedSecurityCode
		{
			get
			{
				return _controllerSecurityCode;
			}
		}

		public bool HasChangedFeatureState
		{
			get
			{
				return _hasChangedFeatureState;
			}
		}

		public string HelpKeyword
		{
			get
			{
				return "MotionPerfect/Feature_Configuration";
			}
		}

		public FeatureConfigurationWindow(Controller controller)
		{
			_controller = controller;
			if (controller == null)
			{
				throw new ArgumentNullException("controller");
			}
			base.DataContext = this;
			SetFeatureCodeFile(GetFeatureCodeFileName());
			_controllerSecurityCode = _controller.GetSecurityCode();
			InitializeComponent();
			_features = new CollectionViewSource();
			_features.Source = _controller.Features;
			_features.Filter += FeaturesFilter;
			ICollectionView collectionView = _features.View;
			__FeatureSelectionContainer.ItemsSource = collectionView;
			base.Title = string.Format(StringTable.TitleFeatureConfiguration_0_, _controller.ProductName);
			__columnCode.MinWidth = MeasureString(new string('0', 12), __controllerSecurityCode).Width + 4.0;
			base.Loaded += delegate
			{
				List<int> featureWithMissingDependencies = new List<int>();
				foreach (Controller.Feature feature in controller.Features)
				{
					if (CheckIsAllDependenciesAreEnabled(feature) != -1)
					{
						featureWithMissingDependencies.Add(feature.Number);
					}
				}
				if (featureWithMissingDependencies.Any())
				{
					base.Dispatcher.BeginInvoke((Action)delegate
					{
						MPMessageBox.Show(MPMessageBox.Outlook.Information, this, StringTable.StrDependenciesNotEnabled, string.Format(StringTable.StrFollowingFeaturesHasDependenciesThatAreNotEnabled_0_, string.Join(",", featureWithMissingDependencies)), showDontShowAgain: true);
					});
				}
			};
			base.Closed += delegate
			{
				if (_hasChangedCode)
				{
					try
					{
						_codeFile.Write(_codeFileName);
					}
					catch (Exception)
					{
						MPMessageBox.Show(MPMessageBox.Outlook.Warning, this, StringTable.TitleErrorWritingFile, StringTable.StrTheFeatureCodeFileCannotBeOverwritten, showDontShowAgain: true);
					}
				}
			};
		}

		private Size MeasureString(string candidate, TextBox template)
		{
			FormattedText formattedText = new FormattedText(candidate, CultureInfo.CurrentCulture, FlowDirection.LeftToRight, new Typeface(template.FontFamily, template.FontStyle, template.FontWeight, template.FontStretch), template.FontSize, Brushes.Black, new NumberSubstitution(), TextFormattingMode.Display, VisualTreeHelper.GetDpi(template).PixelsPerDip);
			return new Size(formattedText.Width, formattedText.Height);
		}

		private void Button_OkClick(object sender, RoutedEventArgs e)
		{
			Close();
		}

		private void Botton_CopyControllerCodeToClipboard(object sender, RoutedEventArgs e)
		{
			ClipboardHelper.SafeSetText(__controllerSecurityCode.Text);
		}

		private void Botton_CopyControllerTypeToClipboard(object sender, RoutedEventArgs e)
		{
			ClipboardHelper.SafeSetText(__controllerType.Text);
		}

		private void Cell_BeginningEdit(object sender, DataGridBeginningEditEventArgs e)
		{
			Controller.Feature feature = e.Row.DataContext as Controller.Feature;
			if (e.Column == __columnCode && e.EditingEventArgs != null && feature != null && !string.IsNullOrEmpty(feature.Code) && (!CheckDependenciesAndShowMessage(feature) || MPMessageBox.Show(MPMessageBox.Outlook.Information, this, StringTable.TitleFeatureCodeChange, string.Format(StringTable.StrDoYouWantToChangeTheCodeForFeature_0_1_CurrentCodeIs_2_, feature.Number, feature.Name, feature.Code), TaskDialogButton.YesNo, TaskDialogResult.No, true) != TaskDialogResult.Yes))
			{
				e.Cancel = true;
			}
		}

		private int CheckIsAllDependenciesAreEnabled(Controller.Feature feature)
		{
			if (feature.Dependencies != null && feature.Dependencies.Any())
			{
				int[] dependencies = feature.Dependencies;
				foreach (int dependencyNumber in dependencies)
				{
					Controller.Feature feature2 = _controller.Features.FirstOrDefault((Controller.Feature f) => f.Number == dependencyNumber);
					if (feature2 == null)
					{
						return dependencyNumber;
					}
					if (!feature2.IsEnabled)
					{
						return dependencyNumber;
					}
				}
			}
			return -1;
		}

		private bool CheckDependenciesAndShowMessage(Controller.Feature feature)
		{
			int num = CheckIsAllDependenciesAreEnabled(feature);
			if (num != -1)
			{
				MPMessageBox.Show(MPMessageBox.Outlook.Information, this, StringTable.StrNotAllDependenciesAreEnabled, string.Format(StringTable.StrDependency_0_IsNotEnabledOrMissingInControllerConfiguration, num), showDontShowAgain: true);
				return false;
			}
			return true;
		}

		private void ShowAlertToolTip(FrameworkElement fe)
		{
			if (_tooltipEditAlert != null)
			{
				FrameworkElement frameworkElement = _tooltipEditAlert.PlacementTarget as FrameworkElement;
				if (frameworkElement != null)
				{
					_tooltipEditAlert.IsOpen = false;
					frameworkElement.ToolTip = null;
				}
			}
			if (fe != null)
			{
				ToolTip toolTip = new ToolTip();
				toolTip.PlacementTarget = fe;
				toolTip.Placement = PlacementMode.Bottom;
				toolTip.Content = StringTable.TitleTakeCareToCheckThat0ZeroIsNotConfusedWithOAnd1OneIsNotConfusedWithI;
				toolTip.StaysOpen = true;
				fe.ToolTip = toolTip;
				toolTip.IsOpen = true;
				_tooltipEditAlert = toolTip;
			}
		}

		private void Cell_PrepareForEdit(object sender, DataGridPreparingCellForEditEventArgs e)
		{
			if (e != null && e.Column.DisplayIndex == __columnCode.DisplayIndex)
			{
				ShowAlertToolTip(e.EditingElement);
			}
			if (e != null)
			{
				TextBox textBox = TextBoxFromCell(e.EditingElement);
				if (textBox != null)
				{
					textBox.Focus();
				}
			}
		}

		private static TextBox TextBoxFromCell(FrameworkElement element)
		{
			ContentPresenter contentPresenter = element as ContentPresenter;
			DataTemplate dataTemplate = ((contentPresenter != null) ? contentPresenter.ContentTemplate : null);
			if (dataTemplate == null)
			{
				return null;
			}
			return dataTemplate.FindName("__textBoxEnableCode", contentPresenter) as TextBox;
		}

		private void Cell_EditEnding(object sender, DataGridCellEditEndingEventArgs e)
		{
			if (!_allowCancelEdit)
			{
				e.Cancel = true;
				_allowCancelEdit = true;
				return;
			}
			if (_inCancelEdit)
			{
				return;
			}
			ShowAlertToolTip(null);
			if (e.EditAction == DataGridEditAction.Cancel)
			{
				TextBox textBox = TextBoxFromCell(e.EditingElement);
				if (textBox != null)
				{
					if (e.EditingElement.DataContext is Controller.Feature feature)
					{
						textBox.Text = feature.Code;
					}
				}
				return;
			}
			try
			{
				_inCancelEdit = true;
				if (!(e.EditingElement.DataContext is Controller.Feature stronglyTypedItem))
				{
					return;
				}
				TextBox textBox2 = TextBoxFromCell(e.EditingElement);
				if (textBox2 == null)
				{
					return;
				}
				stronglyTypedItem.Code = textBox2.Text.Trim();
				if (!string.IsNullOrEmpty(stronglyTypedItem.Code))
				{
					if (FeatureEnable(stronglyTypedItem))
					{
						_codeFile.SetFeatureCode(_controller.SecurityCode, stronglyTypedItem.Number, stronglyTypedItem.Code);
					}
					else
					{
						ShowMessageAndRollBackPreviousCode(e, stronglyTypedItem, StringTable.TitleCodeFailed, StringTable.StrTheCodeWasRejectedByController);
					}
					return;
				}
				_codeFile.ResetFeatureCode(_controller.SecurityCode, stronglyTypedItem.Number);
				FeatureMemo featureMemo = _memo.FirstOrDefault((FeatureMemo f) => f.Feature.Number == stronglyTypedItem.Number);
				featureMemo?.Update();
				_hasChangedCode = true;
			}
			finally
			{
				_inCancelEdit = false;
			}
		}

		private void ShowMessageAndRollBackPreviousCode(DataGridCellEditEndingEventArgs e, Controller.Feature feature, string title, string message)
		{
			MPMessageBox.Show(MPMessageBox.Outlook.Warning, this, title, message, showDontShowAgain: true);
			FeatureMemo featureMemo = _memo.FirstOrDefault((FeatureMemo f) => f.Feature.Number == feature.Number);
			if (featureMemo != null)
			{
				feature.Code = featureMemo.Code;
			}
			DataGridCellInfo cell = new DataGridCellInfo(feature, e.Column);
			e.Cancel = true;
			base.Dispatcher.BeginInvoke((Action)delegate
			{
				__FeatureSelectionContainer.SelectedItem = feature;
				__FeatureSelectionContainer.CurrentCell = cell;
				__FeatureSelectionContainer.BeginEdit();
			}, DispatcherPriority.Background);
		}

		private void Enable_CheckBox_Click(object sender, RoutedEventArgs e)
		{
			if (!(sender is FrameworkElement))
			{
				return;
			}
			Controller.Feature feature = (sender as FrameworkElement).DataContext as Controller.Feature;
			if (feature == null)
			{
				return;
			}
			if (sender is CheckBox checkBox)
			{
				if (!CheckDependenciesAndShowMessage(feature))
				{
					checkBox.IsChecked = false;
					return;
				}
				feature.IsEnabled = checkBox.IsChecked.GetValueOrDefault();
				FeatureEnable(feature);
				foreach (Controller.Feature feature2 in _controller.Features)
				{
					if (CheckIsAllDependenciesAreEnabled(feature2) != -1)
					{
						feature2.AllDependenciesAreEnabled = false;
						feature2.IsEnabled = false;
						FeatureEnable(feature2);
					}
					else
					{
						feature2.AllDependenciesAreEnabled = true;
					}
				}
			}
		}

		private bool FeatureEnable(Controller.Feature feature)
		{
			FeatureMemo featureMemo = _memo.FirstOrDefault((FeatureMemo fm) => fm.Feature == feature);
			if (featureMemo != null && (featureMemo.IsEnabledModified || featureMemo.IsCodeModified))
			{
				try
				{
					_controller.EnableFeature(feature.Number, feature.Code);
					_controller.UpdateFeatures();
					_hasChangedFeatureState = true;
					_hasChangedCode |= featureMemo.IsCodeModified;
					featureMemo.Update();
					return true;
				}
				catch (ApplicationException ex)
				{
					Logger.LogMessage(LogMessageType.Error, string.Format(StringTable.ErrFeatureManagementX, ex.Message), ex);
					return false;
				}
			}
			return true;
		}

		private void ImportFile_Click(object sender, RoutedEventArgs e)
		{
			string text = ChooseFile(StringTable.TitleImportFile);
			if (!string.IsNullOrEmpty(text))
			{
				MergeFeatureCodeFile(text);
			}
		}

		private void ChangeFile_Click(object sender, RoutedEventArgs e)
		{
			string text = ChooseFile(StringTable.TitleChangeFile);
			if (!string.IsNullOrEmpty(text) && SetFeatureCodeFile(text))
			{
				Settings.Default.FeatureCodeFile = text;
				Settings.Default.Save();
			}
		}

		private void NewFile_Click(object sender, RoutedEventArgs e)
		{
			FileSaveDialog fileSaveDialog = new FileSaveDialog("s_CodeFileExt");
			fileSaveDialog.Title = StringTable.TitleNewCodeFile;
			fileSaveDialog.FileName = "";
			fileSaveDialog.Filter = $"{StringTable.FilterFeatureCodeFiles}{s_CodeFileExt}";
			fileSaveDialog.DefaultExt = s_CodeFileExt;
			if (fileSaveDialog.ShowDialog(Window.GetWindow(this)) == true)
			{
				FileStream fileStream = File.Create(fileSaveDialog.FileName);
				if (fileStream != null)
				{
					fileStream.Close();
					SetFeatureCodeFile(fileSaveDialog.FileName);
				}
			}
		}

		private void DefaultFile_Click(object sender, RoutedEventArgs e)
		{
			Settings.Default.FeatureCodeFile = string.Empty;
			Settings.Default.Save();
			SetFeatureCodeFile(GetFeatureCodeFileName());
		}

		private string ChooseFile(string title)
		{
			FileOpenDialog fileOpenDialog = new FileOpenDialog("s_CodeFileExt");
			fileOpenDialog.Title = title;
			fileOpenDialog.FileName = "";
			fileOpenDialog.Filter = $"{StringTable.FilterFeatureCodeFiles}{s_CodeFileExt}";
			fileOpenDialog.DefaultExt = s_CodeFileExt;
			if (fileOpenDialog.ShowDialog(Window.GetWindow(this)) == true)
			{
				return fileOpenDialog.FileName;
			}
			return null;
		}

		private bool SetFeatureCodeFile(string fileName)
		{
			_memo.Clear();
			_codeFile.Clear();
			if (File.Exists(fileName))
			{
				try
				{
					_codeFile.Read(fileName);
					foreach (Controller.Feature feature in _controller.Features)
					{
						feature.Code = _codeFile.GetFeatureCode(_controller.SecurityCode, feature.Number);
						_memo.Add(new FeatureMemo(feature));
					}
					FeatureCodeFileName = fileName;
					return true;
				}
				catch (Exception ex) when (ex is ApplicationException || ex is IOException)
				{
					string message = Localizable.StrFile + fileName + "\n" + StringTable.StrError_ + ex.Message;
					Logger.LogMessage(LogMessageType.Error, ex.Message, ex);
					MPMessageBox.Show(MPMessageBox.Outlook.Warning, this, StringTable.TitleErrorReadingFile, message, showDontShowAgain: true);
				}
				catch (Exception ex2)
				{
					string title = StringTable.TitleErrorReadingFile;
					string reportText = Localizable.StrFile + fileName + "\n" + StringTable.StrError_ + ex2.Message + "\n\n" + StringTable.StrNoFeatureCodesHaveBeenRead;
					MPErrorReport.ReportError(this, title, ex2, reportText);
				}
			}
			else
			{
				try
				{
					File.Create(fileName).Dispose();
					FeatureCodeFileName = fileName;
					return true;
				}
				catch (Exception)
				{
					MPMessageBox.Show(MPMessageBox.Outlook.Warning, this, StringTable.TitleErrorCreatingFile, StringTable.StrTheFeatureCodeFileCannotBeCreated, showDontShowAgain: true);
				}
			}
			return false;
		}

		private void MergeFeatureCodeFile(string fileName)
		{
			if (File.Exists(fileName))
			{
				try
				{
					_codeFile.ImportFile(fileName);
					foreach (Controller.Feature feature in _controller.Features)
					{
						string featureCode = _codeFile.GetFeatureCode(_controller.SecurityCode, feature.Number);
						feature.Code = featureCode;
					}
					_hasChangedCode = true;
				}
				catch (Exception)
				{
					MPMessageBox.Show(MPMessageBox.Outlook.Warning, this, StringTable.TitleErrorReadingFile, StringTable.StrTheFeatureCodeFileCannotBeRead, showDontShowAgain: true);
				}
			}
		}

		private string GetFeatureCodeFileName()
		{
			if (string.IsNullOrEmpty(Settings.Default.FeatureCodeFile.Trim()))
			{
				return string.Format("{0}\\FeatureCodes.{1}", AppFolders.s_AppDataAbsFolder, s_CodeFileExt);
			}
			return Settings.Default.FeatureCodeFile;
		}

		private void MoreInfo_Hyperlink_Click(object sender, RoutedEventArgs e)
		{
			HelpRegistry.Instance.LaunchHelp(HelpKeyword);
		}

		private void ActivateCodeEditorCell(Controller.Feature feature)
		{
			DataGridCellInfo currentCell = new DataGridCellInfo(feature, __columnCode);
			__FeatureSelectionContainer.CommitEdit(DataGridEditingUnit.Row, exitEditingMode: true);
			__FeatureSelectionContainer.CurrentCell = currentCell;
			__FeatureSelectionContainer.BeginEdit();
		}

		private void EnableCodeCell_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
		{
			_allowCancelEdit = false;
		}

		private void EnableFeatureCell_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			if (sender is DataGridCell dataGridCell)
			{
				if (dataGridCell.DataContext is Controller.Feature feature)
				{
					__FeatureSelectionContainer.SelectedItem = feature;
					if (!feature.IsEnabled && !feature.HasCode)
					{
						ActivateCodeEditorCell(feature);
						e.Handled = true;
					}
				}
			}
			else
			{
				this.DataGridCell_PreviewMouseLeftButtonDown(sender, e);
			}
		}

		private void DisplayAllFeatures_CheckedUnchecked(object sender, RoutedEventArgs e)
		{
			if (base.IsLoaded)
			{
				_features.Filter -= FeaturesFilter;
				_features.Filter += FeaturesFilter;
				Settings.Default.Save();
				Solution.PropagateSettingsChangesCrossDomains<Settings>();
			}
		}

		private void FeaturesFilter(object sender, FilterEventArgs e)
		{
			Controller.Feature feature = e.Item as Controller.Feature;
			e.Accepted = feature != null && feature.IsVisible && (Settings.Default.DisplayUnknownFeatures || !feature.IsUnknown);
		}

		[DebuggerNonUserCode]
		[GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
		public void InitializeComponent()
		{
			if (!_contentLoaded)
			{
				_contentLoaded = true;
				Uri resourceLocator = new Uri("/MotionPerfect;component/featurecodes/featureconfigurationwindow.xaml", UriKind.Relative);
				Application.LoadComponent(this, resourceLocator);
			}
		}

		[DebuggerNonUserCode]
		[GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
		[EditorBrowsable(EditorBrowsableState.Never)]
		void IComponentConnector.Connect(int connectionId, object target)
		{
			switch (connectionId)
			{
			case 2:
				__controllerType = (TextBox)target;
				break;
			case 3:
				((Button)target).Click += Botton_CopyControllerTypeToClipboard;
				break;
			case 4:
				__controllerSecurityCode = (TextBox)target;
				break;
			case 5:
				((Button)target).Click += Botton_CopyControllerCodeToClipboard;
				break;
			case 6:
				((Hyperlink)target).Click += MoreInfo_Hyperlink_Click;
				break;
			case 7:
				__DisplayAllFeatures = (CheckBox)target;
				__DisplayAllFeatures.Checked += DisplayAllFeatures_CheckedUnchecked;
				__DisplayAllFeatures.Unchecked += DisplayAllFeatures_CheckedUnchecked;
				break;
			case 8:
				__FeatureSelectionContainer = (DataGrid)target;
				__FeatureSelectionContainer.BeginningEdit += Cell_BeginningEdit;
				__FeatureSelectionContainer.CellEditEnding += Cell_EditEnding;
				__FeatureSelectionContainer.PreparingCellForEdit += Cell_PrepareForEdit;
				break;
			case 11:
				__columnCode = (DataGridTemplateColumn)target;
				break;
			case 14:
				((MenuItem)target).Click += ImportFile_Click;
				break;
			case 15:
				((MenuItem)target).Click += ChangeFile_Click;
				break;
			case 16:
				((MenuItem)target).Click += NewFile_Click;
				break;
			case 17:
				((MenuItem)target).Click += DefaultFile_Click;
				break;
			case 18:
				((Button)target).Click += Button_OkClick;
				break;
			default:
				_contentLoaded = true;
				break;
			}
		}
	}
}

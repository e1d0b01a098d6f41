using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using Jalvador.Themes;

namespace Jalvador.MotionPerfect
{
	/// <summary>
	/// The recent work (projects, direct connections, robot projects) to pick one to open again.
	/// </summary>
	public partial class HistoryWindow : TWindow
	{
		private readonly MainWindow _mainWindow;

		/// <summary>
		/// The entry chosen; null opens the project browser instead.
		/// </summary>
		public WorkHistoryEntry SelectedItem
		{
			get { return __list.SelectedItem as WorkHistoryEntry; }
		}

		public IEnumerable<WorkHistoryEntry> Entries { get; private set; }

		public HistoryWindow(MainWindow mainWindow)
		{
			_mainWindow = mainWindow;
			Owner = mainWindow;
			Entries = WorkHistory.ProjectItems.Concat(WorkHistory.DcItems).Concat(WorkHistory.URPItems).ToList();
			DataContext = this;
			InitializeComponent();
		}

		private void OnOpen_Click(object sender, RoutedEventArgs e)
		{
			DialogResult = true;
		}

		private void OnBrowse_Click(object sender, RoutedEventArgs e)
		{
			__list.SelectedItem = null;
			DialogResult = true;
		}

		private void OnList_MouseDoubleClick(object sender, MouseButtonEventArgs e)
		{
			if (SelectedItem != null)
				DialogResult = true;
		}
	}
}

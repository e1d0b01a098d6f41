using System.Collections.Generic;
using System.Windows.Controls;
using Jalvador.SharedLibrary.Interfaces;

namespace Jalvador.MotionPerfect
{
	/// <summary>
	/// Detail of the replace report: the results whose matches were not replaced, each as its
	/// document name, location and status. Selecting an entry goes to it.
	/// </summary>
	public class FindReplaceNotReplaced : UserControl
	{
		public FindReplaceNotReplaced(int allMatches, List<IFindReplaceResult> notReplaced)
		{
			var list = new ListBox { MaxHeight = 300 };
			foreach (var result in notReplaced)
			{
				list.Items.Add(new ListBoxItem { Content = string.Format("{0} {1} ({2})", result.DocumentName, result.DocumentLocation, result.Status), Tag = result });
			}
			list.SelectionChanged += (s, e) => ((list.SelectedItem as ListBoxItem)?.Tag as IFindReplaceResult)?.Select();

			var panel = new StackPanel();
			panel.Children.Add(new TextBlock { Text = LocalResources.StringTable.StrFollowingMatchesWereNotReplaced_ });
			panel.Children.Add(list);
			Content = panel;
		}
	}
}

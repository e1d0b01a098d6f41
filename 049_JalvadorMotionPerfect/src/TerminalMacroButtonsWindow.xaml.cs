/*
 * Lets the user edit a list of macro buttons in a data grid (__ButtonList) while a toolbar
 * (__Toolbar) shows the same ButtonList collection as buttons. Incoming items are copied into
 * ButtonList, and each add, remove or move of that collection sets _dataChanged, which OK returns
 * as the DialogResult; edits to an item's properties alone leave the flag unchanged. Clicking a
 * toolbar button selects its row, and dragging toolbar buttons reorders them through a ButtonDrag
 * helper whose drop data is handled in Toolbar_Drop.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

using Jalvador.SharedLibrary;
using Jalvador.Themes;
using Jalvador.UI;

namespace Jalvador.MotionPerfect
{
   /// <summary>
   /// Interaction logic for TerminalMacroButtonsWindow.xaml
   /// </summary>
   public partial class TerminalMacroButtonsWindow : TWindow, INotifyPropertyChanged, IHelp
   {

      public TerminalMacroButtonsWindow(IEnumerable<ButtonData> buttons)
      {
         ButtonList = new ObservableCollection<ButtonData>();
         ButtonList.CollectionChanged += (s, e) => _dataChanged = true;

         DataContext = this;
         InitializeComponent();
         if (buttons != null)
         {
            foreach (ButtonData b in buttons)
            {
               // Each item is copied, so grid edits change the copies and not the caller's
               // objects.
               ButtonList.Add(new ButtonData(b));
            }
         }
         __ButtonList.ItemsSource = ButtonList;
         __Toolbar.ItemsSource = ButtonList;
      }

      public event PropertyChangedEventHandler PropertyChanged;

      protected void NotifyPropertyChanged(string propertyName)
      {
         if (PropertyChanged != null)
            PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
      }

      public string HelpKeyword => "MotionPerfect/Terminal";

      public ObservableCollection<ButtonData> ButtonList { get; private set; }

      bool _dataChanged;

      void CompleteEditing()
      {
         // Commits the pending row edit so that typed text reaches the ButtonData before the list
         // changes or the dialog closes.
         __ButtonList.CommitEdit(DataGridEditingUnit.Row, true);
         __ButtonList.UnselectAllCells();
      }

      private void ButtonOk_Click(object sender, RoutedEventArgs e)
      {
         CompleteEditing();

         DialogResult = _dataChanged;
         Close();
      }

      private void ButtonToolBar_Click (object sender, RoutedEventArgs e)
      {
         if (sender is Button button)
         {
            // A toolbar button's DataContext is the same ButtonData object that forms its grid
            // row, so assigning it selects that row.
            __ButtonList.SelectedItem = button.DataContext;
            __ButtonList.ScrollIntoView(button.DataContext);
         }
      }
      /// <summary>
      /// Depth-first search of the visual tree that returns the first FrameworkElement whose
      /// DataContext is data, checking the parent before its children, or null if none matches.
      /// </summary>
      FrameworkElement GetDataContainerChild(DependencyObject parent, object data)
      {
         if (parent is FrameworkElement fe && fe.DataContext == data)
            return fe;
         int childcount = VisualTreeHelper.GetChildrenCount(parent);
         for (int i = 0; i < childcount; ++i)
         {
            DependencyObject child = VisualTreeHelper.GetChild(parent, i);
            fe = GetDataContainerChild(child, data);
            if (fe != null)
               return fe;
         }
         return null;
      }

      private void ButtonAdd_Click(object sender, RoutedEventArgs e)
      {
         CompleteEditing();
         ButtonData bd = new ButtonData(Jalvador.MotionPerfect.LocalResources.StringTable.StrButton, null, true);
         ButtonList.Add(bd);
         __Toolbar.InvalidateMeasure();
         __ButtonList.SelectedItem = bd;
         // Layout is updated so the new row has a container before it is scrolled into view and
         // given the current cell in column 1.
         __ButtonList.UpdateLayout();
         __ButtonList.ScrollIntoView(__ButtonList.Items[__ButtonList.Items.Count - 1]);
         __ButtonList.CurrentCell = new DataGridCellInfo(bd, __ButtonList.Columns[1]);
         __ButtonList.Focus();
         // BeginEdit is queued at Background priority so it runs after the higher-priority work
         // already queued, such as layout and focus.
         Dispatcher.BeginInvoke((Action)(() =>
        {
           __ButtonList.BeginEdit();
        }), System.Windows.Threading.DispatcherPriority.Background);
      }

      private void ButtonDelete_Click(object sender, RoutedEventArgs e)
      {
         ButtonData [] bdList = __ButtonList.SelectedItems.OfType<ButtonData>().ToArray();
         if (bdList == null || bdList.Length == 0)
            return;
         // The position of the last entry in SelectedItems is taken before removal and clamped
         // afterwards, e.g. five rows with rows 3 then 4 selected gives index 4, which becomes
         // Items[2].
         int index = __ButtonList.Items.IndexOf(bdList.Last());
         foreach (ButtonData bd in bdList)
         {
            ButtonList.Remove(bd);
         }
         if (__ButtonList.Items.Count > 0)
         {
            __ButtonList.SelectedItem = __ButtonList.Items[index >= __ButtonList.Items.Count ? __ButtonList.Items.Count - 1 : index];
         }
      }

      #region buttonDrag
      private Point _dragStartPoint;

      ButtonDrag _dragManager;
      bool _isDragging;

      private void Toolbar_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
      {
         _dragStartPoint = e.GetPosition(null);
         _trackDragging = true;
      }

      /// <summary>
      /// Set on each mouse-down and cleared once a drag has been started, so a single press starts
      /// at most one drag.
      /// </summary>
      bool _trackDragging = true;

      private void Toolbar_MouseMove(object sender, MouseEventArgs e)
      {
         if (e.LeftButton == MouseButtonState.Pressed && !_isDragging && _trackDragging)
         {
            Point position = e.GetPosition(null);
            // A drag begins only after the pointer moves farther than the system drag threshold on
            // either axis.
            if (Math.Abs(position.X - _dragStartPoint.X) > SystemParameters.MinimumHorizontalDragDistance || Math.Abs(position.Y - _dragStartPoint.Y) > SystemParameters.MinimumVerticalDragDistance)
            {
               ItemsControl iic = sender as ItemsControl;
               Button button = ButtonDrag.FindAnchestor<Button>((DependencyObject)e.OriginalSource);
               _isDragging = true;
               // The toolbar is passed as both source and target; the drag flags are reset right
               // after the helper is constructed.
               _dragManager = new ButtonDrag(e, iic, iic, button);
               _dragManager = null;
               _isDragging = false;
               _trackDragging = false;
            }
         }
      }

      private void Toolbar_Drop(object sender, DragEventArgs e)
      {
         if (e.Data.GetDataPresent("ButtonDropData"))
         {
            ButtonDrag.ButtonDropData data = e.Data.GetData("ButtonDropData") as ButtonDrag.ButtonDropData;
            if (data.DropTarget != null && (data.DropTarget is Button) && data.DraggedElement is Button)
            {
               ButtonData bdTarget = (data.DropTarget as Button).DataContext as ButtonData;
               ButtonData bdSource = (data.DraggedElement as Button).DataContext as ButtonData;
               if (bdTarget != null && bdSource != null && bdTarget != bdSource)
               {
                  // The index is adjusted so the source lands on the dropped side: in A B C D,
                  // dropping D on B's right gives index 2 and A B D C; dropping A on C's left
                  // gives index 1 and B A C D.
                  int index = ButtonList.IndexOf(bdTarget);
                  int oldIndex = ButtonList.IndexOf(bdSource);
                  //moving up
                  if (data.TargetDropSide == HorizontalAlignment.Right && oldIndex > index)
                     ++index;
                  //moving down
                  if (data.TargetDropSide == HorizontalAlignment.Left && oldIndex < index)
                     --index;

                  if (index >= ButtonList.Count)
                     index = ButtonList.Count - 1;
                  if (index < 0)
                     index = 0;

                  if (oldIndex != index)
                  {
                     // The move runs later on the dispatcher, after this drop handler returns, and
                     // then the moved item is reselected in the grid.
                     Dispatcher.BeginInvoke((Action)(() =>
                     {
                        ButtonList.Move(oldIndex, index);
                        __ButtonList.SelectedItem = bdSource;
                     }));
                  }
               }
            }
         }
         e.Handled = true;
      }

      #endregion
   }
}

/*
 * Code-behind for the six-axis robot editing panel, whose data context is a RoboDefModifier. Each
 * axis combo box is fed the matching AxesInUse row once both the axis and the model can be
 * reached. Validation errors raised by bound controls are collected per control. The first of them
 * is published through the Error dependency property that the property window binds to. The tab,
 * axis list and axis panel selections are saved and restored through UIMemo, so the panel reopens
 * as it was left.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.ComponentModel;
using Jalvador.BaseLib;
using Jalvador.SharedLibrary;
using RD = Jalvador.PlugIns.RoboTool.RoboData.RobotDef;
using My = Jalvador.PlugIns.RoboTool.Robot6Axis;

namespace Jalvador.PlugIns.RoboTool
{
	partial class Panel_Robot6Axis:IRobotPanel
	{
      private static Type _myType = typeof(Panel_Robot6Axis);
      public static readonly DependencyProperty ErrorProperty
         = DependencyProperty.Register("Error", typeof(string), _myType, new PropertyMetadata(String.Empty));

      public RoboDefModifier Result
      {
         get
         {
            return this.GetDataContext<RoboDefModifier>();
         }
      }
      public Panel_Robot6Axis()
      {
         // Selecting index 0 on each non-null context change makes a newly shown robot start on
         // its first axis; a null context leaves the selection untouched.
         DataContextChanged += (s, e) =>
         {
            if (DataContext != null)
            {
               __AxesList.SelectedIndex = 0;
            }
         };

         InitializeComponent();

      }
      public void OnAxisComboBox_Loaded(object sender, EventArgs e)
      {
         // The combo box's data context is the axis it edits, and its Index picks the matching
         // AxesInUse row, so an axis with Index 2 lists row 2's candidates.
         My.MyAxis axis = sender.GetDataContext<My.MyAxis>();
         RoboDefModifier defm = this.Result;
         if( axis != null && defm != null)
         {
            (sender as ComboBox).ItemsSource = defm.AxesInUse[axis.Index];
         }
         else
         {
            // デフォルトのバインドは(Before Loaded)では設定されないので、
            // 後で(低い優先度で)もう一度チェックする。
            Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Input, 
               new EventHandler(this.OnAxisComboBox_Loaded), sender, new object[] { e });
         }
      }
      public void OnAxisComboBox_DropDownOpened(object sender, EventArgs e)
      {
         ComboBox cb = sender as ComboBox;

         // 生データはIsInUseが排他的になっているので、
         // リストが開かれるたびにリフレッシュしなければならない。
         ICollectionView view = cb == null ? null : System.Windows.Data.CollectionViewSource.GetDefaultView(cb.ItemsSource);
         if (view != null)
         {
            view.Refresh();
         }
      }
      public string Error
      {
         get { return (string)GetValue(ErrorProperty); }
         private set { SetValue(ErrorProperty, value); }
      }

      private void OnValidationError(object sender, ValidationErrorEventArgs e)
      {
         if (e.Action == ValidationErrorEventAction.Added)
         {
            // Only the first Added event for a control records text; later changes for a control
            // already in the map are refreshed in the other branch.
            if (_errors.ContainsKey(sender) == false)
            {
               IEnumerable<ValidationError> sourceErrors = Validation.GetErrors(sender as DependencyObject);
               _errors[sender] = sourceErrors.First().ErrorContent.ToString();
            }
         }
         else
         {
            // OnTextChangedでClearをするとErrorが発生しないことがあるらしい。
            if (Validation.GetHasError(sender as DependencyObject) == false)
            {
               // A removal can arrive while the control still has other errors, so the entry is
               // dropped only when none remain and is otherwise replaced with the current first
               // error.
               _errors.Remove(sender);
            }
            else
            {
               IEnumerable<ValidationError> sourceErrors = Validation.GetErrors(sender as DependencyObject);
               _errors[sender] = sourceErrors.First().ErrorContent.ToString();
            }
         }

         if (this.Result != null)
         {
            // Error is updated only while a model is attached; with several failing controls, the
            // shown text is whichever entry the dictionary yields first, and it becomes null once
            // all are cleared.
            this.Error = _errors.Any() ? _errors.First().Value : null;
         }
      }
      /// <summary>
      /// Keyed by the control that raised the error, so each control contributes at most one
      /// message.
      /// </summary>
      Dictionary<object, string> _errors = new Dictionary<object, string>();

      public object StoreUIMemo()
      {
         // The selectors name the tab control, axis list and axis parameter panel by their element
         // names; Restore applies the memo back to this panel.
         UIMemo m = new UIMemo(
            this,
            new UIMemo.IndexSelector("__tab"),
            new UIMemo.IndexSelector("__AxesList"),
            new AxisParametersPanel.MultiSelectorMemo("__AxisPanel")
            );

         return m;
      }

      public void RestoreUIMemo(object memo)
      {
         UIMemo m = memo as UIMemo;
         if (m != null)
         {
            m.Restore(this);
         }
      }
   }
}

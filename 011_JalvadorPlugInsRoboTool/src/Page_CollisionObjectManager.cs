/*
 * Shows the controller's collision objects in a data grid and lets the user edit or delete them.
 * Each change is written to the controller through the command queue inside a cancelable
 * background operation. Delete and Modify are routed commands gated by IsReadOnly and the grid
 * selection. Before acting, both check that no robot is moving and that none of the affected
 * objects is active on a defined robot, passing a callback that can deactivate active ones. An
 * edit opens a property window, and the local object is updated only after the controller write
 * succeeds. Changes to the millimeter or degree digit settings trigger a single deferred refresh
 * of the grid's view.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using Jalvador.BaseLib;
using Jalvador.CommunicationsLibrary;
using Jalvador.SharedLibrary;
using System.ComponentModel;
using Microsoft.Win32;

using System.Collections.Generic;

namespace Jalvador.PlugIns.RoboTool
  {
    /// <summary>
    /// Interaction logic for Page_CollisionObjectManager.xaml
    /// </summary>
    public partial class Page_CollisionObjectManager : UserControl
      {
        #region Dependency properties

        private static System.Type ThisType = typeof(Page_CollisionObjectManager);
        public static readonly System.Windows.DependencyProperty IsReadOnlyProperty =
            System.Windows.DependencyProperty.Register("IsReadOnly", typeof(bool), ThisType,
                new System.Windows.PropertyMetadata(BaseLib.BoxedBool.False));

        public bool IsReadOnly
          {
            get
              {
                return (bool)GetValue(IsReadOnlyProperty);
              }
            set
              {
                SetValue(IsReadOnlyProperty, value);
              }
          }

        #endregion // Dependency properties

        #region Delete Command

        public static RoutedUICommand Cmd_Delete = new RoutedUICommand(Jalvador.SharedLibrary.Properties.Localizable.StrDelete, "Cmd_Delete", ThisType);

        private void Cmd_Delete_CanExecute(object sender, CanExecuteRoutedEventArgs e)
          {
            // Enabled for any non-empty selection, because delete handles several objects at once,
            // unlike modify.
            e.CanExecute = !IsReadOnly && __dataGrid.SelectedIndex > -1;
          }

        private void Cmd_Delete_Executed(object sender, ExecutedRoutedEventArgs e)
          {
            if (__dataGrid.SelectedIndex < 0)
                return; 

            // OfType is deferred, so each later enumeration reads the grid's selection as it is at
            // that moment.
            IEnumerable<RoboData.CollisionObject> selected = __dataGrid.SelectedItems.OfType<RoboData.CollisionObject>();
            
            var data = this.GetDataContext<RoboDataService>();
            if (data == null)
              return;
            // Both checks run before the confirmation prompt, so the user isn't asked to confirm a
            // delete that can't go ahead.
            if (!data.EnsureNoRobotMovement(null) ||
                !EnsureNotActive(selected, data))
              {
                return;
              }

            if (RoboToolMainControl.AskConfirmDelete(this))
              {
                RemoveCollisionObjects(selected);
              }
          }

        /// <summary>
        /// Modify needs exactly one selected row, so a multi-row selection disables it while delete
        /// stays enabled.
        /// </summary>
        private bool CanModify()
          {
            return (!IsReadOnly) && (__dataGrid.SelectedItems.Count == 1);
          }

        #endregion // Delete Command

        #region Modify Command

        public static RoutedUICommand Cmd_Modify = new RoutedUICommand(Jalvador.SharedLibrary.Properties.Localizable.StrModify_, "Cmd_Modify", ThisType);

        private void Cmd_Modify_CanExecute(object sender, CanExecuteRoutedEventArgs e)
          {
            e.CanExecute = CanModify();
          }

        private void Cmd_Modify_Executed(object sender, ExecutedRoutedEventArgs e)
          {
            RoboData.CollisionObject collObj = __dataGrid.SelectedValue as RoboData.CollisionObject;

            if (collObj == null)
                return;

            EditCollisionObject(collObj, null);
          }

        /// <summary>
        /// focusedMember is the member of the double-clicked grid column, or null when the Modify
        /// command is used; it is passed on to the property window.
        /// </summary>
        void EditCollisionObject(RoboData.CollisionObject collObj, string focusedMember)
          {
            var service = this.GetDataContext<RoboDataService>();
            if (!service.EnsureNoRobotMovement(null) ||
                !EnsureNotActive(collObj, service))
              {
                return;
              }

            RoboData robotData = service.ControllerData;

            // The window receives the whole list of collision objects together with the index of
            // the one being edited, and attachment editing is turned off.
            var dlg = new CollisionObjectPropertyWindow(service, robotData.CollisionObjects, collObj.Index, focusedMember)
            {
              Owner = Window.GetWindow(this),
              BtnOKContent = Properties.Localizable.StrApply,
              EditAttached = false,
              Title = Properties.Localizable.StrCollisionObject,
              TitleWithIndex = string.Format(Properties.Localizable.StrCollisionObject_0_, collObj.Index)
            };
            // Only an object that is invalid and has no name gets a generated name; a valid or
            // named object keeps its own name.
            if (!dlg.Result.IsValid && string.IsNullOrEmpty(dlg.Result.Name))
              {
                /* initialize with the next free name, numbered after the object frames */
                dlg.Result.Name = _nextNameHelper.GetNextName(collObj.Index, robotData.ObjectFrames);
              }

            // ShowChildDialog returns a nullable bool. Only true applies the result; false or null
            // discards it.
            if (MPSingletons.MainWindow.ShowChildDialog(this, dlg, true, Jalvador.Themes.WindowLocation.Center) == true)
              {
                // apply changes
                ApplyChanges(collObj, dlg.Result);
              }
          }

        /// <summary>
        /// Handles a double-click by walking up the visual tree from the clicked element to the
        /// nearest cell or column header. A header stops the walk but is not a cell, so nothing
        /// opens. A click outside both reaches null and the handler returns.
        /// </summary>
        void DataGrid_MouseDoubleClick(object sender, MouseButtonEventArgs e)
          {
            if (__dataGrid.SelectedItem == null || !CanModify())
                return;

            RoboData.CollisionObject collObj = (__dataGrid.SelectedItem as RoboData.CollisionObject);

            DependencyObject originalSource = (DependencyObject)e.OriginalSource;
            while ((originalSource != null) &&
                  !(originalSource is DataGridCell) && !(originalSource is DataGridColumnHeader))
              {
                originalSource = VisualTreeHelper.GetParent(originalSource);
              }
            if (originalSource == null)
                return;


            DataGridCell cell;

            if ((cell = originalSource as DataGridCell) != null)
              {
                string focusedMember = null;
                DataGridColumn column;

                if ((column = cell.Column) != null)
                  {
                    // The member bound to the clicked column is passed on as the field to focus in
                    // the editor.
                    focusedMember = column.GetMemberName();
                  }

                EditCollisionObject(collObj, focusedMember);
              }
          }

        #endregion Modify Command

        #region properties window

        /// <summary>
        /// written stays false when the checks inside the operation fail, so target keeps its old
        /// values in that case.
        /// </summary>
        void ApplyChanges(RoboData.CollisionObject target, RoboData.CollisionObject newData)
          {
            MPSingletons.MainWindow.RunTryCatchBlock(() =>
              {
                RoboDataService data = this.GetDataContext<RoboDataService>();
                bool written = false;
                CancelableOperation.ExecuteInThread(oc =>
                {

                  // The checks are repeated inside the operation with its own context, so they
                  // hold at the moment of writing rather than only when the window opened.
                  if (!data.EnsureNoRobotMovement(oc) ||
                      !EnsureNotActive(target, data))
                    {
                      return;
                    }

                  CancelableOperation.Progress.LogMessage(Jalvador.PlugIns.RoboTool.Properties.Localizable.StrWritingControllerData_);

                  var cmdq = MPSingletons.CommandQueue;
                  // newData is converted into a new communication structure for ExecuteSet; a
                  // false result raises the context's command error before written is set.
                  robo_data.named_orientation_and_size_t data_tmp = new robo_data.named_orientation_and_size_t();
                  newData.ToCommData(data_tmp);
                  if (!COLLISION_OBJECT.ExecuteSet(cmdq, data_tmp, oc))
                    {
                      oc.ThrowCommandError();
                    }
                  written = true;

                }, new SimpleCommunicationsContext(), 500);
                // The local copy is updated after the thread operation returns, and only when the
                // controller write succeeded.
                if (written)
                    target.Set(newData);
              });
          }

        private void RemoveCollisionObjects(IEnumerable<RoboData.CollisionObject> selected)
          {
            MPSingletons.MainWindow.RunTryCatchBlock(() =>
              {
                var cmdq = MPSingletons.CommandQueue;

                RoboDataService data = this.GetDataContext<RoboDataService>();
                if (data == null)
                    return;

                CancelableOperation.ExecuteInThread(oc =>
                  {
                    if (!data.EnsureNoRobotMovement(oc))
                      {
                        return;
                      }

                    CancelableOperation.Progress.LogMessage(Jalvador.PlugIns.RoboTool.Properties.Localizable.StrWritingControllerData_);

                    // When the selection has as many objects as the maximum, one delete-all
                    // command is sent. Otherwise each valid item gets its own ExecuteDelete and
                    // invalid items are skipped; for example, selecting two valid objects and one
                    // invalid object sends two delete commands.
                    if (selected.Count() == RoboData.MaxCollisionObjects)
                      {
                        if (!COLLISION_OBJECT.ExecuteDeleteAll(cmdq, oc))
                          {
                            oc.ThrowCommandError();
                            return;
                          }
                      }
                    else
                      {
                        // ToArray takes a fixed copy of the selection before the loop, so the
                        // commands are sent for one settled set of objects.
                        foreach (var msItem in selected.OfType<RoboData.CollisionObject>().ToArray())
                          {
                            if (msItem.IsValid)
                              {
                                if (!COLLISION_OBJECT.ExecuteDelete(cmdq, msItem.Index, oc))
                                  {
                                    oc.ThrowCommandError();
                                  }
                              }
                          }
                      }

                  }, new SimpleCommunicationsContext(), 500);
              });
          }
        #endregion // properties window

        #region Construction

        public Page_CollisionObjectManager()
          {
            // On each DataContext change the grid rebinds to the controller's collision objects
            // and selects the first valid one, or the first entry when none is valid. Without
            // controller data the grid is cleared.
            DataContextChanged += (s, e) =>
              {
                var service = this.GetDataContext<RoboDataService>();
                RoboData robotData = (service == null) ? null : service.ControllerData;

                if (robotData != null)
                  {
                    __dataGrid.ItemsSource = robotData.CollisionObjects;
                    __dataGrid.SelectedItem = robotData.CollisionObjects.FirstOrDefault(f => f.IsValid) ?? robotData.CollisionObjects[0];
                  }
                else
                  {
                    __dataGrid.ItemsSource = null;
                  }
              };

            InitializeComponent();

            // A weak handler is used so that the shared settings object does not keep this page
            // alive through its event.
            WeakEventManager<System.Configuration.ApplicationSettingsBase, PropertyChangedEventArgs>.AddHandler(
                SharedLib_SettingsProxy.SharedLibSettingsInstance, "PropertyChanged", OnSettings_PropertyChanged);
          }

        ~Page_CollisionObjectManager()
          {
            WeakEventManager<System.Configuration.ApplicationSettingsBase, PropertyChangedEventArgs>.RemoveHandler(
                SharedLib_SettingsProxy.SharedLibSettingsInstance, "PropertyChanged", OnSettings_PropertyChanged);
          }

        void OnSettings_PropertyChanged(object sender, PropertyChangedEventArgs e)
          {
            // Only the two digit-count settings are relevant to the view; all other settings
            // changes are ignored.
            if (e.PropertyName == "NumDigitsMillimeters_d3" || e.PropertyName == "NumDigitsDegrees_d2")
              {
                DeferedRefresh();
              }
          }

        /// <summary>
        /// Prevents queuing more than one refresh: it is set when a refresh is posted and cleared
        /// when that refresh runs.
        /// </summary>
        private bool _refreshDeferred = false;

        void DeferedRefresh()
          {
            if (_refreshDeferred == false)
              {
                _refreshDeferred = true;
                // Background priority lets pending work of higher priority run first. Two settings
                // changes in a row, such as both digit counts, post only one refresh.
                this.Dispatcher.BeginInvoke(DispatcherPriority.Background, (Action)(() => { RefreshView(); }));
              }
          }

        void RefreshView()
          {
            _refreshDeferred = false;
            // Refreshing the default collection view re-evaluates the rows without rebinding. With
            // no ItemsSource the view is null and nothing happens.
            var view = CollectionViewSource.GetDefaultView(__dataGrid.ItemsSource);
            if (view != null)
                view.Refresh();
          }

        NextNameHelper _nextNameHelper = new NextNameHelper("co", 1);

        #endregion // Construction

        #region Helpers

        private bool EnsureNotActive(RoboData.CollisionObject collObj, RoboDataService data)
          {
            return EnsureNotActive(new[] { collObj }, data);
          }

        /// <summary>
        /// Delegates to a shared EnsureNotActive helper. It passes the object indexes, a test for
        /// each robot and index pair, two localized message strings, and a callback that
        /// deactivates the active objects.
        /// </summary>
        private bool EnsureNotActive(IEnumerable<RoboData.CollisionObject> collObjs, RoboDataService data)
          {
            return this.EnsureNotActive(collObjs.Select(co => co.Index),
                              data,
                              (r, coIndex) =>
                              {
                                // An object is active on a robot when its bit is set in that
                                // robot's active mask. For example, index 3 gives mask 8 (binary
                                // 1000), and the object is active if that bit is set; robots that
                                // aren't defined never count.
                                int mask = (1 << coIndex);
                                return r.IsDefined && ((r.DynamicData.ActiveCollisionObjectMask & mask) == mask);
                              },
                              Properties.Localizable.StrActiveCollisionObject,
                              Properties.Localizable.StrCollisionObject_0_IsActiveForRobot_1_,
                              lst =>
                              {
                                // The callback receives pairs of an object key and the indexes of
                                // the robots it is active on. It sends one deactivate command per
                                // robot, addressing each robot by its first axis. The first
                                // failure throws with the controller's error text and stops the
                                // remaining commands.
                                CancelableOperation.ExecuteInThread(oc =>
                                {
                                  foreach (var msData in lst)
                                    {
                                      int toolId = msData.Key;
                                      foreach (int ri in msData.Value)
                                        {
                                          int axis = data.ControllerData.Robots[ri].FirstAxis;
                                          if (!COLLISION_OBJECT.ExecuteDeactive(MPSingletons.CommandQueue, toolId, axis, oc))
                                            {
                                              throw new ApplicationException(oc.Error.ErrorString);
                                            }
                                        }
                                    }
                                }, new SimpleCommunicationsContext(), 500);
                              });
          }
        #endregion // Helpers
      }
  }

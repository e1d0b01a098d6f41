/*
 * Provides the dialog content in which the user picks an action for each differing sync item, and
 * reports whether those choices were confirmed. DisplayUI runs on the main window's UI context and
 * builds this control inside a blank message box. Before showing it, DisplayUI pre-fills
 * unresolved items from a remembered choice map keyed by item name. After the box closes it reads
 * Canceled; on confirm it writes each unresolved item's action back into that map and returns
 * true. The per-item buttons set an action through SetItemAction, which re-evaluates whether the
 * synchronize button may be enabled.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using Pelrorix.Windows.Controls;
using Jalvador.BaseLib;
using Jalvador.SharedLibrary;
using Act = Jalvador.PlugIns.RoboTool.DataSync.SyncItem.Action;

namespace Jalvador.PlugIns.RoboTool
  {
    /// <summary>
    /// User control to lists the items that differ between the ROBOT,TOOL and FRAME definitions
    /// of controller and of the program. The user has a choice for each entity (<see cref="DataSync.SyncItem"/>)
    /// what to do about it. It's like a RMB menu but not perse with actions but
    /// with resulting  where and how to sync.
    ///
    /// One of the options is to preserve the definition on the controller and change the definition
    /// in the program to the controller.
    ///
    /// The user can also choose to remove an entity from the application
    /// </summary>
    internal partial class DataSyncActionUI : System.Windows.Controls.UserControl
      {
        #region Members

        /// <summary>
        /// Dialog that hosts this control; closing its TaskDialogWindow ends the message box that
        /// DisplayUI shows.
        /// </summary>
        private readonly TaskDialog _parentWindow;

        #endregion // Members

        #region Dependency properties

        public static readonly DependencyProperty IsReadyToSyncProperty = DependencyProperty.Register("IsReadyToSync",
                                                                                                      typeof (bool),
                                                                                                      typeof (DataSyncActionUI),
                                                                                                      new PropertyMetadata(BoxedBool.False));

        /// <summary>
        /// The constructor copies the items into a new observable collection, so the caller's
        /// sequence itself is not changed. The SyncItem objects are shared, however, so an action
        /// chosen here is visible through the caller's references.
        /// </summary>
        public static readonly DependencyProperty SyncItemsProperty = DependencyProperty.Register("SyncItems",
                                                                                                  typeof (ObservableCollection<DataSync.SyncItem>),
                                                                                                  typeof (DataSyncActionUI),
                                                                                                  new PropertyMetadata(null));

        #endregion // Dependency properties

        #region Properties

        public bool IsReadyToSync
          {
            get
              {
                return (bool)GetValue(IsReadyToSyncProperty);
              }
            set
              {
                SetValue(IsReadyToSyncProperty, value);
              }
          }

        public ObservableCollection<DataSync.SyncItem> SyncItems
          {
            get
              {
                return (ObservableCollection<DataSync.SyncItem>)GetValue(SyncItemsProperty);
              }
            set
              {
                SetValue(SyncItemsProperty, value);
              }
          }

        #endregion // Properties

        #region Construction

        public DataSyncActionUI(TaskDialog parentWindow, IEnumerable<DataSync.SyncItem> syncItems)
          {
            _parentWindow = parentWindow;

            SyncItems = new ObservableCollection<DataSync.SyncItem>(syncItems);

            // The DataContext is set before InitializeComponent so that the XAML bindings resolve
            // against this control.
            DataContext = this;

            InitializeComponent();

            /* Close signaling Synchronize to continue with the defined choices in SyncItems */
            __buttonSynchronizeAdvanced.Click += (a, b) =>
                                                   {
                                                     // Confirming is the only path that clears Canceled.
                                                     // The button is enabled only when UpdateButtonStates
                                                     // finds that every unresolved item has an action.
                                                     Canceled = false;
                                                     _parentWindow.TaskDialogWindow.Close();
                                                   };

            __buttonCancel.Click += (a, b) =>
                                                   {
                                                     // Cancel resets every unresolved item to Undefined
                                                     // and closes with Canceled set to true, so no
                                                     // partial choice survives.
                                                     ApplyToAllAndClose(Act.Undefined, true);
                                                   };

            // Starts as true so that closing the dialog by any route other than the synchronize
            // button counts as a cancel.
            Canceled = true; /* dialog was just started */

            UpdateButtonStates();
          }

        /// <summary>
        /// Only items with NeedsResolve are touched; all other items keep the DoNothing they
        /// received in their constructor.
        /// </summary>
        void ApplyToAllAndClose(DataSync.SyncItem.Action action, bool canceled)
          {
            foreach (var item in SyncItems)
              {
                if (item.NeedsResolve)
                  {
                    item.SelectedAction = action;
                  }
              }
           
            Canceled = canceled;
            _parentWindow.TaskDialogWindow.Close();
          }

        #endregion // Construction

        #region Body

        public bool Canceled
          {
            get;
            private set;
          }

        public static bool DisplayUI(Window parentWindow, IEnumerable<DataSync.SyncItem> syncItems, ref Dictionary<string, Act> lastChoice)
          {
            bool result = false;
            // A ref parameter can't be captured by a lambda, so the map is copied into a local.
            // The lambdas below use that local, and it is written back to the caller at the end,
            // possibly as a new dictionary. On cancel the method returns false and the map stays
            // as it was.
            Dictionary<string, Act> lastChoiceParam = lastChoice;

            UIExtensions.ExecuteInUIContext(MPSingletons.MainWindow.Window, ()=>

              {
                DataSyncActionUI content = null;

                MPMessageBox.Show(/*owner*/parentWindow, (init) =>
                  {
                    init.outlook = MPMessageBox.Outlook.Blank;
                    init.header = Jalvador.PlugIns.RoboTool.Properties.Localizable.StrDifferencesFound;

                    content = new DataSyncActionUI(init.dlg, syncItems);
                    init.content = content;

                    init.footerIcon = TaskDialogIcon.Information;
                    init.button = TaskDialogButton.None;
                    init.defaultResult = TaskDialogResult.Cancel;
                    init.closeOnDisconnect = true;

                    // Remembered actions are applied only to items that need resolving and whose
                    // Name is a key in the map. For example, an entry under the tools item's name
                    // preselects its action, while items without an entry stay Undefined.
                    if (lastChoiceParam != null)
                      {
                        foreach (var syncItem in content.SyncItems)
                          {
                            Act lastAct;

                            if (syncItem.NeedsResolve && lastChoiceParam.TryGetValue(syncItem.Name, out lastAct))
                              {
                                syncItem.SelectedAction = lastAct;
                              }
                          }
                      }

                    // Called again because the preselected actions may already resolve every item,
                    // which enables the synchronize button right away.
                    content.UpdateButtonStates();
                  });

                // Reached after Show returns. content is assigned inside the init callback, so
                // this check depends on that callback having run.
                if (!content.Canceled)
                  {
                    if (lastChoiceParam == null)
                      {
                        // Created on demand so that the caller receives a map after the first
                        // confirmed dialog, even if it passed null.
                        lastChoiceParam = new Dictionary<string, Act>();
                      }

                    foreach (var item in content.SyncItems)
                      {
                        if (item.NeedsResolve)
                          {
                            // Indexer assignment overwrites an earlier choice for the same name
                            // instead of throwing on a duplicate key.
                            lastChoiceParam[item.Name] = item.SelectedAction;
                          }
                      }

                    result = true;
                  }
              });

            lastChoice = lastChoiceParam;

            return result;
          }

        #endregion

        #region Event handlers

        /// <summary>
        /// Finds the row's SyncItem through the clicked element's data context, sets its action and
        /// refreshes the enable state of the synchronize button.
        /// </summary>
        void SetItemAction(object sender, RoutedEventArgs e, Act action)
          {
            sender.GetDataContext<DataSync.SyncItem>().SelectedAction = action;
            UpdateButtonStates();
          }

        private void OnItemCopyToProgram(object sender, RoutedEventArgs e)
          {
            SetItemAction(sender, e, Act.CopyToProgram);
          }

        private void OnItemDoNothing(object sender, RoutedEventArgs e)
          {
            SetItemAction(sender, e, Act.DoNothing);
          }

        private void OnItemRemove(object sender, RoutedEventArgs e)
          {
            SetItemAction(sender, e, Act.Remove);
          }

        private void OnItemCopyToController(object sender, RoutedEventArgs e)
          {
            SetItemAction(sender, e, Act.CopyToController);
          }

        #endregion

        #region Helpers

        private void UpdateButtonStates()
          {
            // Enabled when every item either needs no resolving or has an action other than
            // Undefined. For an empty list All returns true, so the button is enabled.
            __buttonSynchronizeAdvanced.IsEnabled = SyncItems.All(x => !x.NeedsResolve || x.HasAction);
          }

        #endregion

        #region Controller property

        public IController Controller
          {
            get
              {
                return MPSingletons.Controller;
              }
          }

        #endregion

        #region Last choice

        /// <summary>
        /// Both maps start as null. Passed by ref to DisplayUI, which fills them when the user
        /// confirms.
        /// </summary>
        public static Dictionary<string, Act> s_lastChoiceStartup = null;
        public static Dictionary<string, Act> s_lastChoiceClose = null;

        #endregion
      }
  }

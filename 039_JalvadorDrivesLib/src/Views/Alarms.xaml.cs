/*
 * Shows a drive's current alarms and its alarm log, and handles the hyperlinks that
 * AlarmResolveActionInlinesFormatter places in suggested actions. The control's DataContext is an
 * AlarmsViewModel that wraps Component_Alarms in two lists of AlarmViewModel items. Each item
 * forwards its Alarm's property changes. An "IsSet" change schedules one deferred refresh of the
 * filtered collection views, which show only alarms that are set. The two routed commands are
 * bound at the Window class level to static handlers. These handlers reach the view model through
 * the clicked element's DataContext. They either call a component method by reflection
 * ("Component.Method") or check access rights and navigate to a parameter page. Dispose unhooks
 * every handler and restores the alarm mask.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using Jalvador.BaseLib;
using Jalvador.DrivesLib.Models;
using Jalvador.DrivesLib.Properties;
using Jalvador.SharedLibrary;
using Jalvador.SharedLibrary.Modules.Views;

namespace Jalvador.DrivesLib.Views
{
    public partial class Alarms : UserControl, IDisposable, INotifyPropertyChanged
    {
        /*-----------------------------------------------------------------------------------
        /  When set, an alarm invalidation has been requested, but CollectionViewSource
        /  hasn't been refreshed yet.
        /-----------------------------------------------------------------------------------*/
        private bool _updateAlarmsDispatched;

        /*-----------------------------------------------------------------------------------
        /  Custom command to execute a method of a drive component.
        /-----------------------------------------------------------------------------------*/
        public static readonly RoutedCommand Cmd_ExecuteFunction = new RoutedUICommand(Localizable.CmdClickToExecute___, "Cmd_ExecuteFunction", typeof(Alarms));

        /*-----------------------------------------------------------------------------------
        /  Custom command to show a PN_XXX parameter in the PN Window
        /-----------------------------------------------------------------------------------*/
        public static readonly RoutedCommand Cmd_OpenPn = new RoutedUICommand(Localizable.StrClickToEditParameter_, "Cmd_OpenPn", typeof(Alarms));

        /// <summary>
        /// Binding at the Window class level lets any hyperlink in any window reach these handlers.
        /// That is why the handlers are static and take their view model from the event source
        /// instead of from an instance.
        /// </summary>
        static Alarms()
        {
            // Add command binding to top-level DependencyObject so it's available anywhere in the application.
            CommandManager.RegisterClassCommandBinding(typeof(Window), new CommandBinding(Cmd_OpenPn, Cmd_OpenPn_Execute));
            CommandManager.RegisterClassCommandBinding(typeof(Window), new CommandBinding(Cmd_ExecuteFunction, Cmd_ExecuteFunction_Execute));
        }

        /// <summary>
        /// The DataContext is set before InitializeComponent, so XAML bindings resolve against the
        /// view model from the start. Only alarms present at construction get the OnAlarmsChanged
        /// subscription.
        /// </summary>
        public Alarms(Component_Alarms alarms, IDevicePageHostControl host)
        {
            this.DataContext = new AlarmsViewModel(alarms, host);

            IsVisibleChanged += OnIsVisibleChanged;

            InitializeComponent();

            foreach (var current in Context.CurrentAlarms)
                current.PropertyChanged += OnAlarmsChanged;

            foreach (var log in Context.AlarmsLog)
                log.PropertyChanged += OnAlarmsChanged;

            // Subscribe to current mode change
            Context.State.PropertyChanged += OnStateChanged;

            UpdateSubVisibility();

            SelectFirstAlarm();
        }

        /*-----------------------------------------------------------------------------------
        /  When alarms tab is selected and switched, ensure the top alarm is selected.
        /-----------------------------------------------------------------------------------*/
        private void OnIsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (IsVisible)
            {
                // Deferred through the dispatcher so selection runs after the current visibility
                // change has been processed.
                Dispatcher.BeginInvoke(new Action(SelectFirstAlarm));
            }
        }

        private void SelectFirstAlarm()
        {
            // Selection failures are swallowed, so neither construction nor a visibility change
            // can fail because of them.
            try
            {
                Context?.SelectFirstAlarm();
            }
            catch (Exception)
            { }
        }

        public AlarmsViewModel Context 
        { 
            get { return this.DataContext as AlarmsViewModel; }
        }

        /*-----------------------------------------------------------------------------------
        /  Called when an alarm changes its status so the CollectionViewSource can
        /  re-evaluate the items in the collection.
        /-----------------------------------------------------------------------------------*/
        void OnAlarmsChanged(object sender, PropertyChangedEventArgs e)
        {
            // _updateAlarmsDispatched merges a burst of IsSet changes into one refresh. Example:
            // three alarms change in the same dispatcher turn; the first schedules UpdateAlarms,
            // and the other two return early until UpdateAlarms resets the flag.
            if (e.PropertyName == "IsSet")
            {
                // This event gets fired first so check to see if the refresh requested yet.
                if (_updateAlarmsDispatched)
                    return;

                _updateAlarmsDispatched = true;
                // This event gets fired before the property is updated, 
                // so defer the refresh of the CollectionViewSource.
                Dispatcher.BeginInvoke(new Action(UpdateAlarms));
            }
        }

        public bool HasCurrentAlarms
        {
            // Comparing with true turns a missing context or list into false instead of null.
            get { return Context?.CurrentAlarms?.Any(x => AlarmsFilter(x)) == true; }
        }

        public bool HasAlarmsInLog
        {
            get { return Context?.AlarmsLog?.Any(x => AlarmsFilter(x)) == true; }
        }

        void OnStateChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "IsHighAuthority")
            {
                Dispatcher.BeginInvoke(new Action(UpdateSubVisibility));
            }
        }

        void OnClearCurrentAlarmClick(object sender, RoutedEventArgs e)
        {
            // Clears each set alarm one by one. An exception stops the loop, and the alarms left
            // uncleared stay set.
            var context = Context;
            try
            {
                foreach (var a in context.CurrentAlarms)
                {
                    if (a.IsSet)
                        context.ClearCurrentAlarm(a);
                }
            }
            catch (Exception ex)
            {
                MPErrorReport.ReportError(sender, Localizable.StrFailedToClearCurrentAlarm, ex);
            }
        }

        void OnClearAlarmLogClick(object sender, RoutedEventArgs e)
        {
            try
            {
                Context.ClearAllAlarms();
            }
            catch (Exception ex)
            {
                MPErrorReport.ReportError(sender, Localizable.StrFailedToClearAlarmLog, ex);
            }
        }

        /*-----------------------------------------------------------------------------------
        /  Filter callback of the CollectionViewSources: only alarms that are set are shown.
        /-----------------------------------------------------------------------------------*/
        void AlarmsFilter(object sender, FilterEventArgs e)
        {
            // Items that are not AlarmViewModel become null and are rejected.
            e.Accepted = AlarmsFilter(e.Item as AlarmViewModel);
        }

        static bool AlarmsFilter(AlarmViewModel alarm)
        {
            // Shared by the CollectionViewSource filter and by the HasCurrentAlarms and
            // HasAlarmsInLog properties, so the visible rows and those flags always use the same
            // rule.
            return alarm?.IsSet == true;
        }

        /*-----------------------------------------------------------------------------------
        / IDisposable implementation
        /-----------------------------------------------------------------------------------*/
        public void Dispose()
        {
            // Unsubscribing must happen before Context.Dispose, which nulls the lists being
            // iterated. Setting DataContext to null makes Context null, so a second Dispose does
            // nothing.
            if (Context != null)
            {
                if (Context.State != null)
                    Context.State.PropertyChanged -= OnStateChanged;

                foreach (var current in Context.CurrentAlarms)
                    current.PropertyChanged -= OnAlarmsChanged;

                foreach (var log in Context.AlarmsLog)
                    log.PropertyChanged -= OnAlarmsChanged;

                Context.Dispose();
                this.DataContext = null;
            }
        }

        /*-----------------------------------------------------------------------------------
        /  Show/hide 'SubID' columns in alarms section based on the authority level
        /-----------------------------------------------------------------------------------*/
        void UpdateSubVisibility()
        {
            var viewModel = Context;
            if (viewModel == null)
                return;
            // Both SubID columns are shown or collapsed together from the current authority level.
            if (viewModel.State.IsHighAuthority)
                __colCurSubID.Visibility = __colLogSubID.Visibility = Visibility.Visible;
            else
                __colCurSubID.Visibility = __colLogSubID.Visibility = Visibility.Collapsed;
        }

        /*-----------------------------------------------------------------------------------
        /  The alarms list changed, so update CollectionViewSource to notify
        /  any attached filters to re-evaluate the collections.
        /-----------------------------------------------------------------------------------*/
        void UpdateAlarms()
        {
            // Refresh re-runs AlarmsFilter over each default view, so alarms whose IsSet flipped
            // appear or disappear.
            var current = CollectionViewSource.GetDefaultView(__currentAlarms.ItemsSource);
            if (current != null)
                current.Refresh();

            current = CollectionViewSource.GetDefaultView(__alarmsLog.ItemsSource);
            if (current != null)
                current.Refresh();

            // The selection is redone after the refresh, so the first set alarm in each list is
            // selected again.
            SelectFirstAlarm();

            // Reset this flag to enabled notification
            _updateAlarmsDispatched = false;

            // Notify binder there are new visible alarms
            NotifyPropertyChanged(nameof(HasCurrentAlarms));
            // Bindings on HasCurrentAlarms and HasAlarmsInLog are only updated here, because
            // nothing else raises these notifications.
            NotifyPropertyChanged(nameof(HasAlarmsInLog));
        }

        /*-----------------------------------------------------------------------------------
        /  INotifyPropertyChanged
        /-----------------------------------------------------------------------------------*/
        #region INotifyPropertyChanged Members
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Without an argument, CallerMemberName fills in the calling member's name.
        /// </summary>
        protected virtual void NotifyPropertyChanged([CallerMemberName] string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion

        /*-----------------------------------------------------------------------------------
        / Command executed: Cmd_ExecuteFunction
        /-----------------------------------------------------------------------------------*/
        static void Cmd_ExecuteFunction_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            // The parameter has the form "id,confirm,message" from the formatter. confirm and
            // message name methods whose returned strings are the confirmation prompt and the
            // success text. id names the method that does the work.
            var parameter = e.Parameter != null ? e.Parameter.ToString() : string.Empty;
            if (!string.IsNullOrEmpty(parameter))
            {
                // OriginalSource is the clicked content element, such as the Hyperlink. Its
                // inherited DataContext supplies the view model.
                var element = e.OriginalSource as FrameworkContentElement;
                if (element != null)
                {
                    var viewModel = element.DataContext as Alarms.AlarmsViewModel;
                    if (viewModel != null)
                    {
                        var parts = parameter.Split(',');
                        var fnId = parts[0];
                        var description = parts.Length >= 2 ? parts[1] : string.Empty;
                        var messageValue = parts.Length >= 3 ? parts[2] : string.Empty;

                        try
                        {
                            if(!string.IsNullOrEmpty(description))
                            {
                                // An empty string from the confirm method skips the prompt. Any
                                // answer other than Yes aborts before the function runs.
                                description = InvokeComponentMethod(description, viewModel);
                                if (!string.IsNullOrEmpty(description))
                                {
                                    if (MPMessageBox.Show(
                                        MPMessageBox.Outlook.INFORMATION,
                                        Window.GetWindow(sender as DependencyObject),
                                        description,
                                        Localizable.StrAreYouSureYouWantToContinue,
                                        Pelrorix.Windows.Controls.TaskDialogButton.YesNo,
                                        Pelrorix.Windows.Controls.TaskDialogResult.Yes,
                                        true)
                                        != Pelrorix.Windows.Controls.TaskDialogResult.Yes)
                                        return;
                                }
                            }

                            try
                            {
                                // A success box appears only when the function returns a non-empty
                                // string. That string becomes the box's main text, and the message
                                // method's result or a default text becomes the detail.
                                var action = InvokeComponentMethod(fnId, viewModel);
                                if (!string.IsNullOrEmpty(action))
                                {
                                    if (!string.IsNullOrEmpty(messageValue))
                                        messageValue = InvokeComponentMethod(messageValue, viewModel);
                                    else
                                        messageValue = Localizable.StrOperationCompletedSuccessfully;
                                    MPMessageBox.Show(
                                        MPMessageBox.Outlook.SUCCESS,
                                        Window.GetWindow(sender as DependencyObject),
                                        action,
                                        messageValue,
                                        true);
                                }
                            }
                            catch (TargetInvocationException ex)
                            {
                                // Re-throw exception thrown from method.
                                if (ex.InnerException != null)
                                {
                                    // Unwraps the reflection wrapper so the error reported below
                                    // is the one the component method threw.
                                    throw ex.InnerException.PreserveStack();
                                }
                                else
                                {
                                    throw ex.PreserveStack();
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            // Every failure, including a bad id, a missing component or a thrown
                            // method, is reported instead of escaping the command.
                            MPErrorReport.ReportError(sender, Jalvador.SharedLibrary.Properties.Localizable.StrError, ex);
                        }
                    }
                }
            }
        }

        private static string InvokeComponentMethod(string fnId, Alarms.AlarmsViewModel viewModel)
        {
            // Only the first two dot-separated parts are used: "A.B.C" calls method B on component
            // A and ignores C.
            var strSplit = fnId.Split('.');
                            if (strSplit.Length < 2) throw new ArgumentException("Invalid number of arguments to execute function.");
            var componentName = strSplit[0];
                            var methodName = strSplit[1];

                            if (viewModel == null) throw new ArgumentNullException("Invalid context to execute function.");

            var component = viewModel.Module.GetComponent(componentName);
                            if (component == null) throw new ArgumentException(string.Format(Jalvador.DrivesLib.Properties.Localizable.StrInvalidComponentNameSpecified_0_, componentName));

            // GetMethod finds a public method by name. Overloads make it throw
            // AmbiguousMatchException, and the method is invoked with no arguments.
            var method = component.GetType().GetMethod(methodName);
            if (method == null) throw new ArgumentException(string.Format(Jalvador.DrivesLib.Properties.Localizable.StrInvalidFunctionSpecified_0_, methodName));
                            var value = method.Invoke(component, null);
            // A void or null result yields an empty string, which callers treat as "no text to
            // show".
            return value != null ? value.ToString() : string.Empty;
                        }

        static void Cmd_OpenPn_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            // The parameter is a parameter name such as "Pn102.1".
            var parameter = e.Parameter != null ? e.Parameter.ToString() : string.Empty;
            if (!string.IsNullOrEmpty(parameter)) 
            {
                try
                {
                    var element = e.OriginalSource as FrameworkContentElement;
                    if (element != null)
                    {
                        var viewModel = element.DataContext as AlarmsViewModel;
                        if (viewModel != null)
                        {
                            var pnComponent = viewModel.Module.GetComponent<Component_Parameters>();
                            if(pnComponent != null)
                            {
                                var pn = FindParameter(parameter, pnComponent.Parameters);
                                if (pn != null)
                                {
                                    if (pn.Info.isAdvancedParameter)
                                    {
                                        // Every bit of advancedAccessMask must be in the current
                                        // mask. Example: a required 0b0110 against a current
                                        // 0b0100 gives 0b0100, which differs, so editing is
                                        // refused and reported.
                                        if ((pn.Info.advancedAccessMask & viewModel.State.CurrentAccessMask) != pn.Info.advancedAccessMask)
                                        {
                                            throw new ApplicationException(string.Format(Jalvador.DrivesLib.Properties.Localizable.StrYouNeedToEnableAdvancedModeToEditParameter_0_PleaseContactJalvador_, parameter));
                                        }
                                    }
                                }
                            }
                            // Navigation also happens when there is no parameter component or the
                            // name is not found. Only the advanced-access check can block it.
                            viewModel.NavigateTo(parameter);
                        }
                    }
                }
                catch (Exception ex)
                {
                    MPErrorReport.ReportError(sender, Jalvador.SharedLibrary.Properties.Localizable.StrError, ex);
                }
            }
        }

        /// <summary>
        /// Depth-first, with a parent tested before its children. The first parameter whose
        /// DisplayNO equals the name exactly is returned.
        /// </summary>
        private static Parameter FindParameter(string pnName, IEnumerable<Parameter> parameters)
        {
            foreach(var pn in parameters)
            {
                if (pn.DisplayNO == pnName)
                    return pn;

                if(pn.HasChildren)
                {
                    var child = FindParameter(pnName, pn.Children);
                    if (child != null)
                        return child;
                }
            }

            return null;
        }


		/// <summary>
		/// AlarmViewModel
		/// </summary>
		public class AlarmViewModel : NotifyPropertyChangedBase, IDisposable
		{
			/// <summary>
			/// _owner is the list that holds this item. IsSelected uses it to keep at most one item
			/// selected per list.
			/// </summary>
			private bool _isSelected;
			private IEnumerable<AlarmViewModel> _owner;
			private Alarm _alarm;

			public Alarm Alarm
			{
				get { return _alarm; }
			}

			public bool IsSet
			{
				get{ return _alarm.IsSet; }
			}

			public string Number
			{
				get{ return _alarm.Number; }
			}

			public string SubID
			{
				get{ return _alarm.SubID; }
			}

			public string Description
			{
				get{ return _alarm.Description; }
			}

			public string SuggestedAction 
			{
				get{ return _alarm.SuggestedAction; }
			}

			public bool IsSelected
			{
				get { return _isSelected; }
				set
				{
					if (_isSelected != value)
					{
						_isSelected = value;
						this.NotifyPropertyChanged("IsSelected");

						// Setting the other items to false does not recurse further, because only
						// a true value walks the list.
						if(value)
						{
							// Clear the selection of all other items in list.
							foreach (var item in _owner)
							{
								if (item != this)
									item.IsSelected = false;
							}
						}
					}
				}
			}

			/// <summary>
			/// The subscription is removed in Dispose.
			/// </summary>
			public AlarmViewModel(Alarm alarm, IEnumerable<AlarmViewModel> owner)
			{
				_alarm = alarm;
				_alarm.PropertyChanged += OnAlarmPropertyChanged;
				_owner = owner;
			}

			public void Dispose()
			{
				if (_alarm != null)
				{
					_alarm.PropertyChanged -= OnAlarmPropertyChanged;
					_alarm = null;
				}
			}

			/// <summary>
			/// Property names are forwarded unchanged, so an "IsSet" change on the Alarm reaches
			/// bindings and Alarms.OnAlarmsChanged as an "IsSet" change on this wrapper.
			/// </summary>
			private void OnAlarmPropertyChanged(object sender, PropertyChangedEventArgs e)
			{
				// Forward changes on Alarm object to mask the Alarm.
				this.NotifyPropertyChanged(e.PropertyName);
			}
		}

		/// <summary>
		/// AlarmsViewModel
		/// </summary>
		public class AlarmsViewModel : IDisposable
		{
			private Component_Alarms _alarms;
			private List<AlarmViewModel> _alarmsList = new List<AlarmViewModel>();
			private List<AlarmViewModel> _alarmLogList = new List<AlarmViewModel>();
			private IDevicePageHostControl _host;

			/// <summary>
			/// Each wrapper gets the list it is being added to as its owner, which links the
			/// selection within that list.
			/// </summary>
			public AlarmsViewModel(Component_Alarms alarms, IDevicePageHostControl host)
			{
				_alarms = alarms;
                // Turn off AutoAlarmMask
                // This will enable all alarms to be recorded in the log on the Device Config.
			    _alarms.AutoAlarmMask = Component_Alarms.AlarmMask.All;

                _host = host;
				_alarmsList.AddRange(_alarms.CurrentAlarms.Select(a => new AlarmViewModel(a, _alarmsList)));
				_alarmLogList.AddRange(_alarms.AlarmLog.Select(a => new AlarmViewModel(a, _alarmLogList)));
            }

			public void Dispose()
			{
				// Each part is nulled after cleanup, so repeated Dispose calls do nothing.
				if(_alarms != null)
				{
					_alarms.AutoAlarmMask = Component_Alarms.AlarmMask.Active;
					_alarms = null;
				}
				if(_alarmsList != null)
				{
					foreach(var a in _alarmsList)
					{
						a.Dispose();
					}
					_alarmsList.Clear();
					_alarmsList = null;
				}
				if(_alarmLogList != null)
				{
					foreach(var a in _alarmLogList)
					{
						a.Dispose();
					}
					_alarmLogList.Clear ();
					_alarmLogList = null;
				}
			}

			public IEnumerable<AlarmViewModel> CurrentAlarms
			{
				get { return _alarmsList; }
			}
            
			public IEnumerable<AlarmViewModel> AlarmsLog
			{
				get { return _alarmLogList; }
			}

			public IModuleState State
			{
				// Null-propagation yields null for State when the component or module is missing.
				get { return _alarms?.Module?.State; }
			}

            public Models.Module Module
            {
                get
                {
                    return _alarms.Module;
                }
            }

            /*-----------------------------------------------------------------------------------
            /  Select the first set alarm in _alarmsList and the first set alarm in
            /  _alarmLogList.
            /-----------------------------------------------------------------------------------*/
            public void SelectFirstAlarm()
            {
                // Everything is deselected first, so a list with no set alarm ends with nothing
                // selected. The two lists are handled independently.
                foreach (var a in _alarmsList)
                    a.IsSelected = false;

                var alarm = _alarmsList.FirstOrDefault(a => a.IsSet);
                if (alarm != null)
                    alarm.IsSelected = true;

                foreach (var a in _alarmLogList)
                    a.IsSelected = false;

                alarm = _alarmLogList.FirstOrDefault(a => a.IsSet);
                if (alarm != null)
                    alarm.IsSelected = true;
            }

            public void ClearCurrentAlarm(AlarmViewModel alarm)
			{
                _alarms.ClearCurrentAlarm(alarm.Alarm, true);
			}

			public void ClearAllAlarms()
			{
                _alarms.ClearAlarmLog();
			}

            /*-----------------------------------------------------------------------------------
            /  returns the first child, or descendent using a depth-first search
            /-----------------------------------------------------------------------------------*/
            private static T FindLogicalChild<T>(UIElement root, int maxDepth) where T : class
            {
                if (root == null || root is T)
                    return root as T;

                if (maxDepth == 0)
                    return null;

                var nextLevelDepth = maxDepth > 0 ? maxDepth - 1 : -1;
                foreach (var child in LogicalTreeHelper.GetChildren(root))
                {
                    var childOfT = FindLogicalChild<T>(child as UIElement, nextLevelDepth);
                    if (childOfT != null)
                        return childOfT;
                }

                return null;
            }

            /// <summary>
            /// Walks the host's pages and activates each page whose parameter manager has this
            /// parameter for this module. It stops at the first one whose visual root, searched up
            /// to ten levels deep, contains an INavigator&lt;string&gt;, and calls NavigateTo on
            /// it.
            /// </summary>
            public void NavigateTo(string pnName)
            {
                if (_host != null)
                {
                    // Find the provider for the parameter
                    using (var page = _host.PageEnumerator)
                    {
                        if (page != null)
                        {
                            page.Reset();
                            // If a matching page has no navigator, the loop goes on, and a later
                            // matching page may be activated as well.
                            while (page.MoveNext())
                            {
                                IParameterManager paramDataMgr = null;
                                if (page.Current.QueryDataInterface(out paramDataMgr) && paramDataMgr != null)
                                {
                                    if (paramDataMgr.HasParameter(pnName, _alarms.Module))
                                    {
                                        // Navigate to the PN
                                        var root = _host.ActivatePage(page.Current);
                                        if (root != null)
                                        {
                                            var manager = FindLogicalChild<INavigator<string>>(root, 10);
                                            if (manager != null)
                                            {
                                                manager.NavigateTo(pnName);
                                                // We are done
                                                break;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
		}
    }
}

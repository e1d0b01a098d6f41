/*
 * Builds a setup form from the configuration of a Component_Setup model, reads the drive parameter
 * and encoder values it shows, and keeps monitor updates running only while the page is visible.
 * The constructor creates the nested view model, makes it the DataContext and has it generate the
 * controls into __pageContent. Each visibility change is handled later through the Dispatcher.
 * While the page is visible but the data link medium is not available, the check re-queues itself
 * at ApplicationIdle priority until a read can happen. Navigation searches the generated logical
 * tree for a Border tagged with the matching Parameter and makes its border blink. Dispose stops
 * monitoring, detaches and disposes the view model, and empties the panel.
 */
using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using Jalvador.BaseLib;
using Jalvador.CommunicationsLibrary;
using Jalvador.DrivesLib.Models;
using Jalvador.DrivesLib.Properties;
using Jalvador.SharedLibrary;
using Jalvador.SharedLibrary.UIBuilder.Configuration;
using Jalvador.SharedLibrary.UIBuilder.View;
using Jalvador.SharedLibrary.UIBuilder.View.UIBuilders;

namespace Jalvador.DrivesLib.Views.BasicSetup
{
    /// <summary>
    /// Interaction logic for BasicSetupPage.xaml
    /// </summary>
    public partial class BasicSetupPage : UserControl, INavigator<string>, IDisposable
    {
        /// <summary>
        /// Routed command whose display text comes from Localizable.StrReadAllValues; OnReadExecute
        /// below handles it with a forced read of every value.
        /// </summary>
        public static RoutedCommand Cmd_Read = new RoutedUICommand(Localizable.StrReadAllValues, "Cmd_Read", typeof(BasicSetupPage));

        public BasicSetupPage(Component_Setup model)
        {
            // The view model is set as DataContext before InitializeComponent, so bindings created
            // by the XAML find it at once.
            var vm = new BasicSetupViewModel(model);
            DataContext = vm;
            IsVisibleChanged += BasicSetupPage_IsVisibleChanged;
            InitializeComponent();
            // BuildPage must come after InitializeComponent, because __pageContent only exists
            // once the XAML has loaded.
            vm.BuildPage(__pageContent);
            // The style is looked up in the panel's own resources; if it isn't there, style is
            // null and assigning it leaves each child with its default style.
            var style = __pageContent.Resources["WrapPanelItemsStyle"] as Style;
            foreach (var child in __pageContent.Children)
            {
                (child as FrameworkElement).Style = style;
            }
        }

        private void OnReadExecute(object sender, ExecutedRoutedEventArgs e)
        {
            // Passing true rereads every value, not only those still in the Unknown state.
            ReadParameters(true);
        }

        private void BasicSetupPage_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Runs for both showing and hiding; the deferred handler decides from IsVisible what
            // to do.
            DispatchParameterRead();
        }

        private void DispatchParameterRead(DispatcherPriority priority = DispatcherPriority.Normal)
        {
            // BeginInvoke returns at once, so the read happens after the visibility change has
            // finished rather than inside the event.
            Dispatcher.BeginInvoke(new Action(DeferredIsVisibleChanged), priority);
        }

        private void DeferredIsVisibleChanged()
        {
            // When the page is hidden, no read is attempted and control goes straight to the
            // monitor step, which then stops monitoring.
            if (IsVisible)
            {
                var vm = DataContext as BasicSetupViewModel;
                if (vm == null || !vm.CanReadParameters)
                {
                    // Polls at idle priority until the medium becomes available; while it waits,
                    // this call returns early and monitors are not started.
                    DispatchParameterRead(DispatcherPriority.ApplicationIdle);
                    return;
                }
                ReadParameters(true);
            }
            // IsVisible is checked again when this runs, so a fast show then hide ends with
            // monitoring stopped. Exceptions are logged here instead of escaping into the
            // dispatcher.
            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, (Action)(() =>
            {
                try
                {
                    var vm = DataContext as BasicSetupViewModel;
                    if (vm != null)
                    {
                        if (this.IsVisible)
                            vm.StartUpdatingMonitors();
                        else
                            vm.StopUpdatingMonitors();
                    }
                }
                catch (Exception ex)
                {
                    Logger.LogMessage(LogMessageType.Error, ex.Message, ex);
                }
            }));
        }

        private void ReadParameters(bool force)
        {
            BasicSetupViewModel vm = DataContext as BasicSetupViewModel;
            if (vm != null)
            {
                try
                {
                    // The view model throws InvalidOperationException when the medium is
                    // unavailable; that and any communication error are shown through
                    // MPErrorReport with this page as the source.
                    vm.ReadParameters(force);
                }
                catch (Exception ex)
                {
                    MPErrorReport.ReportError(this, ex.Message, ex);
                }
            }
        }

        #region Navigation
        public bool NavigateTo(string pnName)
        {
            // Also returns false after Dispose, since DataContext is then null.
            if (string.IsNullOrEmpty(pnName))
                return false;
            BasicSetupViewModel vm = DataContext as BasicSetupViewModel;
            if (vm == null)
                return false;
            return TraverseLogicalTree(__pageContent, pnName);
        }
        /// <summary>
        /// Depth-first search through the logical tree. The first matching Border ends the search,
        /// and its result is whatever AnimateBorder returns, so a highlight that is already running
        /// makes the navigation report false.
        /// </summary>
        private bool TraverseLogicalTree(DependencyObject root, string pnName)
        {
            if (root != null)
            {
                foreach (object el in LogicalTreeHelper.GetChildren(root))
                {
                    Border border = el as Border;
                    if (border != null && border.Tag is Parameter && (border.Tag as Parameter).DisplayNO == pnName)
                    {
                        return AnimateBorder(border);
                    }
                    if (el is DependencyObject && TraverseLogicalTree(el as DependencyObject, pnName))
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Check if target contains the given PN.
        /// </summary>
        public bool IsTarget(object container, string target)
        {
            if (!string.IsNullOrEmpty(target))
            {
                BasicSetupViewModel vm = DataContext as BasicSetupViewModel;
                if (vm != null)
                {
                    // Asks the model rather than the generated controls; the container argument is
                    // not used and no module is passed.
                    return vm.HasParameter(target, null);
                }
            }
            return false;
        }

        /// <summary>
        /// Implements <see cref="INavigator&lt;string&gt;.NavigateTo"/>
        /// </summary>
        /// <param name="target">A PN to navigate to.</param>
        /// <param name="parameter">Not used</param>
        /// <returns>True if navigation was successful, false otherwise.</returns>
        public bool NavigateTo(string target, object parameter)
        {
            return NavigateTo(target);
        }

        private bool AnimateBorder(Border element)
        {
            // The registered brush name serves as a busy flag: while a highlight is running (5
            // seconds), any further call returns false and nothing new blinks.
            if (FindName("highlightPnBrush") == null)
            {
                SolidColorBrush brush = new SolidColorBrush(SystemColors.HighlightColor);
                RegisterName("highlightPnBrush", brush);
                // The brush starts at the highlight color and holds it until 0.75 s, fades to
                // transparent at 1.0 s and is back at 1.25 s. That pattern repeats every second,
                // so the border goes transparent at 1, 2, 3, 4 and finally 5 s.
                ColorAnimationUsingKeyFrames animation = new ColorAnimationUsingKeyFrames()
                {
                    Duration = new Duration(TimeSpan.FromSeconds(5)),
                    AutoReverse = false
                };
                animation.KeyFrames.Add(new LinearColorKeyFrame(SystemColors.HighlightColor, KeyTime.FromTimeSpan(TimeSpan.FromMilliseconds(750))));
                animation.KeyFrames.Add(new LinearColorKeyFrame(Colors.Transparent, KeyTime.FromTimeSpan(TimeSpan.FromMilliseconds(1000))));
                animation.KeyFrames.Add(new LinearColorKeyFrame(SystemColors.HighlightColor, KeyTime.FromTimeSpan(TimeSpan.FromMilliseconds(1250))));

                animation.KeyFrames.Add(new LinearColorKeyFrame(SystemColors.HighlightColor, KeyTime.FromTimeSpan(TimeSpan.FromMilliseconds(1750))));
                animation.KeyFrames.Add(new LinearColorKeyFrame(Colors.Transparent, KeyTime.FromTimeSpan(TimeSpan.FromMilliseconds(2000))));
                animation.KeyFrames.Add(new LinearColorKeyFrame(SystemColors.HighlightColor, KeyTime.FromTimeSpan(TimeSpan.FromMilliseconds(2250))));

                animation.KeyFrames.Add(new LinearColorKeyFrame(SystemColors.HighlightColor, KeyTime.FromTimeSpan(TimeSpan.FromMilliseconds(2750))));
                animation.KeyFrames.Add(new LinearColorKeyFrame(Colors.Transparent, KeyTime.FromTimeSpan(TimeSpan.FromMilliseconds(3000))));
                animation.KeyFrames.Add(new LinearColorKeyFrame(SystemColors.HighlightColor, KeyTime.FromTimeSpan(TimeSpan.FromMilliseconds(3250))));

                animation.KeyFrames.Add(new LinearColorKeyFrame(SystemColors.HighlightColor, KeyTime.FromTimeSpan(TimeSpan.FromMilliseconds(3750))));
                animation.KeyFrames.Add(new LinearColorKeyFrame(Colors.Transparent, KeyTime.FromTimeSpan(TimeSpan.FromMilliseconds(4000))));
                animation.KeyFrames.Add(new LinearColorKeyFrame(SystemColors.HighlightColor, KeyTime.FromTimeSpan(TimeSpan.FromMilliseconds(4250))));

                animation.KeyFrames.Add(new LinearColorKeyFrame(SystemColors.HighlightColor, KeyTime.FromTimeSpan(TimeSpan.FromMilliseconds(4750))));
                animation.KeyFrames.Add(new LinearColorKeyFrame(Colors.Transparent, KeyTime.FromTimeSpan(TimeSpan.FromMilliseconds(5000))));

                // Unregistering the name lets the next navigation highlight again; the border
                // thickness goes to 0, not to whatever it was before.
                animation.Completed += (o, e) =>
                {
                    UnregisterName("highlightPnBrush");
                    element.BorderThickness = new Thickness(0);
                };

                Storyboard storyboard = new Storyboard();
                // The animation targets the brush by name, which is why the brush must be
                // registered in this control's name scope and the storyboard started with this as
                // its owner.
                Storyboard.SetTargetName(animation, "highlightPnBrush");
                Storyboard.SetTargetProperty(animation, new PropertyPath(SolidColorBrush.ColorProperty));

                storyboard.Children.Add(animation);

                // A 2-unit border makes the animated brush visible around the parameter's element.
                element.BorderThickness = new Thickness(2.0);
                element.BorderBrush = brush;
                storyboard.Begin(this);
                return true;
            }
            return false;
        }

        public void Dispose()
        {
            // The reference is taken before DataContext is cleared, which it needs for the Dispose
            // call below.
            var disposable = this.DataContext as IDisposable;
            (this.DataContext as BasicSetupViewModel)?.StopUpdatingMonitors();
            // Monitoring stops and bindings are detached before the view model is disposed, so
            // nothing updates or reads a disposed object.
            this.DataContext = null;
            disposable?.Dispose();
            this.IsVisibleChanged -= BasicSetupPage_IsVisibleChanged;
            __pageContent.Children.Clear();
        }
        #endregion

        /// <summary>
        /// View model holding the setup component, the UI builder context made from its
        /// configuration, and the size monitor used while building the page.
        /// </summary>
        internal class BasicSetupViewModel : NotifyPropertyChangedBase, IDisposable
        {
            private Component_Setup _model;
            private UIBuilderContext _builderContext;
            private IElementsSizeMonitor _elementSizeMonitor;

            public BasicSetupViewModel(Component_Setup model)
            {
                _model = model;
                // The configuration must be a UISetupConfiguration, or this cast throws
                // InvalidCastException.
                _builderContext = new UIBuilderContext((UISetupConfiguration)_model.Configuration);
            }

            /// <summary>
            /// Null when the model or its module is null.
            /// </summary>
            public IModuleState State => _model?.Module?.State;

            internal void BuildPage(IAddChild parent)
            {
                var pageBuilder = UIBuildersBuilder.GenerateBuilder<DriveValue>(_builderContext,
                       _builderContext.Configuration, new BasicSetupUIBuilderItemManager());
                // The size monitor is created before the null check, so it exists whenever
                // BuildPage has run, even if no builder was generated.
                _elementSizeMonitor = new ElementsSizeMonitor();
                if (pageBuilder == null)
                    return;

                pageBuilder.Build(parent, new BasicSetupUIBuilderContext(_model.Module), _elementSizeMonitor);
            }

            /// <summary>
            /// False when any link in the module, data link chain is null, not only when the medium
            /// itself is missing.
            /// </summary>
            public bool CanReadParameters => _model?.Module?.DataLink?.IsMediumAvailable == true;

            internal bool HasParameter(string displayNo, Module module)
            {
                return _model.HasParameter(displayNo, module);
            }

            /// <summary>
            /// Gathers parameter ids from three sources: the configured parameters, ParameterValues
            /// conditions and function-call arguments of Parameter type. They are matched to the
            /// module's parameters by DisplayNO. For example, configured P1 and P2, condition P2
            /// and function argument P3 give P1, P2, P3. If P1 is already known and force is false,
            /// only P2 and P3 are read.
            /// </summary>
            internal void ReadParameters(bool force)
            {
                if (!_model.Module.DataLink.IsMediumAvailable)
                {
                    // Thrown instead of returning quietly; the page catches it and reports it.
                    throw new InvalidOperationException("Can not read parameters.");
                }
                // Read parameters.
                List<string> objectsIds = _model.Configuration.Parameters.Select(item => item.Id).ToList();
                objectsIds.AddRange(GetObjectIdsForConditionTypes(new[] { UISetupCondition.ConditionType.ParameterValues }));
                objectsIds.AddRange(GetObjectsIdsForFunctionsCalls(new[] { UISetupParameterBase.ParameterType.Parameter }));
                var parametersComponent = _model.Module.GetComponent<Component_Parameters>();
                if (parametersComponent != null)
                {
                    var pns = parametersComponent.Parameters.Join(objectsIds.Distinct(), pn => pn.DisplayNO, pnId => pnId, (pn, x) => pn)
                        .Where(p => force || p.Value.State == ValueState.Unknown).ToList();
                    // Advanced parameters need high authority before the read, so it is requested
                    // once if any selected parameter is advanced.
                    if (pns.Any(item => item.Info.isAdvancedParameter))
                    {
                        _model.Module.Drive.GetComponent<Component_Advanced>()?.EnterHighAuthority(true, -1);
                    }
                    if (pns.Any())
                    {
                        // Skipped when nothing needs reading. Otherwise the read goes through
                        // CancelableOperation.ExecuteInThread with a new communications context.
                        CancelableOperation.ExecuteInThread((oc) =>
                        {
                            _model.Module.DataLink.ReadMultipleValues(pns, oc);
                        }, new SimpleCommunicationsContext());
                    }
                }
                // Encoder ids come from InfoEncoder parameters, InfoEncoderValue conditions and
                // InfoEncoder function arguments.
                var encoderIds = _model.Configuration.Parameters.Where(p => p.Type == UISetupParameterBase.ParameterType.InfoEncoder)
                    .Select(p => p.Id).ToList();
                encoderIds.AddRange(GetObjectIdsForConditionTypes(new[] { UISetupCondition.ConditionType.InfoEncoderValue }).Distinct());
                encoderIds.AddRange(GetObjectsIdsForFunctionsCalls(new[] { UISetupParameterBase.ParameterType.InfoEncoder }));
                var encoderComponent = _model.Module.GetComponent<Component_Encoder>();
                if (encoderComponent != null && encoderIds.Any())
                {
                    var encoders = encoderComponent.GetEncoderInfos();
                    if (encoders != null)
                    {
                        // Read encoder values.
                        var ids = encoderIds.Select((item) => uint.Parse(item)).ToList();
                        // If any matching encoder needs reading, the whole encoder information is
                        // filled, not only the matching entries.
                        if (encoders.Join(ids, (e) => e.Id, (encoderInfoId) => encoderInfoId, (e, encoderInfoId) => e)
                            .Any(item => force || item.Value.State == ValueState.Unknown))
                        {
                            CancelableOperation.ExecuteInThread((oc) =>
                            {
                                encoderComponent.FillEncoderInformation(oc, 2);
                            }, new SimpleCommunicationsContext());
                        }
                    }
                }
            }
            internal void StartUpdatingMonitors()
            {
                // Only configurations with at least one Monitor parameter subscribe; the view
                // model itself is passed as the subscriber, and StopUpdatingMonitors passes the
                // same object.
                if (this._model.Configuration.Parameters.Any(item => item.Type == UISetupParameterBase.ParameterType.Monitor))
                {
                    this._model.Module.GetComponent<Component_Monitor>()?.BeginMonitoring(this);
                }
            }

            internal void StopUpdatingMonitors()
            {
                if (this._model.Configuration.Parameters.Any(item => item.Type == UISetupParameterBase.ParameterType.Monitor))
                {
                    this._model.Module.GetComponent<Component_Monitor>()?.StopMonitoring(this);
                }
            }

            /// <summary>
            /// Collects ObjectIds of conditions with the given types from three places: parameter
            /// dependencies, tooltip dependences and value filters. Blank ids are dropped, and the
            /// result is de-duplicated.
            /// </summary>
            private IEnumerable<string> GetObjectIdsForConditionTypes(UISetupCondition.ConditionType[] types)
            {
                var ids = new List<string>();
                var idsListDependence = _model.Configuration.Parameters.SelectMany(item => item.Dependencies).SelectMany(item => item.Conditions).Where(item => types.Contains(item.TypeOfCondition)).Where(item => !string.IsNullOrWhiteSpace(item.ObjectId)).Select(item => item.ObjectId).ToList();
                ids.AddRange(idsListDependence);
                var idsListTooltip = _model.Configuration.Parameters.Where(item => item.Presentation.ToolTip != null && item.Presentation.ToolTip.Dependence != null).SelectMany(item => item.Presentation.ToolTip.Dependence.Conditions).Cast<UISetupCondition>().Where(item => types.Contains(item.TypeOfCondition)).Where(item => !string.IsNullOrWhiteSpace(item.ObjectId)).Select(item => item.ObjectId).ToList();
                ids.AddRange(idsListTooltip);
                var idsListFilters = _model.Configuration.Parameters.Where(item => item.ValuesFilters != null).SelectMany(item => item.ValuesFilters).SelectMany(item => item.Conditions).Cast<UISetupCondition>().Where(item => types.Contains(item.TypeOfCondition)).Where(item => !string.IsNullOrWhiteSpace(item.ObjectId)).Select(item => item.ObjectId).ToList();
                ids.AddRange(idsListFilters);

                return ids.Distinct();
            }

            /// <summary>
            /// Collects the ObjectIds of function-call arguments whose type is in the given list,
            /// skipping parameters that have no presentation or function, and blank ids.
            /// </summary>
            private IEnumerable<string> GetObjectsIdsForFunctionsCalls(UISetupParameterBase.ParameterType[] types)
            {
                var ids = new List<string>();
                var idsListFilters = _model.Configuration.Parameters.Where(item => item.Presentation != null && item.Presentation.Function != null)
                    .SelectMany(item => item.Presentation.Function.Parameters)
                    .Where(item => types.Contains(item.Type))
                    .Where(item => !string.IsNullOrWhiteSpace(item.ObjectId)).Select(item => item.ObjectId).ToList();
                ids.AddRange(idsListFilters);

                return ids.Distinct();
            }

            public void Dispose()
            {
                // The context is taken into a local and the field nulled before disposing, so the
                // field never refers to a disposed context.
                var ctx = _builderContext;
                _builderContext = null;
                // Removes the size monitors registered for this module while the page was built.
                _elementSizeMonitor.ClearMonitors(_model?.Module);
                ctx.Dispose();
                _model = null;
            }
        }
    }
}

/*
 * Extends the WPF Expander with an auto-hide mode: hovering over the header expands the panel, and
 * leaving the header collapses it, each after a short delay. The static constructor registers the
 * dependency properties that the control template binds to, and points the default style key at
 * this type. The instance constructor prepares two dispatcher timers, and OnApplyTemplate then
 * hooks the header and two template buttons to them. Only one timer runs at a time, because
 * starting either delay first stops the other. The expand/collapse button and an opening context
 * menu cancel both timers.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace Jalvador.SharedLibrary
{
    /// <summary>
    /// Every template part is optional. OnApplyTemplate checks each one for null and skips the
    /// wiring for any part the template lacks.
    /// </summary>
    [TemplatePart(Name = "PART_Header", Type = typeof(FrameworkElement))]
    [TemplatePart(Name = "PART_BtnAutoHide", Type = typeof(Button))]
    [TemplatePart(Name = "PART_BtnExpandCollapse", Type = typeof(Button))]
    public class ExpanderWithAutoHide : Expander
    {
        /// <summary>
        /// Cached type used as the owner of every property registered below and as the default
        /// style key.
        /// </summary>
        static Type _myType = typeof(ExpanderWithAutoHide);

        /// <summary>
        /// Assigns the readonly DependencyProperty fields declared at the end of the class. This
        /// runs once, before any instance exists or any of those fields is read.
        /// </summary>
        static ExpanderWithAutoHide()
        {
            HeaderTitleProperty = DependencyProperty.Register("HeaderTitle", typeof(object), _myType);

            HeaderVisibilityProperty = DependencyProperty.Register("HeaderVisibility", typeof(Visibility), _myType, new FrameworkPropertyMetadata(Visibility.Visible));

            CollapsedContentProperty = DependencyProperty.Register("CollapsedContent", typeof(object), _myType);

            // Binds two-way by default, so the toggle made in AutoHide_Click flows back to a bound
            // source unless the binding sets another mode.
            AutoHideProperty = DependencyProperty.Register("AutoHide", typeof(bool), _myType, new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

            AutoHideHeaderAlignmentProperty = DependencyProperty.Register("AutoHideHeaderAlignment", typeof(VerticalAlignment), _myType, new FrameworkPropertyMetadata(VerticalAlignment.Top));

            AutoHideHeaderHorizontalAlignmentProperty = DependencyProperty.Register("AutoHideHeaderHorizontalAlignment", typeof(HorizontalAlignment), _myType, new FrameworkPropertyMetadata(HorizontalAlignment.Left));

            ExpandCollapseButtonHorizontalAlignmentProperty = DependencyProperty.Register("ExpandCollapseButtonHorizontalAlignment", typeof(HorizontalAlignment), _myType, new FrameworkPropertyMetadata(HorizontalAlignment.Center));

            ExpandCollapseButtonVerticalAlignmentProperty = DependencyProperty.Register("ExpandCollapseButtonVerticalAlignment", typeof(VerticalAlignment), _myType, new FrameworkPropertyMetadata(VerticalAlignment.Center));

            ExpanderDockProperty = DependencyProperty.Register("ExpanderDock", typeof(Dock), _myType, new PropertyMetadata(Dock.Left));

            // Also two-way by default. Nothing in this class reads or writes it, so its effect
            // depends on how the template binds it.
            ShowGridSplitterProperty = DependencyProperty.Register("ShowGridSplitter", typeof(bool), _myType, new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

            // Makes WPF look up a style keyed by this type instead of the Expander one, so that
            // style has to supply the template with the named parts.
            DefaultStyleKeyProperty.OverrideMetadata(_myType, new FrameworkPropertyMetadata(_myType));
        }

        public object HeaderTitle
        {
            get => GetValue(HeaderTitleProperty);
            set => SetValue(HeaderTitleProperty, value);
        }

        public Visibility HeaderVisibility
        {
            get => (Visibility)GetValue(HeaderVisibilityProperty);
            set => SetValue(HeaderVisibilityProperty, value);
        }

        public object CollapsedContent
        {
            get => GetValue(CollapsedContentProperty);
            set => SetValue(CollapsedContentProperty, value);
        }

        public bool AutoHide
        {
            get => (bool)GetValue(AutoHideProperty);
            set => SetValue(AutoHideProperty, value);
        }

        public VerticalAlignment AutoHideHeaderAlignment
        {
            get => (VerticalAlignment)GetValue(AutoHideHeaderAlignmentProperty);
            set => SetValue(AutoHideHeaderAlignmentProperty, value);
        }

        public HorizontalAlignment AutoHideHeaderHorizontalAlignment
        {
            get => (HorizontalAlignment)GetValue(AutoHideHeaderHorizontalAlignmentProperty);
            set => SetValue(AutoHideHeaderHorizontalAlignmentProperty, value);
        }

        public HorizontalAlignment ExpandCollapseButtonHorizontalAlignment
        {
            get => (HorizontalAlignment)GetValue(ExpandCollapseButtonHorizontalAlignmentProperty);
            set => SetValue(ExpandCollapseButtonHorizontalAlignmentProperty, value);
        }

        public VerticalAlignment ExpandCollapseButtonVerticalAlignment
        {
            get => (VerticalAlignment)GetValue(ExpandCollapseButtonVerticalAlignmentProperty);
            set => SetValue(ExpandCollapseButtonVerticalAlignmentProperty, value);
        }

        public Dock ExpanderDock
        {
            get => (Dock)GetValue(ExpanderDockProperty);
            set => SetValue(ExpanderDockProperty, value);
        }

        public bool ShowGridSplitter
        {
            get => (bool)GetValue(ShowGridSplitterProperty);
            set => SetValue(ShowGridSplitterProperty, value);
        }

        /// <summary>
        /// Each timer is one-shot: its Tick handler sets IsExpanded and then stops the timer, so
        /// every start produces at most one change. Showing waits 0.2 s and hiding waits 0.5 s. If
        /// the pointer leaves the header and comes back within 0.5 s, the pending collapse is
        /// cancelled and the panel stays open.
        /// </summary>
        public ExpanderWithAutoHide()
        {
            _timerAutoShow.Tick += (o, e) =>
            {
                IsExpanded = true;
                _timerAutoShow.Stop();
            };
            _timerAutoShow.Interval = TimeSpan.FromSeconds(0.2);

            _timerAutoHide.Tick += (o, e) =>
            {
                IsExpanded = false;
                _timerAutoHide.Stop();
            };
            _timerAutoHide.Interval = TimeSpan.FromSeconds(0.5);
        }

        /// <summary>
        /// Runs each time a template is applied. It looks up the named parts and attaches handlers
        /// to the ones that are present.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            if (GetTemplateChild("PART_BtnAutoHide") is Button btnAutoHide)
            {
                btnAutoHide.Click += AutoHide_Click;
            }

            _btnExpandCollapse = GetTemplateChild("PART_BtnExpandCollapse") as Button;
            if (_btnExpandCollapse is not null)
            {
                _btnExpandCollapse.Click += ExpandCollapse_Click;
            }

            _feHeader = GetTemplateChild("PART_Header") as FrameworkElement;
            if (_feHeader is not null)
            {
                // Leaving the header only schedules the collapse. The hide timer fires unless the
                // pointer re-enters or a context menu opens first.
                _feHeader.MouseLeave += (o, e) =>
                {
                    if (AutoHide)
                    {
                        StartDelayedAutoHide();
                    }
                };

                _feHeader.MouseEnter += (o, e) =>
                {
                    if (AutoHide)
                    {
                        StartDelayedAutoShow();
                    }
                };

                // Opening the header's context menu cancels any pending show or hide, so the panel
                // does not change state under the menu. BeginInvoke queues the stop to run after
                // the current event has been handled, not inside it.
                _feHeader.ContextMenuOpening += (o, e) =>
                {
                    if (AutoHide)
                    {
                        this.Dispatcher.BeginInvoke(new Action(this.StopDelayedAutoShowOrHide));
                    }
                };
                // The delayed hide cancelled when the menu opened would otherwise never restart.
                // So when the menu closes with the pointer off the header, a hide is queued here;
                // if the pointer is still over the header, a later MouseLeave starts it instead.
                _feHeader.ContextMenuClosing += (o, e) =>
                {
                    if (AutoHide && !_feHeader.IsMousePointerOver())
                    {
                        this.Dispatcher.BeginInvoke(new Action(this.StartDelayedAutoHide));
                    }
                };
            }
        }

        private void StartDelayedAutoShow()
        {
            _timerAutoHide.Stop();
            _timerAutoShow.Start();
        }

        private void StartDelayedAutoHide()
        {
            _timerAutoShow.Stop();
            _timerAutoHide.Start();
        }

        private void StopDelayedAutoShowOrHide()
        {
            _timerAutoShow.Stop();
            _timerAutoHide.Stop();
        }

        /// <summary>
        /// Toggles the mode. Switching it on collapses the panel at once; switching it off leaves
        /// IsExpanded as it was.
        /// </summary>
        private void AutoHide_Click(object sender, RoutedEventArgs e)
        {
            AutoHide = !AutoHide;
            if (AutoHide)
            {
                IsExpanded = false;
            }
        }

        /// <summary>
        /// A manual toggle in auto-hide mode cancels any pending delayed show or hide, so a timer
        /// started by hovering cannot undo the click.
        /// </summary>
        private void ExpandCollapse_Click(object sender, RoutedEventArgs e)
        {
            IsExpanded = !IsExpanded;
            if (AutoHide)
            {
                StopDelayedAutoShowOrHide();
            }
        }

        public static readonly DependencyProperty HeaderTitleProperty;
        public static readonly DependencyProperty HeaderVisibilityProperty;
        public static readonly DependencyProperty CollapsedContentProperty;
        public static readonly DependencyProperty AutoHideProperty;
        public static readonly DependencyProperty AutoHideHeaderAlignmentProperty;
        public static readonly DependencyProperty AutoHideHeaderHorizontalAlignmentProperty;
        public static readonly DependencyProperty ExpandCollapseButtonHorizontalAlignmentProperty;
        public static readonly DependencyProperty ExpandCollapseButtonVerticalAlignmentProperty;
        public static readonly DependencyProperty ExpanderDockProperty;
        public static readonly DependencyProperty ShowGridSplitterProperty;
        private Button? _btnExpandCollapse;
        /// <summary>
        /// The timers tick on the dispatcher of the thread that constructs the control, which is
        /// why their Tick handlers can set IsExpanded directly.
        /// </summary>
        private DispatcherTimer _timerAutoShow = new DispatcherTimer();
        private DispatcherTimer _timerAutoHide = new DispatcherTimer();
        private FrameworkElement? _feHeader;
    }
}

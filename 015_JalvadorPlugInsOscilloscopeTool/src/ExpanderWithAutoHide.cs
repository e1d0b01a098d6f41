/*
 * An Expander control whose template can supply a header element, an expand/collapse button and an
 * auto-hide toggle button, all looked up and wired in OnApplyTemplate. When AutoHide is on, the
 * pointer entering the header starts a 0.2 s timer that expands the control, and the pointer
 * leaving starts a 0.5 s timer that collapses it. Starting either timer stops the other, so only
 * the most recent pending action fires. Opening a header context menu cancels both timers, and
 * closing it restarts the hide delay if the pointer is no longer over the header.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

using Jalvador.SharedLibrary;

namespace Jalvador.PlugIns.OscilloscopeTool
{
    [TemplatePart(Name = "PART_BtnAutoHide", Type = typeof(Button))]
    [TemplatePart(Name = "PART_Header", Type = typeof(FrameworkElement))]
    [TemplatePart(Name = "PART_BtnExpandCollapse", Type = typeof(Button))]
    public class ExpanderWithAutoHide : Expander
    {
        public object HeaderTitle
        {
            get { return GetValue(HeaderTitleProperty); }
            set { SetValue(HeaderTitleProperty, value); }
        }

        public static readonly DependencyProperty HeaderTitleProperty;


        public object CollapsedContent
        {
            get { return GetValue(CollapsedContentProperty); }
            set { SetValue(CollapsedContentProperty, value); }
        }

        public static readonly DependencyProperty CollapsedContentProperty;


        public bool AutoHide
        {
            get { return (bool)GetValue(AutoHideProperty); }
            set { SetValue(AutoHideProperty, value); }
        }

        /// <summary>
        /// Defaults to false and binds two-way by default, so toggling it through the auto-hide
        /// button writes back to a bound source.
        /// </summary>
        public static readonly DependencyProperty AutoHideProperty;


        static ExpanderWithAutoHide()
        {
            _myType = typeof(ExpanderWithAutoHide);
            HeaderTitleProperty =
                DependencyProperty.Register("HeaderTitle", typeof(object), _myType);
            CollapsedContentProperty =
                DependencyProperty.Register("CollapsedContent", typeof(object), _myType);
            AutoHideProperty =
                DependencyProperty.Register("AutoHide", typeof(bool), _myType, new FrameworkPropertyMetadata(
                        false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));
            // Makes the control resolve its default style under its own type key rather than
            // Expander's, which is what supplies the template and its PART_ elements.
            DefaultStyleKeyProperty.OverrideMetadata(_myType, new FrameworkPropertyMetadata((_myType)));
        }

        /// <summary>
        /// Assigned at the start of the static constructor, before the registrations that use it.
        /// </summary>
        private static Type _myType;

        /// <summary>
        /// Created with no dispatcher argument, so each timer ticks on the dispatcher of the thread
        /// that constructs the control.
        /// </summary>
        private DispatcherTimer _timerAutoShow = new DispatcherTimer();
        private DispatcherTimer _timerAutoHide = new DispatcherTimer();

        public ExpanderWithAutoHide()
        {
            // The tick handler stops its own timer, turning each timer into a one-shot delay that
            // must be started again for every hover change.
            _timerAutoShow.Tick += (o, e)
                =>
                {
                    this.IsExpanded = true;
                    _timerAutoShow.Stop();
                };
            _timerAutoShow.Interval = TimeSpan.FromSeconds(0.2);

            _timerAutoHide.Tick += (o, e)
                =>
                {
                    this.IsExpanded = false;
                    _timerAutoHide.Stop();
                };

            _timerAutoHide.Interval = TimeSpan.FromSeconds(0.5);
        }

        private Button _btnExpandCollapse;
        private FrameworkElement _feHeader;

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // Only the click is hooked, so no field keeps this button; any template part may be
            // absent, and each is skipped when null.
            Button btnAutoHide = GetTemplateChild("PART_BtnAutoHide") as Button;
            if (btnAutoHide != null)
            {
                btnAutoHide.Click += AutoHide_Click;
            }

            _btnExpandCollapse = GetTemplateChild("PART_BtnExpandCollapse") as Button;
            if (_btnExpandCollapse != null)
            {
                _btnExpandCollapse.Click += ExpandCollapse_Click;
            }

            _feHeader = GetTemplateChild("PART_Header") as FrameworkElement;
            if (_feHeader != null)
            {
                // The hover handlers check AutoHide at event time, so toggling the property takes
                // effect without rewiring.
                _feHeader.MouseLeave += (o, e)
                    =>
                    {
                        if (AutoHide)
                        {
                            StartDelayedAutoHide();
                        }
                    };
                _feHeader.MouseEnter += (o, e)
                    =>
                    {
                        if (AutoHide)
                        {
                            StartDelayedAutoShow();
                        }
                    };

                _feHeader.ContextMenuOpening += (o, e)
                    =>
                    {
                        if (AutoHide)
                        {
                            // The stop is queued on the dispatcher instead of running inside the
                            // event, so it runs after the current event processing and cancels
                            // both timers at that point.
                            this.Dispatcher.BeginInvoke(
                                new Action(() =>
                                {
                                    StopDelayedAutoShowOrHide();
                                }));
                        }
                    };
                _feHeader.ContextMenuClosing += (o, e)
                    =>
                    {
                        // Hiding is only rescheduled when the header does not report the pointer
                        // over it; otherwise the next MouseLeave starts the hide delay.
                        if (AutoHide && !_feHeader.IsMousePointerOver())
                        {
                            this.Dispatcher.BeginInvoke(
                                new Action(() =>
                                {
                                    StartDelayedAutoHide();
                                }));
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
        /// Turning AutoHide on collapses the control at once; turning it off leaves the current
        /// expansion state unchanged.
        /// </summary>
        private void AutoHide_Click(object sender, RoutedEventArgs e)
        {
            this.AutoHide = !this.AutoHide;
            if (AutoHide) { IsExpanded = false; }
        }

        /// <summary>
        /// Any pending delayed show or hide is cancelled so a queued timer tick cannot override the
        /// user's manual toggle.
        /// </summary>
        private void ExpandCollapse_Click(object sender, RoutedEventArgs e)
        {
            this.IsExpanded = !this.IsExpanded;
            if (AutoHide) { StopDelayedAutoShowOrHide(); }
        }

    }
}

/*
 * Base control for collapsible editing panels that offer Apply and Discard commands. The
 * constructor binds both routed commands to private handlers, which defer to virtual hooks for
 * whether they can run and what they do. When a hook returns true, the panel clears its
 * DataContext. Three dependency properties, each defaulting to true, expose expansion and button
 * presence to the template. When the panel leaves the visual tree, focus moves to a visible,
 * focusable ancestor of its old parent, and subclasses can show or hide a lazily created error
 * tooltip.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Jalvador.BaseLib;
using Jalvador.SharedLibrary;

namespace Jalvador.PlugIns.Visualization3D.Modes
{
    public class ModePanel : HeaderedContentControl
    {
        /// <summary>
        /// Shared by all panels, with empty display text. Each panel handles them through the
        /// CommandBindings added in its constructor.
        /// </summary>
        public static RoutedUICommand Cmd_Apply = new RoutedUICommand(String.Empty, "Cmd_Apply", typeof(ModePanel));
        public static RoutedUICommand Cmd_Discard = new RoutedUICommand(String.Empty, "Cmd_Discard", typeof(ModePanel));

        private ErrorTooltip _errorTooltip = null;

        private void Cmd_Apply_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            OnApplyCanExecute(e);
        }

        protected virtual void OnApplyCanExecute(CanExecuteRoutedEventArgs e) 
        {
            e.CanExecute = true;
        }

        /// <summary>
        /// A true result from OnApply clears the DataContext; false leaves the panel bound to its
        /// current data.
        /// </summary>
        private void Cmd_Apply_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            if (OnApply())
                this.DataContext = null;
        }

        /// <summary>
        /// Default accepts; subclasses return false to keep the DataContext.
        /// </summary>
        protected virtual bool OnApply()
        {
            return true;
        }

        private void Cmd_Discard_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            OnDiscardCanExecute(e);
        }

        protected virtual void OnDiscardCanExecute(CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }
        /// <summary>
        /// Same rule as apply: a true result from OnDiscard clears the DataContext.
        /// </summary>
        private void Cmd_Discard_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            if (OnDiscard())
                this.DataContext = null;
        }
        protected virtual bool OnDiscard()
        {
            return true;
        }

        /// <summary>
        /// Makes ModePanel its own default style key, so a theme style for this type is used
        /// instead of the HeaderedContentControl one.
        /// </summary>
        static ModePanel()
        {
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(ModePanel), new FrameworkPropertyMetadata(typeof(ModePanel)));
        }

        /// <summary>
        /// Arrow cursor so the panel does not inherit a cursor from the view behind it.
        /// </summary>
        public ModePanel()
        {
            this.Cursor = Cursors.Arrow;
            this.CommandBindings.Add(new CommandBinding(Cmd_Apply, Cmd_Apply_Execute, Cmd_Apply_CanExecute));
            this.CommandBindings.Add(new CommandBinding(Cmd_Discard, Cmd_Discard_Execute, Cmd_Discard_CanExecute));
        }

        public static readonly DependencyProperty IsExpandedProperty = DependencyProperty.Register("IsExpanded", typeof(Boolean), typeof(ModePanel), new PropertyMetadata(true));
        public Boolean IsExpanded
        {
            get { return (Boolean)GetValue(IsExpandedProperty); }
            set { SetValue(IsExpandedProperty, value); }
        }

        public static readonly DependencyProperty HasOkButtonProperty = DependencyProperty.Register("HasOkButton", typeof(Boolean), typeof(ModePanel), new PropertyMetadata(true));
        public Boolean HasOkButton
        {
            get { return (Boolean)GetValue(HasOkButtonProperty); }
            set { SetValue(HasOkButtonProperty, value); }
        }

        public static readonly DependencyProperty HasCancelButtonProperty = DependencyProperty.Register("HasCancelButton", typeof(Boolean), typeof(ModePanel), new PropertyMetadata(true));
        public Boolean HasCancelButton
        {
            get { return (Boolean)GetValue(HasCancelButtonProperty); }
            set { SetValue(HasCancelButtonProperty, value); }
        }

        /// <summary>
        /// A null visual parent means the panel was just removed. Focus is then handed to a
        /// focusable, visible ancestor found from the old parent, so it does not stay on a detached
        /// element.
        /// </summary>
        protected override void OnVisualParentChanged(DependencyObject oldParent)
        {
            base.OnVisualParentChanged(oldParent);
            if (System.Windows.Media.VisualTreeHelper.GetParent(this) == null)
            {
                var prevParent = oldParent.TryFindParent<UIElement>(c => c.Focusable && c.IsVisible);
                if (prevParent != null)
                    prevParent.Focus();
            }
        }

        /// <summary>
        /// The tooltip is created on first use and reused afterwards; the last argument is passed
        /// through as the auto-close time in milliseconds.
        /// </summary>
        protected void ShowErrorTooltipFor(UIElement placementTarget, Object errorTooltipContent, int millisecondsAutoClose)
        {
            if (_errorTooltip == null)
                _errorTooltip = new ErrorTooltip();
            _errorTooltip.Show(placementTarget, errorTooltipContent, false, false, millisecondsAutoClose);
        }

        /// <summary>
        /// Does nothing if no tooltip was ever shown.
        /// </summary>
        protected void HideErrorTooltip()
        {
            if (_errorTooltip != null)
                _errorTooltip.Hide();
        }
    }
}

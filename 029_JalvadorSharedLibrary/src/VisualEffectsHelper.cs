using System;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Media.Animation;

namespace Jalvador.SharedLibrary
{
    /// <summary>
    /// How a popup's content comes into view or goes out of it.
    /// </summary>
    public enum PopupVisualEffect
    {
        None,
        /// <summary>The content fades in when the popup opens.</summary>
        Show,
        /// <summary>The content is made transparent when the popup closes.</summary>
        Hide
    }

    /// <summary>
    /// Attached effects for popups: Appearing runs when the popup opens, Disappearing when it closes.
    /// </summary>
    public static class VisualEffectsHelper
    {
        private static readonly Duration s_duration = new Duration(TimeSpan.FromMilliseconds(150));

        public static readonly DependencyProperty AppearingProperty =
            DependencyProperty.RegisterAttached("Appearing", typeof(PopupVisualEffect), typeof(VisualEffectsHelper),
                new PropertyMetadata(PopupVisualEffect.None, OnEffectChanged));

        public static readonly DependencyProperty DisappearingProperty =
            DependencyProperty.RegisterAttached("Disappearing", typeof(PopupVisualEffect), typeof(VisualEffectsHelper),
                new PropertyMetadata(PopupVisualEffect.None, OnEffectChanged));

        public static PopupVisualEffect GetAppearing(DependencyObject d) => (PopupVisualEffect)d.GetValue(AppearingProperty);
        public static void SetAppearing(DependencyObject d, PopupVisualEffect value) => d.SetValue(AppearingProperty, value);
        public static PopupVisualEffect GetDisappearing(DependencyObject d) => (PopupVisualEffect)d.GetValue(DisappearingProperty);
        public static void SetDisappearing(DependencyObject d, PopupVisualEffect value) => d.SetValue(DisappearingProperty, value);

        private static void OnEffectChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is Popup popup)
            {
                // subscribed once per popup whatever the number of effects set
                popup.Opened -= OnPopupOpened;
                popup.Closed -= OnPopupClosed;
                popup.Opened += OnPopupOpened;
                popup.Closed += OnPopupClosed;
            }
        }

        private static void OnPopupOpened(object sender, EventArgs e)
        {
            var popup = (Popup)sender;
            if (popup.Child != null && GetAppearing(popup) == PopupVisualEffect.Show)
                popup.Child.BeginAnimation(UIElement.OpacityProperty, new DoubleAnimation(0.0, 1.0, s_duration));
        }

        private static void OnPopupClosed(object sender, EventArgs e)
        {
            var popup = (Popup)sender;
            if (popup.Child != null && GetDisappearing(popup) == PopupVisualEffect.Hide)
            {
                popup.Child.BeginAnimation(UIElement.OpacityProperty, null);
                popup.Child.Opacity = 0.0;
            }
        }
    }
}

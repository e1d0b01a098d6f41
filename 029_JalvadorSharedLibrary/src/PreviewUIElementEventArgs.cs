using System;
using System.Windows;

namespace Jalvador.SharedLibrary
{
    /// <summary>
    /// Carries the UI element whose accessibility is being previewed on the functionality
    /// configuration page.
    /// </summary>
    public class PreviewUIElementEventArgs : EventArgs
    {
        public PreviewUIElementEventArgs(string key, string target, FrameworkElement uiElement, bool isAccessible)
        {
            Key = key;
            Target = target;
            UIElement = uiElement;
            IsAccessible = isAccessible;
        }

        public string Key { get; private set; }
        public string Target { get; private set; }
        public FrameworkElement UIElement { get; private set; }
        public bool IsAccessible { get; private set; }
    }
}

/*
 * Builds a style model from every host in the page editor once the window is up, and shows that
 * model's groups in a list. It raises IsListContentLoaded after the list has generated its item
 * containers, or at once when there are no groups. The OK button writes the model back through
 * ApplyToTargets.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Threading;

using static Jalvador.PlugIns.HMIDesigner.StyleManagerControl;

using Jalvador.BaseLib;
using Jalvador.Themes;
using Jalvador.HMIComponents.Editor;
using Jalvador.SharedLibrary;

namespace Jalvador.PlugIns.HMIDesigner
{
    public partial class StyleManagerWnd : TWindow, IHelp
    {
        private PageEditor _editor;
        private StyleManager _root;

        public StyleManagerWnd(PageEditor editor)
        {
            _editor = editor;
            InitializeComponent();

            // Background priority defers building the model until the constructor has returned and
            // pending render and loaded work has run.
            Dispatcher.BeginInvoke(new Action(() =>
            {

                _root = new StyleManager(_editor);

                foreach (var host in _editor.EditorControl.Hosts)
                    _root.GetOrCreate(host);

                if (_root.Groups.Any())
                {
                    // Subscribed before ItemsSource is assigned so that the generator's change to
                    // ContainersGenerated cannot be missed.
                    __List.ItemContainerGenerator.StatusChanged += ListItemContainerGenerator_StatusChanged;
                }
                else
                {
                    // With no groups there are no containers to wait for, so the flag is set
                    // directly.
                    IsListContentLoaded = true;
                }
                __List.ItemsSource = _root.Groups;

            }), DispatcherPriority.Background);
        }

        private void ButtonOk_Click(object sender, RoutedEventArgs e)
        {
            _root.ApplyToTargets(null);
        }

        private static Type ThisType = typeof(StyleManagerWnd);

        public static readonly DependencyProperty IsListContentLoadedProperty =
          DependencyProperty.Register("IsListContentLoaded", typeof(bool), ThisType, new PropertyMetadata(BoxedBool.False));
        public bool IsListContentLoaded
        {
            get { return (bool)GetValue(IsListContentLoadedProperty); }
            set { SetValue(IsListContentLoadedProperty, value); }
        }

        private void ListItemContainerGenerator_StatusChanged(object sender, EventArgs e)
        {
            var generator = sender as ItemContainerGenerator;
            // Only the ContainersGenerated status ends the wait, and the handler then detaches
            // itself so later regenerations leave the flag alone.
            if (generator.Status == GeneratorStatus.ContainersGenerated)
            {
                IsListContentLoaded = true;
                __List.ItemContainerGenerator.StatusChanged -= ListItemContainerGenerator_StatusChanged;
            }
        }
        public string HelpKeyword { get { return "HMI"; } }
    }
}

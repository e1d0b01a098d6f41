using System;
using System.Windows;
using System.Windows.Media;
using Jalvador.BaseLib;

namespace Jalvador.SharedLibrary
{
    /// <summary>
    /// Interaction logic for ExpandableInfoPanel.xaml
    /// </summary>
    public partial class ExpandableInfoPanel 
    {
        /// <summary>
        /// Default for ExpandedHeight, in device-independent units.
        /// </summary>
        private const double DEFAULT_EXPANDED_VALUE = 200;

        public ExpandableInfoPanel()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Identifies the Info dependency property.
        /// </summary>
        public static readonly DependencyProperty InfoProperty = DependencyProperty.Register("Info", typeof(string), typeof(ExpandableInfoPanel));

        /// <summary>
        /// Gets or sets some text that brief describes an error.
        /// </summary>
        public string Info
        {
            get => (string)GetValue(InfoProperty);
            set => SetValue(InfoProperty, value);
        }

        /// <summary>
        /// Read from application resources once, when the type initializes, so later resource
        /// changes are not picked up. This requires Application.Current at that moment. It is null
        /// if the key is missing or is not a Brush.
        /// </summary>
        private static Brush DEFAULT_GRID_BORDER_BRUSH_VALUE = Application.Current.Resources["InfoBaloonBorder"] as Brush;

        /// <summary>
        /// Identifies the GridBorderBrushProperty.
        /// </summary>
        public static readonly DependencyProperty GridBorderBrushProperty = DependencyProperty.Register("GridBorderBrush", typeof(Brush), typeof(ExpandableInfoPanel), new PropertyMetadata(DEFAULT_GRID_BORDER_BRUSH_VALUE));

        private static Thickness DEFAULT_GRID_BORDER_THICKNESS_VALUE = new Thickness(1);

        /// <summary>
        /// Identifies the GridBorderThicknessProperty.
        /// </summary>
        public static readonly DependencyProperty GridBorderThicknessProperty = DependencyProperty.Register("GridBorderThickness", typeof(Thickness), typeof(ExpandableInfoPanel), new PropertyMetadata(DEFAULT_GRID_BORDER_THICKNESS_VALUE));

        /// <summary>
        /// Identifies the HelpLinkText dependency property.
        /// </summary>
        public static readonly DependencyProperty HelpLinkTextProperty = DependencyProperty.Register("HelpLinkText", typeof(string), typeof(ExpandableInfoPanel));

        /// <summary>
        /// Gets or sets the text displayed by the help link.
        /// </summary>
        public string HelpLinkText
        {
            get => (string)GetValue(HelpLinkTextProperty);
            set => SetValue(HelpLinkTextProperty, value);
        }

        private static Visibility DEFAULT_HELP_LINK_VISIBILITY_VALUE = Visibility.Visible;

        /// <summary>
        /// Identifies the HelpLinkVisibility dependency property.
        /// </summary>
        public static readonly DependencyProperty HelpLinkVisibilityProperty = DependencyProperty.Register("HelpLinkVisibility", typeof(Visibility), typeof(ExpandableInfoPanel), new PropertyMetadata(DEFAULT_HELP_LINK_VISIBILITY_VALUE));

        /// <summary>
        /// Gets or sets the visibility of the help link.
        /// </summary>
        public Visibility HelpLinkVisibility
        {
            get => (Visibility)GetValue(HelpLinkVisibilityProperty);
            set => SetValue(HelpLinkVisibilityProperty, value);
        }

        /// <summary>
        /// Identifies the IsExpanded dependency property.
        /// </summary>
        public static readonly DependencyProperty IsExpandedProperty = DependencyProperty.Register("IsExpanded", typeof(bool), typeof(ExpandableInfoPanel), new FrameworkPropertyMetadata(BoxedBool.False, IsExpanded_PropertyChanged));

        /// <summary>
        /// Gets or sets a value indicating if the control is expanded or not.
        /// </summary>
        public bool IsExpanded
        {
            get => (bool)GetValue(IsExpandedProperty);
            // The value is stored as BoxedBool.True or BoxedBool.False rather than boxing the bool
            // here.
            set => SetValue(IsExpandedProperty, value ? BoxedBool.True : BoxedBool.False);
        }

        /// <summary>
        /// Identifies the IsExpandedChanged routed event.
        /// </summary>
        public static readonly RoutedEvent IsExpandedChangedEvent = EventManager.RegisterRoutedEvent("IsExpandedChanged", RoutingStrategy.Bubble, typeof(EventHandler), typeof(EventHandler));

        /// <summary>
        /// Send notification of status changed.
        /// </summary>
        public event EventHandler IsExpandedChanged
        {
            add => AddHandler(IsExpandedChangedEvent, value);
            remove => RemoveHandler(IsExpandedChangedEvent, value);
        }

        private static void IsExpanded_PropertyChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // WPF calls this only when the value actually changes, so setting the same value
            // raises no event.
            if (sender is ExpandableInfoPanel infoPanel)
                infoPanel.RaiseEvent(new RoutedEventArgs(IsExpandedChangedEvent, sender));
        }

        /// <summary>
        /// Identifies the ExpandedHeight dependency property.
        /// </summary>
        public static readonly DependencyProperty ExpandedHeightProperty = DependencyProperty.Register("ExpandedHeight", typeof(double), typeof(ExpandableInfoPanel), new PropertyMetadata(DEFAULT_EXPANDED_VALUE));

        /// <summary>
        /// Gets or sets the expanded height value.
        /// </summary>
        public double ExpandedHeight
        {
            get => (double)GetValue(ExpandedHeightProperty);
            set => SetValue(ExpandedHeightProperty, value);
        }

        /// <summary>
        /// Gets or sets the width of the border thickness for the main layout grid.
        /// </summary>
        public Thickness GridBorderThickness
        {
            get => (Thickness)GetValue(GridBorderThicknessProperty);
            set => SetValue(GridBorderThicknessProperty, value);
        }

        /// <summary>
        /// Gets or sets the brush applied to the border of the main grid.
        /// </summary>
        public Brush GridBorderBrush
        {
            get => (Brush)GetValue(GridBorderBrushProperty);
            set => SetValue(GridBorderBrushProperty, value);
        }

        /// <summary>
        /// Raised when the Url target must be shown.
        /// </summary>
        public event EventHandler HelpRequested;

        private void OnLaunchHelp(object sender, RoutedEventArgs e)
        {
            // The panel does not open the link itself; the subscribers decide what to show.
            // Without subscribers, clicking the link does nothing.
            HelpRequested?.Invoke(this, EventArgs.Empty);
        }

        private void Control_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // A click anywhere in the border only expands the panel. Nothing here collapses it, so
            // that must come from outside through IsExpanded.
            if (!IsExpanded)
                IsExpanded = true;
        }
    }
}

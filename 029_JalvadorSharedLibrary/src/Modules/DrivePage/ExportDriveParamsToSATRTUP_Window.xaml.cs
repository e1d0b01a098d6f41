/*
 * Code-behind for a dialog that collects VR, MaxVR, Channel and Note as dependency properties,
 * which the markup can bind to. The Generate button sets DialogResult to true, and WPF then closes
 * a dialog shown with ShowDialog and makes that call return true.
 */
using System;
using System.Windows;

namespace Jalvador.SharedLibrary.Modules.DrivePage
{
    /// <summary>
    /// Interaction logic for ExportDriveParamsToSATRTUP_Window.xaml
    /// </summary>
    public partial class ExportDriveParamsToSATRTUP_Window
    {
        /// <summary>
        /// Owner type shared by all four registrations below.
        /// </summary>
        static Type MyType = typeof(ExportDriveParamsToSATRTUP_Window);

        public static readonly DependencyProperty VRProperty = DependencyProperty.Register("VR", typeof(int), MyType, new PropertyMetadata(0));
        /// <summary>
        /// The default of int.MaxValue means MaxVR imposes no upper limit until a caller sets it.
        /// </summary>
        public static readonly DependencyProperty MaxVRProperty = DependencyProperty.Register("MaxVR", typeof(int), MyType, new PropertyMetadata(int.MaxValue));
        public static readonly DependencyProperty ChannelProperty = DependencyProperty.Register("Channel", typeof(int), MyType, new PropertyMetadata(0));
        public static readonly DependencyProperty NoteProperty = DependencyProperty.Register("Note", typeof(object), MyType);

        public int VR
        {
            get { return (int)GetValue(VRProperty); }
            set { SetValue(VRProperty, value); }
        }

        public int MaxVR
        {
            get { return (int)GetValue(MaxVRProperty); }
            set { SetValue(MaxVRProperty, value); }
        }

        public int Channel
        {
            get { return (int)GetValue(ChannelProperty); }
            set { SetValue(ChannelProperty, value); }
        }

        public object Note
        {
            get { return GetValue(NoteProperty); }
            set { SetValue(NoteProperty, value); }
        }

        public ExportDriveParamsToSATRTUP_Window()
        {
            InitializeComponent();
        }

        private void OnGenerate_Clicked(object sender, RoutedEventArgs e)
        {
            // WPF allows DialogResult only on a window opened with ShowDialog, and throws
            // InvalidOperationException otherwise.
            DialogResult = true;
        }
    }
}

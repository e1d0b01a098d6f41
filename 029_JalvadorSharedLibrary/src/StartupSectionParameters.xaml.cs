/*
 * A WPF user control that exposes VR, MaxVR, Channel, Note and HasError as dependency properties
 * so a hosting view can bind to them. HasError is not meant to be set by hand. The constructor
 * binds it one way to the Validation.HasError flags of two text boxes declared in the XAML, which
 * pass through BooleanMultiConverter.ORConverter.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Markup;
using Jalvador.BaseLib;

namespace Jalvador.SharedLibrary
{
    public partial class StartupSectionParameters : UserControl
    {
        /// <summary>
        /// Shared owner type for every registration below.
        /// </summary>
        private static Type MyType = typeof(StartupSectionParameters);

        public static readonly DependencyProperty VRProperty = DependencyProperty.Register("VR", typeof(int), MyType, new PropertyMetadata(0));
        public int VR
        {
            get { return (int)GetValue(VRProperty); }
            set { SetValue(VRProperty, value); }
        }

        /// <summary>
        /// Defaults to int.MaxValue rather than 0, unlike VR and Channel.
        /// </summary>
        public static readonly DependencyProperty MaxVRProperty = DependencyProperty.Register("MaxVR", typeof(int), MyType, new PropertyMetadata(int.MaxValue));
        public int MaxVR
        {
            get { return (int)GetValue(MaxVRProperty); }
            set { SetValue(MaxVRProperty, value); }
        }

        public static readonly DependencyProperty ChannelProperty = DependencyProperty.Register("Channel", typeof(int), MyType, new PropertyMetadata(0));
        public int Channel
        {
            get { return (int)GetValue(ChannelProperty); }
            set { SetValue(ChannelProperty, value); }
        }

        public static readonly DependencyProperty NoteProperty = DependencyProperty.Register("Note", typeof(object), MyType, new PropertyMetadata(null));
        public object Note
        {
            get { return GetValue(NoteProperty); }
            set { SetValue(NoteProperty, value); }
        }

        public static readonly DependencyProperty HasErrorProperty = DependencyProperty.Register("HasError", typeof(bool), MyType, new PropertyMetadata(BoxedBool.False));
        public bool HasError
        {
            get { return (bool)GetValue(HasErrorProperty); }
            set { SetValue(HasErrorProperty, value); }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="StartupSectionParameters"/> class.
        /// </summary>
        public StartupSectionParameters()
        {
            // Must run before the bindings below, because it creates __tbVR and __tbErrorChannel;
            // without it both sources would be null.
            InitializeComponent();

            MultiBinding bi = new MultiBinding();
            // The parentheses make the path the attached property Validation.HasError rather than
            // a normal property of the text box.
            bi.Bindings.Add(new Binding("(Validation.HasError)") { Source = __tbVR });
            bi.Bindings.Add(new Binding("(Validation.HasError)") { Source = __tbErrorChannel });
            bi.Mode = BindingMode.OneWay;
            bi.Converter = BooleanMultiConverter.ORConverter;

            // Because the binding is OneWay, a later local assignment to HasError would replace it
            // and stop tracking the text boxes.
            BindingOperations.SetBinding(this, StartupSectionParameters.HasErrorProperty, bi);
        }
    }
}

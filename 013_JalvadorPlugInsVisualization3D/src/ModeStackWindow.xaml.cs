/*
 * A window that uses the mode manager of the navigator it is given as its data context. It also
 * has three string dependency properties that name what the left, right and middle mouse buttons
 * do. Each defaults to an empty string. HelpKeyword supplies the key used for help lookup.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Windows.Native;
using System.Windows.Interop;
using System.Diagnostics;
using Jalvador.SharedLibrary;
using Jalvador.Themes;
using DebugX = System.Diagnostics.Debug;
using Jalvador.PlugIns.Visualization3D.Modes;

namespace Jalvador.PlugIns.Visualization3D
{
    public partial class ModeStackWindow : TWindow, IHelp
    {
        /// <summary>
        /// Owner type used when registering the dependency properties below.
        /// </summary>
        private static readonly Type MyType = typeof(ModeStackWindow);

        public string HelpKeyword => "Vizualization3D";

        public string LMBFunction { get { return (string)GetValue(LMBFunctionProperty); } set { SetValue(LMBFunctionProperty, value); } }
        public static readonly DependencyProperty LMBFunctionProperty = DependencyProperty.Register(nameof(LMBFunction), typeof(string), MyType, new PropertyMetadata(string.Empty));

        public string RMBFunction { get { return (string)GetValue(RMBFunctionProperty); } set { SetValue(RMBFunctionProperty, value); } }
        public static readonly DependencyProperty RMBFunctionProperty = DependencyProperty.Register(nameof(RMBFunction), typeof(string), MyType, new PropertyMetadata(string.Empty));

        public string MMBFunction { get { return (string)GetValue(MMBFunctionProperty); } set { SetValue(MMBFunctionProperty, value); } }
        public static readonly DependencyProperty MMBFunctionProperty = DependencyProperty.Register(nameof(MMBFunction), typeof(string), MyType, new PropertyMetadata(string.Empty));

        public ModeStackWindow(ViewNavigator3D navigator)
        {
            // The data context is set before InitializeComponent, so bindings declared in the
            // markup resolve against the mode manager as soon as they are created.
            DataContext = navigator.ModeManager;
            InitializeComponent();
        }
    }
}

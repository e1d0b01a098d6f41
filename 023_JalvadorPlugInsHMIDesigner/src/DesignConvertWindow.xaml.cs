/*
 * Dialog in which the user picks how design content is adapted when the canvas size changes. Three
 * toggle buttons write an HMIResizeMode into SelectedAction. OldCanvasSize, NewCanvasSize and
 * ScaleImages are dependency properties, so the caller can set them before showing the dialog and
 * read them afterwards. OK sets DialogResult to true.
 */
using System.Windows;
using Jalvador.BaseLib;
using Jalvador.SharedLibrary;
using Jalvador.TGDLib;
using Jalvador.Themes;

namespace Jalvador.PlugIns.HMIDesigner
{
    public partial class DesignConvertWindow : TWindow, IHelp
    {
        /// <summary>
        /// Defaults to Scale, which stays in effect until one of the buttons raises Checked.
        /// </summary>
        public static readonly DependencyProperty SelectedActionProperty =
            DependencyProperty.Register("SelectedAction", typeof(HMIResizeMode), typeof(DesignConvertWindow), new PropertyMetadata(HMIResizeMode.Scale));

        /// <summary>
        /// Both sizes default to Size.Empty until the caller assigns them.
        /// </summary>
        public static readonly DependencyProperty OldCanvasSizeProperty =
            DependencyProperty.Register("OldCanvasSize", typeof(Size), typeof(DesignConvertWindow), new PropertyMetadata(Size.Empty));

        public static readonly DependencyProperty NewCanvasSizeProperty =
            DependencyProperty.Register("NewCanvasSize", typeof(Size), typeof(DesignConvertWindow), new PropertyMetadata(Size.Empty));

        /// <summary>
        /// Defaults to true.
        /// </summary>
        public static readonly DependencyProperty ScaleImagesProperty =
            DependencyProperty.Register("ScaleImages", typeof(bool), typeof(DesignConvertWindow), new PropertyMetadata(BoxedBool.True));

        public DesignConvertWindow()
        {
            InitializeComponent();
            // Only Checked is handled, so unchecking a button does not reset the mode. The most
            // recently checked button decides the value.
            __buttonEnlargeCanvas.Checked += (s, e) => SelectedAction = HMIResizeMode.NoMove;
            __buttonCenteredContent.Checked += (s, e) => SelectedAction = HMIResizeMode.Center;
            __buttonScaleContent.Checked += (s, e) => SelectedAction = HMIResizeMode.Scale;
        }

        /// <summary>
        /// Keyword used for context help through IHelp.
        /// </summary>
        public string HelpKeyword
        {
            get { return "HMI"; }
        }

        public HMIResizeMode SelectedAction
        {
            get { return (HMIResizeMode)GetValue(SelectedActionProperty); }
            set { SetValue(SelectedActionProperty, value); }
        }

        public Size OldCanvasSize
        {
            get { return (Size)GetValue(OldCanvasSizeProperty); }
            set { SetValue(OldCanvasSizeProperty, value); }
        }

        public Size NewCanvasSize
        {
            get { return (Size)GetValue(NewCanvasSizeProperty); }
            set { SetValue(NewCanvasSizeProperty, value); }
        }

        public bool ScaleImages
        {
            get { return (bool)GetValue(ScaleImagesProperty); }
            set { SetValue(ScaleImagesProperty, value); }
        }

        private void OnClickOk(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult closes a window shown with ShowDialog and makes that call
            // return true.
            DialogResult = true;
        }
    }
}

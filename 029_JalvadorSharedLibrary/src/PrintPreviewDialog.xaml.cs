/*
 * Shows a print preview window that closes from its button and gives a fixed help keyword. Its
 * document viewer does not print by itself; the print command runs whatever action the caller
 * assigns.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace Jalvador.SharedLibrary
{
    /// <summary>
    /// Interaction logic for PrintPreviewWindow.xaml
    /// </summary>
    public partial class PrintPreviewDialog : Jalvador.Themes.TWindow, IHelp
    {
        public PrintPreviewDialog()
        {
            InitializeComponent();
        }
        public PrintPreviewDocumentViewer DocumentViewer
        {
            get => documentViewer;
            set => documentViewer = value;
        }

        private void closeButton_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        public string HelpKeyword => "MotionPerfect";

    }
    public class PrintPreviewDocumentViewer : DocumentViewer
    {
        public Action PrintExecute { get; set; }
        
        /// <summary>
        /// The base printing is replaced, so when PrintExecute is null the print command does
        /// nothing.
        /// </summary>
        protected override void OnPrintCommand()
        {
            PrintExecute?.Invoke();
        }
    }
}

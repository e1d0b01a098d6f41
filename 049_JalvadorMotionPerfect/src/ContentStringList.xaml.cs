/*
 * Shows a text list between an optional prologue and an optional epilogue. Either framing text
 * that is null or empty is collapsed, so it takes no space in the layout.
 */
using System.Windows;
using System.Windows.Controls;
using Jalvador.SharedLibrary;
using Jalvador.MotionPerfect.LocalResources;

namespace Jalvador.MotionPerfect
{
    /// <summary>
    /// Interaction logic for ContentStringList.xaml
    /// </summary>
    public partial class ContentStringList : UserControl
    {
        public ContentStringList(string prologue, string list, string epilogue)
        {
            InitializeComponent();

            if (string.IsNullOrEmpty(prologue))
            {
                __Prologue.Visibility = Visibility.Collapsed;
            }
            else
            {
                __Prologue.Text = prologue;
            }

            if (string.IsNullOrEmpty(epilogue))
            {
                __Epilogue.Visibility = Visibility.Collapsed;
            }
            else
            {
                __Epilogue.Text = epilogue;
            }

            // The list text is always assigned, so a null or empty list leaves __List visible but
            // blank rather than collapsed.
            __List.Text = list;
        }
    }
}

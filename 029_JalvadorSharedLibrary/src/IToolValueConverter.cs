namespace Jalvador.SharedLibrary
{
    using System.Windows;
    using System.Windows.Data;
    using System.Windows.Input;
    using System.Windows.Media;


    /// <summary>
    /// A value converter that can be picked in a tool, with its own display name, command and
    /// keyboard shortcut.
    /// </summary>
    public interface IToolValueConverter : IValueConverter
    {
        ValuePresenterMask Mask
        {
            get;
        }

        string DisplayName
        {
            get;
        }

        ResourceKey DisplayIconKey
        {
            get;
        }

        string GestureText
        {
            get;
        }

        ICommand ConverterCommand
        {
            get;
        }

        InputGesture Shortcut
        {
            get;
        }

        /// <summary>
        /// Computes foreground color for a value considering presentation state
        /// and whether value is being selected.
        /// </summary>
        /// <param name="value">The value to be presented.</param>
        /// <param name="state">Value presentation state.</param>
        /// <param name="isSelected">Indicates whether value is being selected.</param>
        /// <param name="isSelectionActive">Indicates whether the container is on the active window.</param>
        /// <returns>Foreground color.</returns>
        Brush ForegroundColorFor(object value, ToolValueState state, bool isSelected, bool isSelectionActive);

        /// <summary>
        /// Computes background color for a value considering presentation state
        /// and whether value is being selected.
        /// </summary>
        /// <param name="value">The value to be presented.</param>
        /// <param name="state">Value presentation state.</param>
        /// <param name="isSelected">Indicates whether value is being selected.</param>
        /// <param name="isSelectionActive">Indicates whether the container is on the active window.</param>
        /// <param name="isReadOnly">Indicates whether the value is read-only and should not have a edit background color.</param>
        /// <returns>Background color.</returns>
        Brush BackgroundColorFor(object value, ToolValueState state, bool isSelected, bool isSelectionActive, bool isReadOnly);
    }
}

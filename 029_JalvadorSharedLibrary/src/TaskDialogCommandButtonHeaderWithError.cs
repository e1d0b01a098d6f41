/*
 * Extends the TaskDialog command-button header with two dependency properties, Error and HasError.
 * Its static constructor registers both properties and points DefaultStyleKey at this type, so WPF
 * looks up a style keyed to this class instead of the base header's.
 */
#region

using System.Windows;
using Pelrorix.Windows.Controls;

#endregion

namespace Jalvador.SharedLibrary
{
    public class TaskDialogCommandButtonHeaderWithError : TaskDialogCommandButtonHeader
    {
        public static DependencyProperty ErrorProperty;
        public static DependencyProperty HasErrorProperty;

        static TaskDialogCommandButtonHeaderWithError()
        {
            ErrorProperty = DependencyProperty.Register("Error", typeof(object), typeof(TaskDialogCommandButtonHeaderWithError));
            HasErrorProperty = DependencyProperty.Register("HasError", typeof(bool), typeof(TaskDialogCommandButtonHeaderWithError));
            DefaultStyleKeyProperty.OverrideMetadata(typeof(TaskDialogCommandButtonHeaderWithError), new FrameworkPropertyMetadata(typeof(TaskDialogCommandButtonHeaderWithError)));
        }

        public object Error
        {
            // Reading gives back the stored value only when it is a string; any other object reads
            // back as null.
            get => GetValue(ErrorProperty) as string;
            set => SetValue(ErrorProperty, value);
        }

        public bool? HasError
        {
            get => GetValue(HasErrorProperty) as bool?;
            set => SetValue(HasErrorProperty, value);
        }
    }
}

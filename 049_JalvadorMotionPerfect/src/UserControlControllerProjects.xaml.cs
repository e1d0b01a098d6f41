/*
 * WPF value converters that map a program type, or a file name's extension, to an icon or a
 * description. Each converter is exposed as a static Instance for use in bindings and works one
 * way only, because ConvertBack returns Binding.DoNothing. Also defines the action panel for the
 * create-project task dialog: each of its four buttons records a ProjectCreateMethod, sets the
 * parent window's DialogResult to true and closes it.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using Jalvador.CommunicationsLibrary;

using Jalvador.MotionPerfect.LocalResources;
using Jalvador.SharedLibrary;

namespace Jalvador.MotionPerfect
{
  #region ProgramType2ImageConverter

  [System.Windows.Data.ValueConversion(typeof(Jalvador.CommunicationsLibrary.ProgramType_t), typeof(string))]
  class ProgramType2ImageConverter : System.Windows.Data.IValueConverter
  {
    public static ProgramType2ImageConverter Instance = new ProgramType2ImageConverter();

    /// <summary>
    /// Casts directly, so a value that is not a ProgramType_t throws instead of falling back to a
    /// default icon.
    /// </summary>
    public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
      return FileTypeDescriptor.IconFromProgramType((ProgramType_t)value);
    }

    public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
      return Binding.DoNothing;
    }
  }

  #endregion

  #region FileName2ImageConverter

  [System.Windows.Data.ValueConversion(typeof(string), typeof(string))]
  class FileName2ImageConverter : System.Windows.Data.IValueConverter
  {
    public static FileName2ImageConverter Instance = new FileName2ImageConverter();
    public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
      // GetExtension keeps the leading dot, for example ".bas" from "main.bas", and that extension
      // is first turned into a program type and then into an icon.
      return FileTypeDescriptor.IconFromProgramType(ProgramTypeExtensions.GetProgramTypeFromExtension(System.IO.Path.GetExtension((string)value)));
    }

    public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
      return Binding.DoNothing;
    }
  }

  #endregion
  #region ProgramType2DescriptionConverter

  [System.Windows.Data.ValueConversion(typeof(Jalvador.CommunicationsLibrary.ProgramType_t), typeof(string))]
  class ProgramType2DescriptionConverter : System.Windows.Data.IValueConverter
  {
    public static ProgramType2DescriptionConverter Instance = new ProgramType2DescriptionConverter();

    public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
      return FileTypeDescriptor.DescriptionFromProgramType((ProgramType_t)value);
    }

    public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
      return Binding.DoNothing;
    }
  }

  #endregion

  /// <summary>
  ///   Actions for Controller->Create dialog
  /// </summary>
  public partial class CreateProjectAction : UserControl
  {
    readonly Pelrorix.Windows.Controls.TaskDialogWindow _parentWindow;

    /// <summary>
    /// Meaningful only after the parent dialog has closed with a true result; if the dialog is
    /// closed any other way it keeps its default value.
    /// </summary>
    public ProjectCreateMethod Method { get; private set; }

    public CreateProjectAction(Pelrorix.Windows.Controls.TaskDialogWindow parentWindow)
    {
      _parentWindow = parentWindow;
      InitializeComponent();

      // Method is set before Close, so a caller reading it after ShowDialog returns sees the
      // chosen action.
      this.__buttonNew.Click += (s, e) =>
      {
        Method = ProjectCreateMethod.NewProject;
        _parentWindow.DialogResult = true;
        _parentWindow.Close();
      };

      this.__buttonLoad.Click += (s, e) =>
      {
        Method = ProjectCreateMethod.LoadOntoController;
        _parentWindow.DialogResult = true;
        _parentWindow.Close();
      };

      this.__buttonSync.Click += (s, e) =>
      {
        Method = ProjectCreateMethod.SyncExisting;
        _parentWindow.DialogResult = true;
        _parentWindow.Close();
      };

      this.__buttonFromController.Click += (s, e) =>
      {
        Method = ProjectCreateMethod.CreateFromController;
        _parentWindow.DialogResult = true;
        _parentWindow.Close();
      };
    }
  }
}

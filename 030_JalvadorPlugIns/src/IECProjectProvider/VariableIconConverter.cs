/*
 * Chooses the icon for a variable row from its flags. Like the program icon converter, it returns
 * a shared ImageSource or its pack Uri, depending on the binding's target type. The flags are
 * checked in a fixed priority: task, retain, input (split into in-out and plain input), then
 * output. A plain file icon is the fallback.
 */
using System;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Globalization;
using Jalvador.PlugIns.IECProjectProvider.IEC61331;

namespace Jalvador.PlugIns.IECProjectProvider
{
  public class VariableIconConverter : Jalvador.BaseLib.Singleton<VariableIconConverter>, IValueConverter
  {
    #region Converter Implementation

    /// <summary>
    /// Example: a variable that is both retain and input shows the retain icon, because IsRetain is
    /// checked before IsInput; one with both IsInput and IsINOUT shows the mid icon.
    /// </summary>
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
      ProjectItemVar projectItemVar = value as ProjectItemVar;
      if (projectItemVar == null)
      {
        // Non-variable values and null get no icon.
        return null;
      }

      bool useImage = (targetType == typeof(ImageSource))
                   || targetType.IsSubclassOf(typeof(ImageSource));

      // Task entries use the global-variables icon and take priority over every other flag.
      if (projectItemVar.IsTask)
      {
        return useImage ? _globalVariablesImage : (object)_globalVariables;
      }

      if (projectItemVar.IsRetain)
      {
        return useImage ? _retainVariablesImage : (object)_retainVariables;
      }

      if (projectItemVar.IsInput)
      {
        if (projectItemVar.IsINOUT)
        {
          return useImage ? _varComplexMidImage : (object)_varComplexMid;
        }
        else
        {
          return useImage ? _varComplexInImage : (object)_varComplexIn;
        }
      }

      // Reached only by variables that are not inputs, so an in-out variable never gets the output
      // icon even if IsOutput is also set.
      if (projectItemVar.IsOutput)
      {
        return useImage ? _varComplexOutImage : (object)_varComplexOut;
      }

      // A variable with none of the checked flags falls back to the file icon.
      return useImage ? _fileImage : (object)_file;
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
      // Binding.DoNothing makes a two-way binding leave its source untouched.
      return Binding.DoNothing;
    }
    #endregion

    #region Private helpers

    // Somewhat redundant, but can provide both forms.
    private static readonly Uri _globalVariables = new Uri("/IECProjectProvider.MPPlugIn;component/Images/GlobalVariables.png", UriKind.RelativeOrAbsolute),
                                _retainVariables = new Uri("/JalvadorSharedLibrary;component/Images/SaveIcon.png", UriKind.RelativeOrAbsolute),
                                _varComplexMid = new Uri("/IECProjectProvider.MPPlugIn;component/Images/VarComplexMid.png", UriKind.RelativeOrAbsolute),
                                _varComplexIn = new Uri("/IECProjectProvider.MPPlugIn;component/Images/VarComplexIn.png", UriKind.RelativeOrAbsolute),
                                _varComplexOut = new Uri("/IECProjectProvider.MPPlugIn;component/Images/VarComplexOut.png", UriKind.RelativeOrAbsolute),
                                _file = new Uri("/JalvadorSharedLibrary;component/Images/File.png", UriKind.RelativeOrAbsolute);

    // Images for BitmapImage or image sources.
    private static readonly ImageSource _globalVariablesImage = new BitmapImage(_globalVariables),
                                        _retainVariablesImage = new BitmapImage(_retainVariables),
                                        _varComplexMidImage = new BitmapImage(_varComplexMid),
                                        _varComplexInImage = new BitmapImage(_varComplexIn),
                                        _varComplexOutImage = new BitmapImage(_varComplexOut),
                                        _fileImage = new BitmapImage(_file);
    #endregion
  }
}

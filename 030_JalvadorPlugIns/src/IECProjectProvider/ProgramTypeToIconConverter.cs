/*
 * Picks the tree icon for a project item from a multi-binding: values[0] is the item, and an
 * optional values[1] is a protection flag. A file always gets the same icon. A program gets a
 * sub-program or UDFB icon unless the converter parameter is true. Otherwise it gets an icon for
 * its language (FBD, IL, LD, SFC or ST), using the locked variant when protected. The result is a
 * shared ImageSource when the target type is ImageSource or derives from it, and otherwise the
 * pack Uri of the same image.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Jalvador.PlugIns.IECProjectProvider.IEC61331;
using Jalvador.BaseLib;

namespace Jalvador.PlugIns.IECProjectProvider
{
  /// <summary>Converter for choosing the icon for project tree display items.</summary>
  public class ProgramTypeToIconConverter: Singleton<ProgramTypeToIconConverter>, IMultiValueConverter
  {
    #region Converter Implementation

    /// <summary>
    /// Example: a protected LD program bound with values[1] = true and a target type of ImageSource
    /// returns _imageProgramLDLocked; with a target type of object the same item returns
    /// _uriProgramLDLocked.
    /// </summary>
    public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
    {
      object programOrFile = values[0];
      // The second value is optional; only a boxed bool counts as the flag, while null, any other
      // value or a missing entry leaves isProtected false here and defers to the program below.
      object protectionStatus = values.Length > 1 ? values[1] : null;
      bool isProtected = protectionStatus is bool?
                       ? (protectionStatus as bool?).Value
                       : false;

      // ImageSource or a subclass such as BitmapImage selects an image, while object, Uri or any
      // other type selects the Uri.
      bool useImage = (targetType == typeof(ImageSource))
                   || targetType.IsSubclassOf(typeof(ImageSource));

      ProjectItemFile file = programOrFile as ProjectItemFile;
      if (file != null)
      {
        // Files are matched before programs and ignore the protection flag.
        return useImage ? _imageFile : (object)_uriFile;
      }

      var program = programOrFile as ProjectItemProgram;
      if (program == null)
      {
        // Items that are neither a file nor a program, including null, get no icon.
        return null;
      }

      // The program's own IsProtected decides only when no bool flag was bound, so a bound flag of
      // false overrides a protected program.
      if (!(protectionStatus is bool?))
      {
        isProtected = program.IsProtected;
      }

      // A parameter of true requests the icon of the plain program type, ignoring
      // sub program and UDFB icons.
      bool noExtended = (parameter is bool? && (parameter as bool?).GetValueOrDefault() && (parameter as bool?).HasValue);

      // Sub-program is tested before UDFB, so a program that is both shows the sub-program icon;
      // neither of these two icons has a locked variant.
      if (!noExtended && program.IsSubProgram)
      {
        return useImage ? _imageSubProgram : (object)_uriSubProgram;
      }
      if (!noExtended && program.IsUDFB)
      {
        return useImage ? _imageUDFB : (object)_uriUDFB;
      }

      // regular programs
      if (program is ProjectItemProgramFBD)
      {
        // The five language branches follow the same pattern: an unlocked icon, or its locked
        // variant when isProtected is true.
        if (!isProtected)
        {
          return useImage ? _imageProgramFBD : (object)_uriProgramFBD;
        }
        else
        {
          return useImage ? _imageProgramFBDLocked : (object)_uriProgramFBDLocked;
        }
      }
      if (program is ProjectItemProgramIL)
      {
        if (!isProtected)
        {
          return useImage ? _imageProgramIL : (object)_uriProgramIL;
        }
        else
        {
          return useImage ? _imageProgramILLocked : (object)_uriProgramILLocked;
        }
      }
      if (program is ProjectItemProgramLD)
      {
        if (!isProtected)
        {
          return useImage ? _imageProgramLD : (object)_uriProgramLD;
        }
        else
        {
          return useImage ? _imageProgramLDLocked : (object)_uriProgramLDLocked;
        }
      }
      if (program is ProjectItemProgramSFC)
      {
        if (!isProtected)
        {
          return useImage ? _imageProgramSFC : (object)_uriProgramSFC;
        }
        else
        {
          return useImage ? _imageProgramSFCLocked : (object)_uriProgramSFCLocked;
        }
      }
      if (program is ProjectItemProgramST)
      {
        if (!isProtected)
        {
          return useImage ? _imageProgramST : (object)_uriProgramST;
        }
        else
        {
          return useImage ? _imageProgramSTLocked : (object)_uriProgramSTLocked;
        }
      }
      // A program of any other class gets no icon.
      return null;
    }

    /// <summary>
    /// Conversion is one-way; no source values are produced.
    /// </summary>
    public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
    {
      return null;
    }

    #region Private helpers

    // Somewhat redundant, but can provide both forms.
    private static readonly Uri _uriSubProgram = new Uri("/IECProjectProvider.MPPlugIn;component/Images/SubProgram.png", UriKind.RelativeOrAbsolute);
    /// <summary>
    /// Pack URIs resolve resources compiled into the named assemblies, here the plug-in itself and
    /// the shared library.
    /// </summary>
    private static readonly Uri _uriUDFB = new Uri("/IECProjectProvider.MPPlugIn;component/Images/UDFB.png", UriKind.RelativeOrAbsolute);
    private static readonly Uri _uriFile = new Uri("/JalvadorSharedLibrary;component/Images/WatchVariables_16.png", UriKind.RelativeOrAbsolute);
    private static readonly Uri _uriProgramFBD = new Uri("/IECProjectProvider.MPPlugIn;component/Images/Program_FBD.png", UriKind.RelativeOrAbsolute);
    private static readonly Uri _uriProgramFBDLocked = new Uri("/IECProjectProvider.MPPlugIn;component/Images/Program_FBD_Locked.png", UriKind.RelativeOrAbsolute);
    private static readonly Uri _uriProgramIL = new Uri("/IECProjectProvider.MPPlugIn;component/Images/Program_IL.png", UriKind.RelativeOrAbsolute);
    private static readonly Uri _uriProgramILLocked = new Uri("/IECProjectProvider.MPPlugIn;component/Images/Program_IL_Locked.png", UriKind.RelativeOrAbsolute);
    private static readonly Uri _uriProgramLD = new Uri("/IECProjectProvider.MPPlugIn;component/Images/Program_LD.png", UriKind.RelativeOrAbsolute);
    private static readonly Uri _uriProgramLDLocked = new Uri("/IECProjectProvider.MPPlugIn;component/Images/Program_LD_Locked.png", UriKind.RelativeOrAbsolute);
    private static readonly Uri _uriProgramSFC = new Uri("/IECProjectProvider.MPPlugIn;component/Images/Program_SFC.png", UriKind.RelativeOrAbsolute);
    private static readonly Uri _uriProgramSFCLocked = new Uri("/IECProjectProvider.MPPlugIn;component/Images/Program_SFC_Locked.png", UriKind.RelativeOrAbsolute);
    private static readonly Uri _uriProgramST = new Uri("/IECProjectProvider.MPPlugIn;component/Images/Program_ST.png", UriKind.RelativeOrAbsolute);
    private static readonly Uri _uriProgramSTLocked = new Uri("/IECProjectProvider.MPPlugIn;component/Images/Program_ST_Locked.png", UriKind.RelativeOrAbsolute);

    // Images for BitmapImage or image sources.
    private static readonly ImageSource _imageSubProgram = new BitmapImage(_uriSubProgram);
    /// <summary>
    /// Static initializers run in textual order, so these images must stay below the Uri fields
    /// they load from; moved above them, they would be built from null.
    /// </summary>
    private static readonly ImageSource _imageUDFB = new BitmapImage(_uriUDFB);
    private static readonly ImageSource _imageFile = new BitmapImage(_uriFile);

    private static readonly ImageSource _imageProgramFBD = new BitmapImage(_uriProgramFBD);
    private static readonly ImageSource _imageProgramFBDLocked = new BitmapImage(_uriProgramFBDLocked);
    private static readonly ImageSource _imageProgramIL = new BitmapImage(_uriProgramIL);
    private static readonly ImageSource _imageProgramILLocked = new BitmapImage(_uriProgramILLocked);
    private static readonly ImageSource _imageProgramLD = new BitmapImage(_uriProgramLD);
    private static readonly ImageSource _imageProgramLDLocked = new BitmapImage(_uriProgramLDLocked);
    private static readonly ImageSource _imageProgramSFC = new BitmapImage(_uriProgramSFC);
    private static readonly ImageSource _imageProgramSFCLocked = new BitmapImage(_uriProgramSFCLocked);
    private static readonly ImageSource _imageProgramST = new BitmapImage(_uriProgramST);
    private static readonly ImageSource _imageProgramSTLocked = new BitmapImage(_uriProgramSTLocked);
    #endregion
    #endregion
  }
}

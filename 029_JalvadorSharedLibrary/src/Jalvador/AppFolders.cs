using System.IO;
using System.Reflection;
using System.Security.Cryptography;
using System.Windows;

namespace Jalvador
{
  /// <summary>
  /// Static class for special folders with contants, properties and functions
  /// </summary>
  public static class AppFolders
  {
    /// <summary>
    /// Private variants variable
    /// </summary>
    /// <revisionId>2</revisionId>
    #region Private variants
    private static string _pictureBasePath = null;
    #endregion

    #region Application common locations

    /// <summary>
    /// Gets the current user ABS application common data
    /// </summary>
    /// <revisionId>2</revisionId>
    public static readonly string s_AppCommonDataAbsFolder =
            System.Windows.Forms.Application.CommonAppDataPath;

    /// <summary>
    /// Gets the machine's common application data folder itself, with no company, product or
    /// version folder under it.
    /// </summary>
    public static readonly string s_AppCommonApplicationData =
            System.Environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData);

    /// <summary>
    /// Gets the folder for regular user data that can be roamed
    /// </summary>
    /// <revisionId>2</revisionId>
    public static readonly string s_AppDataAbsFolder =
            System.Windows.Forms.Application.UserAppDataPath;

    /// <summary>
    /// Gets the folder of the files the program keeps without asking (the default solution, the
    /// default desktop layouts), under the user's application data.
    /// </summary>
    public static readonly string s_DefaultAbsFolder =
            Path.Combine(s_AppDataAbsFolder, "Default");

    /// <summary>
    /// Gets the folder of the saved window layouts, under the user's application data.
    /// </summary>
    public static readonly string s_LayoutsAbsFolder =
            Path.Combine(s_AppDataAbsFolder, "Layouts");

    /// <summary>
    /// Gets the program's folder in the user's documents (custom templates and packages, exports).
    /// </summary>
    public static readonly string s_AppDocumentsFolder =
            Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal),
                         System.Windows.Forms.Application.ProductName);

    #endregion

    #region Common folder constants

    /// <summary>
    /// Gets the app folder.
    /// </summary>
    /// <revisionId>2</revisionId>
    public static readonly string s_AppFolder =
            Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);

    /// <summary>
    /// Gets the lib subfolder.
    /// </summary>
    /// <revisionId>2</revisionId>
    public static readonly string s_LibFolder
            = Path.Combine(s_AppFolder, "lib");

    /// <summary>
    /// Gets the main program's folder (every assembly of the program is built into it).
    /// </summary>
    public static readonly string s_MainAssemblyFolder = s_AppFolder;

    /// <summary>
    /// Gets the pictures sub folder.
    /// </summary>
    /// <revisionId>2</revisionId>
    public const string s_PictureSubFolder = @"Pictures";

    #endregion

    /// <summary>
    /// Gets the path to the picture base folder.
    /// </summary>
    /// <revisionId>2</revisionId>
    public static string PictureBasePath
    {
      get
      {
        // The backing field is never assigned here, so every read runs the directory walk again.
        return _pictureBasePath ?? FindFile(s_PictureSubFolder);
      }
    }

    /// <summary>
    /// finds a file or directory in the local running path.
    /// It tries to find the specified file or directory in the running directory.
    /// If it does not exist, it will check the parent directory until the specified
    /// file or directory has been found.
    /// </summary>
    /// <param name="fileAndPath">File or directory name to search</param>
    /// <returns>Path of found file or directory</returns>
    /// <example> This sample shows how to find the file in a local directory.
    /// <code>
    /// string filePath = FindFile("pictures");
    ///</code>
    /// The variable 'filePath' will contain 'C:\Program\pictures' if the executable
    /// is located at 'C:\Program\ABS' or so.
    /// </example>
    /// <revisionId>2</revisionId>
    public static string FindFile(string fileAndPath)
    {
      // The search starts at the folder holding this assembly, not at the working directory of the
      // process.
      string path = Path.GetDirectoryName(
              System.Reflection.Assembly.GetExecutingAssembly().Location);

      // Both a file and a folder of that name count as a match.
      bool exists = File.Exists(path + "\\" + fileAndPath) ||
              Directory.Exists(path + "\\" + fileAndPath);

      // The loop stops at the drive root, where GetParent returns null; the root itself is tested
      // first.
      while (!exists && (Directory.GetParent(path) != null))
      {
        exists = File.Exists(path + "\\" + fileAndPath) ||
                Directory.Exists(path + "\\" + fileAndPath);

        if (!exists)
        {
          // Each step goes up one folder, so from C:\Program\ABS the walk tests C:\Program\ABS,
          // then C:\Program.
          path = Directory.GetParent(path).ToString();
        }
      }

      // When nothing matches at any level, the result is the name joined to the root folder, and
      // callers get a path that does not exist rather than null.
      return path + "\\" + fileAndPath;
    }
  }
}

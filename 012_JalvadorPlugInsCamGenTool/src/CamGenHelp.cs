using System;
using System.IO;
using System.Reflection;
using Jalvador.PlugIns.CamGenTool.Properties;
using Jalvador.SharedLibrary;
using Jalvador.SharedLibrary.Help;

namespace Jalvador.PlugIns.CamGenTool;

public static class CamGenHelp
{
    // Help file provided as .CHM file.
    private static DisplayHelp CamGenHelpFile;

    /// <summary>
    /// Store error message string (if any)
    /// </summary>
    private static string helpErrorMessage;

    /// <summary>
    /// Get Help files folder
    /// </summary>
    /// <returns></returns>
    private static string GetHelpFilesFolder()
    {
        Assembly executingAssembly = typeof(CamGenPlugInInfo).Assembly;
        if (executingAssembly == null)
        {
            return string.Empty;
        }

        return Path.GetDirectoryName(executingAssembly.Location);
    }

    /// <summary>
    /// Get the help file's full path
    /// </summary>
    /// <param name="fileName"></param>
    /// <returns></returns>
    private static string GetHelpFilePath(string fileName)
    {
        string strHelpFilesFolder = GetHelpFilesFolder();
        string p = string.Empty;
        if (strHelpFilesFolder != null && Directory.Exists(strHelpFilesFolder))
        {
            p = Path.Combine(strHelpFilesFolder, $"{fileName}.chm");
        }

        // If the folder is missing, p stays empty and GetFullPath throws; the static constructor
        // catches that and records it as a help failure.
        return Path.GetFullPath(p);
    }

    /// <summary>
    /// Static ctor to initialize the helpfile
    /// </summary>
    static CamGenHelp()
    {
        try
        {
            CamGenHelpFile = new DisplayHelp(GetHelpFilePath("CamGen_MP"), "tpl");
            if (!CamGenHelpFile.HelpExists())
            {
                throw new ApplicationException(Localizable.StrFileDoesNotExist);
            }
        }
        catch (Exception ex)
        {
            // A null help file is the only failure marker DisplayHelp checks, so it must be
            // cleared even if construction succeeded and only HelpExists failed.
            CamGenHelpFile = null;
            // The message is kept so the later dialog can show the cause, not just that help is
            // missing.
            helpErrorMessage = ex.Message;
            Logger.LogMessage(LogMessageType.Error, ex.Message, ex);
        }
    }

    /// <summary>
    /// Launch Help
    /// </summary>
    public static void DisplayHelp(string topic)
    {
        // Every call after a failed load shows the dialog again; loading is never retried.
        if (CamGenHelpFile == null)
        {
            MPMessageBox.Show(MPMessageBox.Outlook.OK, MPSingletons.MainWindow.Window,
                Localizable.StrCamGenHelpFileNotFound, helpErrorMessage, true);
        }
        else
        {
            // The type name is fully qualified because this method's own name, DisplayHelp, hides
            // the DisplayHelp type inside the class.
            CamGenHelpFile.LaunchHelp(Jalvador.SharedLibrary.Help.DisplayHelp.PrepareKeyword(topic));
        }
    }
}

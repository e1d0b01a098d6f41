/*
 * Lets the user pick input and output paths and turns text resources into indented XML files of
 * data elements, each with a name attribute and a value child. Function blocks come from a folder
 * tree: each library subfolder yields a Lib_ entry and, from its neutral subfolder, FB_ entries
 * taken from a blocks.com desc section and from .blt files. Compiler messages come from the
 * Messages section of one INI-style file. Each generate handler checks its paths, calls the
 * matching writer's Write, and stores the returned text in a bound property; that text is either
 * the written file or an error message.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Xml;
using Microsoft.Win32;
using Jalvador.PlugIns.IEC61131_3.Properties;
using Jalvador.PlugIns.IEC61131_3.Services;
using Jalvador.SharedLibrary;
using Jalvador.Themes;

namespace Jalvador.PlugIns.IEC61131_3.Views {
  /// <summary>
  /// Interaction logic for ManageIECResourcesWindow.xaml
  /// </summary>
  public partial class ManageIECResourcesWindow : TWindow, System.ComponentModel.INotifyPropertyChanged, Jalvador.SharedLibrary.IHelp {
    #region Event handlers

    /// <summary>
    /// Browsing starts at the current input folder, and the path is replaced only when the dialog
    /// is confirmed; a cancel leaves it unchanged.
    /// </summary>
    private void ChooseFunctionBlockInput_Click(object sender, RoutedEventArgs e) {
      FolderBrowserDialog dlg = new FolderBrowserDialog("IECResources");
      dlg.SelectedPath = FunctionBlocksInput;
      if (dlg.ShowDialog() == true) {
        FunctionBlocksInput = dlg.SelectedPath;
      }
    }
    /// <summary>
    /// Output paths are only chosen here, not checked; Write later creates the file or overwrites
    /// an existing one.
    /// </summary>
    private void ChooseFunctionBlockOutput_Click(object sender, RoutedEventArgs e) {
      FileSaveDialog dlg = new FileSaveDialog(string.Empty);
      dlg.FileName = FunctionBlocksOutput;
      dlg.Filter = Jalvador.PlugIns.IEC61131_3.Properties.Localizable.StrXmlFiles + "|*.xml";
      if (dlg.ShowDialog(this) == true) {
        FunctionBlocksOutput = dlg.FileName;
      }
    }
    /// <summary>
    /// The input must be one existing file, which matches the File.Exists check made before
    /// generation.
    /// </summary>
    private void ChooseCompilerMessagesInput_Click(object sender, RoutedEventArgs e) {
      FileOpenDialog dlg = new FileOpenDialog(string.Empty);
      dlg.FileName = CompilerMessagesInput;
      dlg.Filter = Localizable.StrAllFiles + "|*.*";
      dlg.Multiselect = false;
      dlg.CheckFileExists = true;
      if (dlg.ShowDialog(this) == true) {
        CompilerMessagesInput = dlg.FileName;
      }
    }
    private void ChooseCompilerMessagesOutput_Click(object sender, RoutedEventArgs e) {
      FileSaveDialog dlg = new FileSaveDialog(string.Empty);
      dlg.FileName = CompilerMessagesOutput;
      dlg.Filter = Jalvador.PlugIns.IEC61131_3.Properties.Localizable.StrXmlFiles + "|*.xml";
      if (dlg.ShowDialog(this) == true) {
        CompilerMessagesOutput = dlg.FileName;
      }
    }

    /// <summary>
    /// Validation failures are raised as ApplicationException so that the single catch reports
    /// them. Errors raised while writing come back from Write as its returned text and end up in
    /// CompilerMessages rather than in a report.
    /// </summary>
    private void GenerateCompilerMessages_Click(object sender, RoutedEventArgs e) {
      try {
        if (string.IsNullOrEmpty(CompilerMessagesInput)) {
          throw new System.ApplicationException(Localizable.StrInputPathEmpty);
        }
        if (!File.Exists(CompilerMessagesInput)) {
          throw new System.ApplicationException(Localizable.StrInputPathDoesNotExist);
        }

        if (string.IsNullOrEmpty(CompilerMessagesOutput)) {
          throw new System.ApplicationException(Localizable.StrOutputPathEmpty);
        }

        CompilerMessages = CompilerMessagesWriter.Write(CompilerMessagesInput, CompilerMessagesOutput);
      } catch (Exception ex) {
        MPErrorReport.ReportError(this, Localizable.StrError, ex);
      }
    }

    /// <summary>
    /// These are the same checks as for compiler messages, except that the input must be an
    /// existing folder rather than a file.
    /// </summary>
    private void GenerateFunctionBlocks_Click(object sender, RoutedEventArgs e) {
      try {
        if (string.IsNullOrEmpty(FunctionBlocksInput)) {
          throw new System.ApplicationException(Localizable.StrInputPathEmpty);
        }
        if (!Directory.Exists(FunctionBlocksInput)) {
          throw new System.ApplicationException(Localizable.StrInputPathDoesNotExist);
        }

        if (string.IsNullOrEmpty(FunctionBlocksOutput)) {
          throw new System.ApplicationException(Localizable.StrOutputPathEmpty);
        }

        FunctionBlocks = FunctionBlocksWriter.Write(FunctionBlocksInput, FunctionBlocksOutput);
      } catch (Exception ex) {
        MPErrorReport.ReportError(this, Localizable.StrError, ex);
      }
    }
    #endregion

    #region function block writing
    /// <summary>
    /// Builds the function block XML. Only Write is called from outside; it drives
    /// TraverseDirectory once per library folder, which in turn calls TraverseBlocks.
    /// </summary>
    static class FunctionBlocksWriter {
      /// <summary>
      /// Writes one Lib_ entry for the library folder; for example, folder Math gives the name
      /// Lib_MATH with the value Math. It then adds blocks from the first direct subfolder named
      /// exactly neutral, case-sensitive; without one, only the Lib_ entry is written.
      /// </summary>
      static void TraverseDirectory(System.IO.DirectoryInfo dir, System.Xml.XmlWriter writer) {
        string libName = $"{dir.Name}";
        writer.WriteStartElement("data");
        writer.WriteAttributeString("name", $"Lib_{libName.ToUpper()}".ToUpper());
        writer.WriteAttributeString("xml:space", "preserve");
        writer.WriteElementString("value", libName);
        writer.WriteEndElement();
        foreach (var d in dir.GetDirectories()) {
          if (d.Name == "neutral") {
            TraverseBlocks(d, writer);
            break;
          }
        }
      }

      /// <summary>
      /// Merges two sources into one map from block name to description text, then writes one FB_
      /// entry per name in sorted order; for example, ADD.blt gives FB_ADD.
      /// </summary>
      private static void TraverseBlocks(DirectoryInfo lib, XmlWriter writer) {
        Dictionary<string, string> fbDescrMap = new Dictionary<string, string>();

        // A missing or unreadable blocks.com is ignored by the empty catch, as is any failure
        // while copying its desc keys. The map keeps whatever was added before the failure.
        INIFile blockCom = new INIFile();
        string iniFileName = Path.Combine(lib.FullName, "blocks.com");
        try {
          blockCom.Read(iniFileName, false);
          var section = blockCom.GetSection("desc");
          if (section != null) {
            foreach (string iniKey in section.Keys) {
              fbDescrMap.Add(iniKey, section[iniKey]);
            }
          }

        } catch (Exception) {

        }

        // .blt contents are stored after the INI entries and overwrite any desc value under the
        // same key, so a block's file text wins over its blocks.com line. Any read error ends this
        // loop silently.
        try {
          var blts = lib.GetFiles("*.blt");
          foreach (FileInfo item in blts) {
            using (StreamReader reader = item.OpenText()) {
              string blockName = item.Name;
              // Replace removes every occurrence of .blt in the file name, not only the trailing
              // one.
              blockName = blockName.Replace(".blt", string.Empty);
              fbDescrMap[blockName] = reader.ReadToEnd();
            }
          }
        } catch (Exception) {
        }
        // Sorting gives one fixed entry order, whatever order the INI section and the file system
        // return names in.
        List<string> fbNames = fbDescrMap.Keys.ToList();
        fbNames.Sort();
        foreach (var fbName in fbNames) {
          writer.WriteStartElement("data");
          writer.WriteAttributeString("name", $"FB_{fbName.ToUpper()}".ToUpper());
          writer.WriteAttributeString("xml:space", "preserve");

          writer.WriteElementString("value", fbDescrMap[fbName]);
          writer.WriteEndElement();

        }
      }

      /// <summary>
      /// Returns the text of the written file, or the message of any exception thrown while writing
      /// it or reading it back. Only a missing input folder is thrown to the caller.
      /// </summary>
      public static string Write(string inputPath, string outputFile) {
        if (!Directory.Exists(inputPath)) {
          throw new ApplicationException(Localizable.StrInputDoesNotExist);
        }
        try {
          // FileMode.Create truncates an existing file, so each run replaces the previous output
          // completely.
          using (FileStream fileStream = new FileStream(outputFile, FileMode.Create, FileAccess.ReadWrite))
          using (XmlTextWriter writer = new XmlTextWriter(fileStream, ServiceManager.GetService<EncodingUTF8NoBom>().Encoding))
          {
            writer.Formatting = Formatting.Indented;
            writer.Indentation = 4;
            writer.WriteStartDocument();
            writer.WriteStartElement("FunctionBlockData");

            var blockDir = new DirectoryInfo(inputPath);
            // Each direct subfolder is a library and is processed in the order GetDirectories
            // returns. A folder named .svn is skipped by an exact, case-sensitive match.
            foreach (var libDir in blockDir.GetDirectories()) {
              if (string.Compare(libDir.Name, ".svn") == 0) {
                continue;
              }
              TraverseDirectory(libDir, writer);

            }
            writer.WriteEndElement();
            writer.WriteEndDocument();
          }

          // The file is read back only after the using blocks have disposed the writer and stream,
          // so the returned text holds the complete, flushed document.
          using (StreamReader streamReader = File.OpenText(outputFile)) {
            return streamReader.ReadToEnd();
          }
        } catch (Exception ex) {
          return ex.Message;
        }
      }
    }
    #endregion

    #region message writing
    /// <summary>
    /// Follows the same pattern as FunctionBlocksWriter, but for a single file: one data entry per
    /// key of its Messages section, under a CompilerData root.
    /// </summary>
    static class CompilerMessagesWriter {
      /// <summary>
      /// Keys are written in the order the section yields them, with names upper-cased; for
      /// example, key err_syntax becomes ERR_SYNTAX. Any failure is swallowed, so a bad file yields
      /// a CompilerData element with no entries, or only those written before the failure.
      /// </summary>
      static void ReadFile(string fileName, XmlWriter writer) {

        INIFile iniFile = new INIFile();
        try {
          iniFile.Read(fileName, false);
          var section = iniFile.GetSection("Messages");
          if (section != null) {
            foreach (string iniKey in section.Keys) {
              writer.WriteStartElement("data");
              writer.WriteAttributeString("name", $"{iniKey.ToUpper()}".ToString());
              writer.WriteAttributeString("xml:space", "preserve");
              writer.WriteElementString("value", section[iniKey]);
              writer.WriteEndElement();
            }
          }

        } catch (Exception) {

        }
      }
      /// <summary>
      /// Returns the written XML text or an exception message, like FunctionBlocksWriter.Write; a
      /// missing input file is the only case thrown to the caller.
      /// </summary>
      public static string Write(string inputPath, string outputFile) {
        if (!File.Exists(inputPath)) {
          throw new ApplicationException(Localizable.StrInputDoesNotExist);
        }
        try {
          using (FileStream fileStream = new FileStream(outputFile, FileMode.Create, FileAccess.ReadWrite))
          using (XmlTextWriter writer = new XmlTextWriter(fileStream, ServiceManager.GetService<EncodingUTF8NoBom>().Encoding))
          {
            writer.Formatting = Formatting.Indented;
            writer.Indentation = 4;
            writer.WriteStartDocument();
            writer.WriteStartElement("CompilerData");
            string fileName = inputPath;
            ReadFile(fileName, writer);

            writer.WriteEndElement();
            writer.WriteEndDocument();
          }

          using (StreamReader streamReader = File.OpenText(outputFile)) {
            return streamReader.ReadToEnd();
          }
        } catch (Exception ex) {
          return ex.Message;
        }
      }
    }
    #endregion
  }
}

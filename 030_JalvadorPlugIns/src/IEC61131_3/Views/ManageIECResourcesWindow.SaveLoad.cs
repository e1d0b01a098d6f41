/*
 * Holds the window's change notification and the settings that name the XML tags, and moves the
 * checkbox selection to and from XML. Import loads a file whose root is sd:Controller or Features,
 * clears all selections, and selects each block listed under IEC61131/Functions. It also remembers
 * per-block minimum versions and the root's name and namespace. Export writes the selected blocks
 * back under the same structure, reusing those remembered values, so an import followed by an
 * export keeps the root tag and the versions. Both paths set BlockTag and BlockNameTag to Function
 * and Name before reading or writing blocks.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Forms;
using System.Xml;
using Microsoft.Win32;
using Jalvador.PlugIns.IEC61131_3.Services;
using Jalvador.SharedLibrary;
using Jalvador.SharedLibrary.ToolBox;
using Jalvador.Themes;

namespace Jalvador.PlugIns.IEC61131_3.Views {
  /// <summary>
  /// Interaction logic for ManageIECResourcesWindow.xaml
  /// </summary>
  public partial class ManageIECResourcesWindow : TWindow, System.ComponentModel.INotifyPropertyChanged, Jalvador.SharedLibrary.IHelp {

    #region Save and Load functions

    public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
    /// <summary>
    /// CallerMemberName fills in the property name when none is passed; the setters below pass it
    /// explicitly with nameof.
    /// </summary>
    private void NotifyPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = null) {
      if (PropertyChanged != null)
        PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
    }
    #region Properties

    /// <summary>
    /// Root element name used by export. Import sets it to the loaded root's name, which may carry
    /// a prefix such as sd:Controller.
    /// </summary>
    private string _rootTag = "SupportedBlocks";
    public string RootTag {
      get { return _rootTag; }
      set {
        if (_rootTag != value) {
          _rootTag = value;
          NotifyPropertyChanged(nameof(RootTag));
        }
      }
    }
    /// <summary>
    /// Fallback minimum version for selected blocks that have no version of their own in
    /// _versionMap; when empty, those blocks get no Version element.
    /// </summary>
    private string _version = string.Empty;
    public string Version {
      get { return _version; }
      set {
        if (_version != value) {
          _version = value;
          NotifyPropertyChanged(nameof(Version));
        }
      }
    }
    private string _blockTag = "Block";
    public string BlockTag {
      get { return _blockTag; }
      set {
        if (_blockTag != value) {
          _blockTag = value;
          NotifyPropertyChanged(nameof(BlockTag));
        }
      }
    }

    private string _blockNameTag = "BlockName";
    public string BlockNameTag {
      get { return _blockNameTag; }
      set {
        if (_blockNameTag != value) {
          _blockNameTag = value;
          NotifyPropertyChanged(nameof(BlockNameTag));
        }
      }
    }
    /// <summary>
    /// Name of the attribute that carries a block's library. Export sets it to empty, which turns
    /// that attribute off.
    /// </summary>
    private string _libNameTag = "LibName";
    public string LibNameTag {
      get { return _libNameTag; }
      set {
        if (_libNameTag != value) {
          _libNameTag = value;
          NotifyPropertyChanged(nameof(LibNameTag));
        }
      }
    }
    private string _libTag = "Library";
    public string LibTag {
      get { return _libTag; }
      set {
        if (_libTag != value) {
          _libTag = value;
          NotifyPropertyChanged(nameof(LibTag));
        }
      }
    }
    /// <summary>
    /// Minimum version per block name as read by LoadFromXml; it is rebuilt on each load and
    /// consulted by SaveAsXml. Its keys are case-sensitive, while component lookup is not.
    /// </summary>
    private Dictionary<string, string> _versionMap = new Dictionary<string, string>();
    /// <summary>
    /// Namespace URI of the imported root, used together with the prefix when export writes a
    /// prefixed RootTag.
    /// </summary>
    private string _rootNamespace = string.Empty;

    #endregion
    #endregion

    #region load stuff
    #region Load

    /// <summary>
    /// Walks the direct children of a Functions element. For each block element it takes the text
    /// of the name child and the Min attribute of the Version child; if either is repeated, the
    /// last one wins. Tag matches ignore case.
    /// </summary>
    void LoadFromXml(XmlElement root) {
      _versionMap.Clear();

      foreach (XmlElement child in root.ChildNodes.OfType<XmlElement>()) {
        if (string.Compare(child.Name, BlockTag, true) == 0) {
          string blockName = null;
          string blockVersion = null;
          foreach (XmlElement subChild in child.ChildNodes.OfType<XmlElement>()) {
            if (string.Compare(subChild.Name, BlockNameTag, true) == 0) {
              blockName = subChild.InnerText;
              continue;
            }
            if (string.Equals(subChild.Name, "Version", StringComparison.OrdinalIgnoreCase)) {
              blockVersion = subChild.GetAttribute("Min");
              continue;
            }
          }
          // Blocks without a name are skipped. A named block whose component is not found still
          // keeps its version in _versionMap, but it is written on save only if a selected
          // component has that name.
          if (!string.IsNullOrEmpty(blockName)) {
            if (!string.IsNullOrEmpty(blockVersion)) {
              _versionMap[blockName] = blockVersion;
            }
            // An empty library name searches every category and returns the first case-insensitive
            // name match. UpdateParent then activates that component's category.
            IToolBoxComponent toolBoxComponent = FindComponent(blockName, string.Empty);
            if (toolBoxComponent != null) {
              toolBoxComponent.IsSelected = true;
              UpdateParent(toolBoxComponent);
            }
          }
        }
      }
    }
    #endregion
    #region Save

    /// <summary>
    /// Writes one block element per selected component of an active category, sorted by name. For
    /// example, with ADD and MUL selected and a stored version only for ADD, ADD gets its own Min,
    /// while MUL gets Version, or no Version element if Version is empty.
    /// </summary>
    void SaveAsXml(XmlWriter sw) {
      List<IToolBoxComponent> lst = new List<IToolBoxComponent>();
      foreach (ToolBoxCategory cat in Categories.OfType<ToolBoxCategory>()) {
        if (cat.IsActive) {
          foreach (IToolBoxComponent c in cat.Components) {
            if (c.IsSelected) {
              lst.Add(c);
            }
          }
        }
      }
      lst.Sort((IToolBoxComponent a, IToolBoxComponent b) => { return a.Name.CompareTo(b.Name); });
      foreach (IToolBoxComponent c in lst) {
        sw.WriteStartElement(BlockTag);
        sw.WriteElementString(BlockNameTag, c.Name);
        string blockVersion = _versionMap.ContainsKey(c.Name) ? _versionMap[c.Name] : this.Version;
        if (!string.IsNullOrEmpty(blockVersion)) {
          sw.WriteStartElement("Version");
          sw.WriteAttributeString("Min", blockVersion);
          sw.WriteEndElement();
        }
        // Export clears LibNameTag before calling here, so this branch does not run on that path.
        if (!string.IsNullOrEmpty(LibNameTag)) {
          FunctionBlockToolBoxComponent fbc = c as FunctionBlockToolBoxComponent;
          if (fbc != null) {
            sw.WriteAttributeString(LibNameTag, fbc.FunctionBlock.LibName);
          }
        }

        sw.WriteEndElement();
      }
    }
    #endregion
    #region event handlers

    /// <summary>
    /// Deselection and the tag settings happen before the root check, so a file rejected as
    /// unexpected content still leaves every block deselected.
    /// </summary>
    private void OnImportStaticData(object sender, RoutedEventArgs e) {
      FileOpenDialog dlg = new FileOpenDialog("Export");
      dlg.Filter = Jalvador.PlugIns.IEC61131_3.Properties.Localizable.StrXmlFiles + "|*.xml";
      if (dlg.ShowDialog() == true) {
        try {
          XmlDocument xmlDoc=new XmlDocument();
          // With no resolver set, Load does not fetch external DTDs or entities referenced by the
          // file.
          xmlDoc.XmlResolver = null;
          xmlDoc.Load(dlg.FileName);
          this.OnDeselectAll(null,null);

          this.BlockTag = "Function";
          this.BlockNameTag = "Name";

          if (xmlDoc.DocumentElement == null || 
            (xmlDoc.DocumentElement.Name != "sd:Controller" && xmlDoc.DocumentElement.Name != "Features")) {
            throw new ApplicationException(Jalvador.PlugIns.IEC61131_3.Properties.Localizable.StrUnexpectedContent);
          }
          this.RootTag = xmlDoc.DocumentElement.Name;
          _rootNamespace = xmlDoc.DocumentElement.NamespaceURI;
          // Only the first IEC61131 child, and inside it the first Functions child, are read. A
          // file lacking either loads nothing and leaves all blocks deselected.
          foreach (XmlElement element in xmlDoc.DocumentElement.ChildNodes.OfType<XmlElement>()) {
            if (string.Equals(element.Name, "IEC61131", StringComparison.OrdinalIgnoreCase)) {
              foreach (XmlElement funcs in element.ChildNodes.OfType<XmlElement>()) {
                if (string.Equals(funcs.Name, "Functions", StringComparison.OrdinalIgnoreCase)) {
                  LoadFromXml(funcs);
                  break;
                }
              }
              break;
            }
          }
        } catch (Exception ex) {
          MPErrorReport.ReportError(this, "Error", ex);
        }
      }
    }

    /// <summary>
    /// Writes the root, IEC61131 and Functions elements around SaveAsXml's block list; the three
    /// WriteEndElement calls close them innermost first.
    /// </summary>
    private void OnExportStaticData(object sender, RoutedEventArgs e) {
      FileSaveDialog dlg = new FileSaveDialog("Export");
      dlg.Filter = Jalvador.PlugIns.IEC61131_3.Properties.Localizable.StrXmlFiles + "|*.xml";
      if (dlg.ShowDialog() == true) {
        try {
          using (FileStream fileStream = new FileStream(dlg.FileName, FileMode.Create, FileAccess.ReadWrite))
          using (XmlTextWriter writer = new XmlTextWriter(fileStream, ServiceManager.GetService<EncodingUTF8NoBom>().Encoding))
          {
            writer.Formatting = Formatting.Indented;
            writer.Indentation = 4;
            writer.WriteStartDocument();

            // A RootTag left over from an import is reused, and only an empty one falls back to
            // Features. Without an import, the initial default SupportedBlocks is used.
            if (string.IsNullOrEmpty(RootTag)) {
              RootTag = "Features";
            }
            this.BlockTag = "Function";
            this.BlockNameTag = "Name";
            this.LibTag = string.Empty;
            this.LibNameTag = string.Empty;

            // A prefixed tag such as sd:Controller is split into the prefix sd and the local name
            // Controller, and bound to the namespace remembered at import. With no colon, or a
            // colon at index 0, the name is written as is.
            int colon = RootTag.IndexOf(':');
            if (colon > 0) {
              writer.WriteStartElement(RootTag.Substring(0, colon), RootTag.Substring(colon + 1), _rootNamespace);
            } else {
              writer.WriteStartElement(RootTag);
            }
            writer.WriteStartElement("IEC61131");

            writer.WriteStartElement("Functions");
            this.SaveAsXml(writer);
            writer.WriteEndElement();
            writer.WriteEndElement();
            writer.WriteEndElement();
            writer.Flush();
            writer.WriteEndDocument();
          }

        } catch (Exception ex) {
          MPErrorReport.ReportError(this, "Error", ex);
        }
      }
    }
    #endregion

    #endregion
  }
}

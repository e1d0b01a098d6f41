/*
 * Builds the two-page export wizard, selection first and then file, which share an
 * ExportVariablesContext as DataContext. The context holds a tree: a hidden root whose children
 * are a "Variables" group listing the project's variables. The selection is preset from the
 * variable name passed in. ExportToXml walks that tree and writes every selected variable into one
 * XML file.
 */
using System.Collections.Generic;
using System.Text;
using System.Xml;
using Jalvador.BaseLib;
using Jalvador.SharedLibrary.XSD;

namespace Jalvador.SharedLibrary
{
  public static class ExportVariablesWizard
  {
    public static WizardDialog CreateExportWizard(GlobalDataManager project, string selectedVariableName)
    {
      ExportVariablesContext context = new ExportVariablesContext(project, selectedVariableName);
      WizardDialog dialog = new WizardDialog() { DataContext = context, Title = Properties.Localizable.StrExportVariables};
      dialog.AddPage(new ExportVariablesPage_Select(dialog));
      dialog.AddPage(new ExportVariablesPage_File(dialog));

      return dialog;
    }

    /// <summary>
    /// Helper class used by the ExportVariablesWizard
    /// </summary>
    public class ExportVariablesContext : NotifyPropertyChangedBase
    {
      private string _fileName;
      public string FileName
      {
        get
        {
          return _fileName;
        }
        set
        {
          if (_fileName != value)
          {
            _fileName = value;
            NotifyPropertyChanged("FileName");
          }
        }
      }

      public IEnumerable<Item> Items
      {
        get { return _items; }
      }

      List<Item> _items = new List<Item>();

      private Item _root;

      public ExportVariablesContext(GlobalDataManager project, string selectedVariableName)
      {
        // The root's child list is the same _items list exposed by Items, so the pages and the
        // export walk the same objects.
        _root = new Item("Variables", _items, null, true, true, string.Empty);

        // An empty or null name means no preselection target, so every variable starts selected;
        // otherwise only name matches do.
        CreateVariablesItems(project, _root, _items, string.IsNullOrEmpty(selectedVariableName), selectedVariableName);
      }


      private static List<Item> CreateVariablesItems(GlobalDataManager project, Item parent, List<Item> items, bool defaultSelectedValue, string selectedVariableName)
      {
        List<Item> subItems = null;
        Item rootItem = null;
        foreach (var variable in project.Variables)
        {
          // The group item is created lazily, so a project with no variables adds nothing to
          // _items and the method returns null.
          if (subItems == null)
          {
            subItems = new List<Item>();
            rootItem = new Item("Variables", subItems, parent, defaultSelectedValue, true, string.Empty);
            items.Add(rootItem);
          }
          // Case-insensitive match, for example selectedVariableName "speed" selects the variable
          // displayed as "Speed".
          bool variableSelected = defaultSelectedValue || string.Compare(selectedVariableName, variable.DisplayName, true) == 0;
          subItems.Add(new ItemVariable(variable.ToGlobalData() as variable_t, rootItem, variableSelected, string.Empty));
        }
        return subItems;
      }


      public void ExportToXml()
      {
        // XmlTextWriter with a path creates or overwrites that file in UTF-8; the using block
        // closes it even if serialization throws.
        using (XmlTextWriter writer = new XmlTextWriter(FileName, Encoding.UTF8))
        {
          writer.Formatting = Formatting.Indented;
          writer.Indentation = 2;
          writer.WriteStartDocument();
          // This one outer element wraps all variables; group items in the tree write no elements
          // of their own.
          writer.WriteStartElement("Variables");

          ExportToXml(_root, writer);

          writer.WriteEndElement();
          writer.WriteEndDocument();
        }
      }

      private static void ExportToXml(Item item, XmlTextWriter writer)
      {
        // Only leaf ItemVariables are written, and only when selected; other items are always
        // recursed into, whatever their own IsSelected.
        if (item is ItemVariable)
        {
          if (item.IsSelected)
          {
            ParameterRepository.SerializeToXMLWriter(writer, ((ItemVariable)item).Description, false);
          }
        }
        else
        {
          foreach (Item subItem in item.Items)
          {
            ExportToXml(subItem, writer);
          }
        }
      }

    }
  }
}

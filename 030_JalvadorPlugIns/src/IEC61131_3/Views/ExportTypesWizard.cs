/*
 * Builds a two-page export wizard whose data context holds a tree of selectable type items, taken
 * from a project and from each of its library dependencies and grouped into structures,
 * enumerations and bit fields. A structure cannot be selected when a member at any nesting depth
 * has an unsupported type or refers to a user or library function block, and the reason text is
 * kept on its item. Once the tree is built, the project's own structure items have their
 * references updated and are sorted by reference counts. Exporting walks the tree from the root
 * and writes each selected type's description into one indented XML document under a Types
 * element, so FileName must be set before ExportToXml is called.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using Jalvador.BaseLib;
using Jalvador.PlugIns.IEC61131_3.Models;
using Jalvador.PlugIns.IEC61131_3.Properties;
using Jalvador.SharedLibrary;
using Jalvador.PlugIns.IEC61131_3.Services;
using Item = Jalvador.PlugIns.IEC61131_3.Views.ImportExportTypes.Item;
using ItemType = Jalvador.PlugIns.IEC61131_3.Views.ImportExportTypes.ItemType;

namespace Jalvador.PlugIns.IEC61131_3.Views
{
  public static class ExportTypesWizard
  {

    /// <summary>
    /// A null or empty selectedTypeName starts every item selected; otherwise only types whose
    /// display name matches it, ignoring case, start selected.
    /// </summary>
    public static WizardDialog CreateExportWizard(IECContainer project, string selectedTypeName)
    {
      var context = new ExportTypesContext(project, selectedTypeName);
      WizardDialog wizard = new WizardDialog()
      {
        DataContext = context,
        Title = Localizable.TitleExportTypes
      };
      // Pages are added in order, so type selection comes before choosing the file.
      wizard.AddPage(new ExportTypesPage_Select(wizard));
      wizard.AddPage(new ExportTypesPage_File(wizard));
      return wizard;
    }

    public class ExportTypesContext : NotifyPropertyChangedBase
    {
      private string _fileName;
      private Item _root;

      public string FileName
      {
        get => _fileName;
        set
        {
          if (_fileName != value)
          {
            _fileName = value;
            NotifyPropertyChanged("FileName");
          }
        }
      }
      /// <summary>
      /// _items is the same list handed to the root item, so this yields the root's children.
      /// </summary>
      public IEnumerable<Item> Items => _items;

      /// <summary>
      /// The &amp;&amp; short-circuits, so if a structure has an invalid member the function block
      /// check never runs and info holds the invalid-member text; otherwise info comes from the
      /// function block check and stays empty when the structure is selectable.
      /// </summary>
      private static bool StructCanBeSelected(IECObjectStruct s, out string info)
      {
        return !StructHasInvalidMember(s, out info) && !StructUsesUDFB(s, out info);
      }

      private static bool StructHasInvalidMember(IECObjectStruct s, out string info)
      {
        info = string.Empty;
        var infoBuilder = new StringBuilder();
        bool hasInvalidMember = StructHasInvalidMemberCore(s, infoBuilder);
        if (hasInvalidMember)
        {
          info = infoBuilder.ToString();
        }
        return hasInvalidMember;
      }

      private static bool StructHasInvalidMemberCore(IECObjectStruct s, StringBuilder info)
      {
        bool hasInvalidMember = false;
        // Members are read from the group named after the structure; with no such group the
        // structure counts as valid.
        IECObjectGroup group = s.Container.FindGroup(s.DisplayName);
        if (group != null)
        {
          foreach (var v in group.Variables)
          {
            if (!s.Container.IsSupportedType(v.VariableType))
            {
              // A newline is added only between messages, so a single problem gives one line with
              // no separator.
              if (info.Length > 0)
                info.Append(Environment.NewLine);
              info.Append(string.Format(Localizable.StrMember_0_of_1_IsOfUnknownType_2, v.DisplayName, group.DisplayName, v.VariableType));
              hasInvalidMember = true;
            }
            else if (v.IsUDFBorStruct && s.Container.FindUserType(v.VariableType) is IECObjectStruct innerS)
            {
              // Nested structures share the same builder, so messages from every depth accumulate,
              // and |= keeps an earlier true.
              hasInvalidMember |= StructHasInvalidMemberCore(innerS, info);
            }
          }
        }
        return hasInvalidMember;
      }

      private static bool StructUsesUDFB(IECObjectStruct s, out string info)
      {
        info = string.Empty;
        var infoBuilder = new StringBuilder();
        bool usesUDFB = StructUsesUDFBCore(s, infoBuilder);
        if (usesUDFB)
        {
          info = infoBuilder.ToString();
        }
        return usesUDFB;
      }

      private static bool StructUsesUDFBCore(IECObjectStruct s, StringBuilder info)
      {
        bool usesUDFB = false;
        var group = s.Container.FindGroup(s.DisplayName);
        if (group != null)
        {
          foreach (var v in group.Variables)
          {
            // Members that are neither a user function block nor a structure cannot lead to a
            // function block, so they are skipped.
            if (!v.IsUDFBorStruct)
              continue;
            // Nested structures are searched recursively; otherwise the type name is matched
            // case-insensitively against user function blocks, then library function blocks, and
            // either hit marks the member.
            if (s.Container.FindUserType(v.VariableType) is IECObjectStruct innerS)
              usesUDFB |= StructUsesUDFBCore(innerS, info);
            else if (s.Container.UDFBs.FirstOrDefault(b => string.Compare(b.DisplayName, v.VariableType, true) == 0) is FunctionBlockInfo udfb ||
              s.Container.LibFBs.FirstOrDefault(b => string.Compare(b.DisplayName, v.VariableType, true) == 0) is FunctionBlockInfo libfb)
            {
              usesUDFB = true;
              if (info.Length > 0)
                info.Append(Environment.NewLine);
              info.Append(string.Format(Localizable.StrMember_0_of_1_IsOfType_2_UDFB, v.DisplayName, group.DisplayName, v.VariableType));
            }
          }
        }
        return usesUDFB;
      }

      List<Item> _items = new List<Item>();
      public ExportTypesContext(IECContainer project, string selectedTypeName)
      {
        _root = new Item("Types", _items);
        // Only the project's own structure list is kept, so library structure items are neither
        // reference-updated nor sorted.
        List<Item> structItems = CreateTypeItems(project, _root, _items, string.IsNullOrEmpty(selectedTypeName), selectedTypeName);
        IEnumerable<ContainerLibrary> libraryDependencies = project.GetLibraryDependencies();
        // The Libraries node appears only when the dependency list is non-null and non-empty, with
        // one child node per library filled like the project.
        if (libraryDependencies != null && libraryDependencies.Any())
        {
          List<Item> librariesItems = new List<Item>();
          Item libraries = new Item("Libraries", librariesItems, _root);
          _items.Add(libraries);
          foreach (var l in libraryDependencies)
          {
            List<Item> typesItems = new List<Item>();
            Item typeItem = new Item(l.DisplayName, typesItems, libraries);
            librariesItems.Add(typeItem);
            CreateTypeItems(l, typeItem, typesItems, string.IsNullOrEmpty(selectedTypeName), selectedTypeName);
          }
        }
        if (structItems != null)
        {
          foreach (ItemType itemType in structItems.OfType<ItemType>())
          {
            itemType.UpdateReferences();
          }
          // Sorting must follow UpdateReferences because the comparison uses the reference counts
          // it sets.
          structItems.Sort(ItemType.CompareByReferenceCounts);
        }
      }

      /// <summary>
      /// A group node is added to items only when the first non-external type of its kind is found,
      /// so empty kinds never show; for example, a project with two enums and no structures gets
      /// only the enumerated group and the method returns null.
      /// </summary>
      private static List<Item> CreateTypeItems(IECContainer project, Item parent, List<Item> items, bool defaultSelectedValue, string selectedTypeName)
      {
        IEnumerable<IECObjectStruct> structTypes = project.Types.OfType<IECObjectStruct>();
        List<Item> structItems = null;
        Item structs = null;
        foreach (IECObjectStruct s in structTypes)
        {
          if (s.IsExternal)
            continue;
          if (structItems == null)
          {
            structItems = new List<Item>();
            structs = new Item(Localizable.StrStructures, structItems, parent, defaultSelectedValue);
            items.Add(structs);
          }
          // StructCanBeSelected overwrites this through its out parameter.
          string disableReason = string.Empty;
          // Only structure items get the selectability flag and reason; enum and bit field items
          // use the shorter constructor.
          structItems.Add(new ItemType(s, structs, defaultSelectedValue || string.Compare(selectedTypeName, s.DisplayName, true) == 0, StructCanBeSelected(s, out disableReason), disableReason));
        }

        IEnumerable<IECObjectEnum> enumTypes = project.Types.OfType<IECObjectEnum>();
        List<Item> enumItems = null;
        Item enums = null;
        foreach (IECObjectEnum e in enumTypes)
        {
          if (e.IsExternal)
            continue;
          if (enumItems == null)
          {
            enumItems = new List<Item>();
            enums = new Item(Localizable.StrEnumerated, enumItems, parent, defaultSelectedValue);
            items.Add(enums);
          }
          enumItems.Add(new ItemType(e, enums, defaultSelectedValue || string.Compare(selectedTypeName, e.DisplayName, true) == 0));
        }

        IEnumerable<IECObjectBitField> bitFieldTypes = project.Types.OfType<IECObjectBitField>();
        List<Item> bitFieldItems = null;
        Item bitFields = null;
        foreach (IECObjectBitField b in bitFieldTypes)
        {
          if (b.IsExternal)
            continue;
          if (bitFieldItems == null)
          {
            bitFieldItems = new List<Item>();
            bitFields = new Item(Localizable.StrBitFields, bitFieldItems, parent, defaultSelectedValue);
            items.Add(bitFields);
          }
          bitFieldItems.Add(new ItemType(b, bitFields, defaultSelectedValue || string.Compare(selectedTypeName, b.DisplayName, true) == 0));
        }
        return structItems;
      }

      public void ExportToXml()
      {
        // The using block disposes the writer, closing the file even when writing throws.
        using (var writer = new System.Xml.XmlTextWriter(FileName, ServiceManager.GetService<EncodingUTF8NoBom>().Encoding))
        {
          writer.Formatting = System.Xml.Formatting.Indented;
          writer.Indentation = 2;
          writer.WriteStartDocument();
          writer.WriteStartElement("Types");
          ExportToXml(_root, writer);
          writer.WriteEndElement();
          writer.WriteEndDocument();
        }
      }

      /// <summary>
      /// Type items are leaves written only when selected; any other item is a group whose children
      /// are visited in order, so the XML follows the tree order.
      /// </summary>
      private static void ExportToXml(Item item, System.Xml.XmlTextWriter writer)
      {
        switch (item)
        {
          case ItemType itemType:
            // A group's own IsSelected is never checked; its children are always visited and
            // decide for themselves.
            if (item.IsSelected)
              (item as ItemType).Description.SaveToXml(writer);
            break;
          default:
            foreach (var i in item.Items)
              ExportToXml(i, writer);
            break;
        }
      }
    }
  }
}

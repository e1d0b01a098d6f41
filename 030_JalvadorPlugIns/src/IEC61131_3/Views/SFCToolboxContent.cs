/*
 * Builds the toolbox category list for an editor view and loads the saved toolbox configuration
 * for it. The first build creates the component listener and the category collection and hands the
 * listener to the UI content. Each rebuild swaps in the control category supplied by the editor,
 * sorts the categories by name, marks one active and loads the configuration. A rebuild happens
 * only before initialization, or when the configuration section differs from the one last loaded.
 * Activate starts this with the view and its model's container.
 */
using System;
using System.Collections.Generic;
using Jalvador.SharedLibrary;
using Jalvador.SharedLibrary.ToolBox;
using Jalvador.PlugIns.IEC61131_3.Models;

namespace Jalvador.PlugIns.IEC61131_3.Views
{
  /// <summary>
  /// This class controls the list of widgets available in the MpEditor toolbox
  /// </summary>
  public class SFCToolboxContent : IECToolboxContent
  {
    public SFCToolboxContent()
    {
    }

    protected override void InitializeCategories(IItemView editor, IECContainer context)
    {
      if (!_categoriesInitialized || (LoadedToolBoxContentId == null && _uiContent.Config == null) || _uiContent.Config.SettingsSectionId != LoadedToolBoxContentId)
      {
        ToolBoxCategory activeCategory = null;
        // The previous editor's control components are removed from the listener before their
        // category is dropped, so the listener only holds components of the current control
        // category.
        if (_controlCategory != null && AllCategories != null)
        {
          // Remove control category
          if (ToolboxListener != null)
          {
            foreach (IToolBoxComponent comp in _controlCategory.Components)
            {
              ToolboxListener.Components.Remove(comp);
            }
          }

          AllCategories.Remove(_controlCategory);
          _controlCategory = null;
        }

        // Add default categories
        if (!_categoriesInitialized)
        {
          List<ToolBoxCategory> builtInCategories = null;
          ToolboxListener = new ToolBoxComponentListener();
          // build default categories
          builtInCategories = new List<ToolBoxCategory>();

          // The collection is created only on the first build; later rebuilds reuse it and only
          // swap the control category.
          AllCategories = new ObservableCollectionEx<ToolBoxCategory>();
          foreach (ToolBoxCategory cat in builtInCategories)
          {
            AllCategories.Add(cat);
          }
          if (builtInCategories.Count > 0)
          {
            activeCategory = builtInCategories[0];
          }

          _uiContent.ComponentListener = ToolboxListener;
          _categoriesInitialized = true;
        }

        // Add editor category (Controls)
        if (editor != null)
        {
          ToolBoxCategory cat = editor.CreateControlToolBoxCategory();
          if (cat != null)
          {
            _controlCategory = cat;
            AllCategories.Add(_controlCategory);

            // A control category from the editor takes precedence as the active category.
            activeCategory = _controlCategory;

            foreach (IToolBoxComponent comp in _controlCategory.Components)
            {
              ToolboxListener.Components.Add(comp);
            }
          }
        }

        // sort categories
        AllCategories.Sort((c1, c2) => c1.Name.CompareTo(c2.Name));

        if (activeCategory != null)
        {
          activeCategory.IsActive = true;
        }
        if (_uiContent.Config == null)
        {
          string postId = editor.GetType().Name;
          // The settings section id is "IEC." plus the editor's type name: a view class named
          // MyView gives "IEC.MyView".
          _uiContent.Config = new IECToolBoxConfig("IEC." + postId);
        }
        _uiContent.Config.LoadConfig(_uiContent, AllCategories, Environment.TickCount);
        // Storing this id lets later calls for the same section skip the rebuild.
        LoadedToolBoxContentId = _uiContent.Config.SettingsSectionId;
      }
    }

    public override void Activate(IItemView editor)
    {
      IECContainer container = editor.Model.Container;
      InitializeCategories(editor, container);
    }
  }
}

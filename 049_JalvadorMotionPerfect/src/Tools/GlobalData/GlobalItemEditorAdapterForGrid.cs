/*
 * Builds grid or tree editors for global data and sends every editing command to the one that is
 * currently selected. Data-type mode creates four trees (structures, unions, enums and bit
 * fields), each paired with its own data model and shown in tabs. Variables mode creates a single
 * tree and places it directly in the owner. SelectedTree changes through the tab handler and
 * NavigateTo, and each command property and method reads it at the moment it is called. Dispose
 * releases the trees, detaches the tab handler and empties the owner.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Jalvador.BaseLib;
using Jalvador.MotionPerfect.LocalResources;
using Jalvador.SharedLibrary;
using Jalvador.SharedLibrary.Global;

namespace Jalvador.MotionPerfect.Tools.GlobalData
{
   /// <summary>
   /// This class is used to edit Global Data items in the grid or tree view mode.
   /// </summary>
   internal class GlobalItemEditorAdapterForGrid : NotifyPropertyChangedBase, IGlobalItemEditorAdaptor
   {
      /// <summary>
      /// Saves all sub trees
      /// </summary>
      private List<GlobalItemDataGridTree> _trees;

      /// <summary>
      /// Owner of this adapter
      /// </summary>
      private System.Windows.Controls.ContentControl _owner;

      /// <summary>
      /// Gets the selected tree
      /// </summary>
      public GlobalItemDataGridTree SelectedTree { get; private set; }

      /// <summary>
      /// Class constructor
      /// </summary>
      /// <param name="tool">Parent tool</param>
      /// <param name="globalDataManager">Manager of Global Data Items</param>
      public GlobalItemEditorAdapterForGrid(IToolWithSelectablePresenter tool, GlobalDataManager globalDataManager, EditorMode mode, System.Windows.Controls.ContentControl owner)
      {
         // The owner is kept so that Dispose can later detach and clear whatever content is placed
         // in it here.
         _owner = owner;
         _trees = new List<GlobalItemDataGridTree>();

         if (mode == EditorMode.DataTypes)
         {
            // Each tree is named with its localized caption. NavigateTo finds trees by comparing
            // against these same strings, so each caption has to stay distinct.
            GlobalItemDataGridTree structures = new GlobalItemDataGridTree(tool, StringTable.StrStructure);
            GlobalItemDataGridTree unions = new GlobalItemDataGridTree(tool, StringTable.StrUnion);
            GlobalItemDataGridTree enums = new GlobalItemDataGridTree(tool, StringTable.StrEnum);
            GlobalItemDataGridTree bitFields = new GlobalItemDataGridTree(tool, StringTable.StrBitField);

            // Each model receives its tree, and the lines below give each tree its model. Both
            // assignments are needed for the two-way link.
            DataModelStructure structureViewModel = new DataModelStructure(globalDataManager, structures);
            DataModelUnion unionViewModel = new DataModelUnion(globalDataManager, unions);
            DataModelEnum enumViewModel = new DataModelEnum(globalDataManager, enums);
            DataModelBitField bitFieldModel = new DataModelBitField(globalDataManager, bitFields);

            structures.TreeViewDataModel = structureViewModel;
            unions.TreeViewDataModel = unionViewModel;
            enums.TreeViewDataModel = enumViewModel;
            bitFields.TreeViewDataModel = bitFieldModel;

            _trees.Add(structures);
            _trees.Add(unions);
            _trees.Add(enums);
            _trees.Add(bitFields);
         }
         else if (mode == EditorMode.Variables)
         {
            GlobalItemDataGridTree variables = new GlobalItemDataGridTree(tool, StringTable.StrVariables);
            VariablesDataModel variableSourceModel = new VariablesDataModel(globalDataManager, variables);
            variables.TreeViewDataModel = variableSourceModel;
            _trees.Add(variables);
         }
         else if (mode == EditorMode.Tags)
         {
            // Grid editing of tags is not supported, so the constructor throws before the owner's
            // content is touched.
            throw new NotSupportedException();
         }

         // With only one tree no tabs are needed, and the tree becomes the owner's content
         // directly.
         if (_trees.Count() == 1)
         {
            _owner.Content = _trees[0];
            this.SelectedTree = _trees[0];
         }
         else
         {
            // Tabs appear in list order, and each tab's header is its tree's name.
            System.Windows.Controls.TabControl tabControl = new System.Windows.Controls.TabControl();
            foreach (GlobalItemDataGridTree tree in _trees)
            {
               System.Windows.Controls.TabItem item = new System.Windows.Controls.TabItem() { Header = tree.Name, Content = tree };
               tabControl.Items.Add(item);
            }

            _owner.Content = tabControl;

            // The first tab is selected before the handler is attached, so this initial change
            // does not reach it. That is why SelectedTree is assigned directly just below.
            tabControl.SelectedIndex = 0;
            tabControl.SelectionChanged += TabControl_SelectionChanged;
            this.SelectedTree = _trees[0];
         }
      }

      /// <summary>
      /// Update the selected tree from user input
      /// </summary>
      /// <param name="sender">Origin of call</param>
      /// <param name="e">Event arguments</param>
      private void TabControl_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
      {
         // We're nly interested in TabItems as child controls
         System.Windows.Controls.TabControl tabControl = sender as System.Windows.Controls.TabControl;
         // A selection change whose selected item is not a TabItem leaves SelectedTree as it was.
         System.Windows.Controls.TabItem item = tabControl != null ? tabControl.SelectedItem as System.Windows.Controls.TabItem : null;
         if (item != null)
         {
            this.SelectedTree = item.Content as GlobalItemDataGridTree;
         }
      }


      /// <summary>
      /// Toggles editor state to Grid/Tree mode
      /// </summary>
      /// <returns></returns>
      public bool ToggleMode()
      {
         // The user is asked to confirm the switch. On confirmation only the selected tree is
         // saved before returning true. Any other answer returns false and saves nothing.
         if (SwitchToTextModeAction.ShowDialog() == true)
         {
            SaveContents();
            return true;
         }

         return false;
      }

      //
      // IGlobalItemEditor interface
      //

      public bool CanCut { get { return this.SelectedTree.CanCut; } }
      /// <summary>
      /// All members from here through QuickFind forward to SelectedTree, so a command acts on
      /// whichever tab is active when it is invoked.
      /// </summary>
      public void Cut() { this.SelectedTree.Cut(); }

      public bool CanCopy { get { return this.SelectedTree.CanCopy; } }
      public void Copy() { this.SelectedTree.Copy(); }

      public bool CanPaste { get { return this.SelectedTree.CanPaste; } }
      public void Paste() { this.SelectedTree.Paste(); }

      public bool CanAdd { get { return this.SelectedTree.CanAdd; } }
      public void Add(object sender) { this.SelectedTree.Add(sender); }

      public bool CanUndo { get { return this.SelectedTree.CanUndo; } }
      public void Undo() { this.SelectedTree.Undo(); }

      public bool CanRedo { get { return this.SelectedTree.CanRedo; } }
      public void Redo() { this.SelectedTree.Redo(); }

      public bool IsModified { get { return this.SelectedTree.IsModified; } }
      public bool CanSave { get { return this.SelectedTree.CanSave; } }
      public void SaveContents() { this.SelectedTree.SaveContents(); }

      public bool CanDelete { get { return this.SelectedTree.CanDelete; } }
      public void Delete(object sender) { this.SelectedTree.Delete(sender); }

      public bool CanImportGlobalItems { get { return this.SelectedTree.CanImportGlobalItems; } }
      public void ImportGlobalItems(object sender) { this.SelectedTree.ImportGlobalItems(sender); }

      public void ExportGlobalItems(object sender) { this.SelectedTree.ExportGlobalItems(sender); }

      public void QuickFind(IFindReplaceTextParams p) { this.SelectedTree.QuickFind(p); }
      
      public void Dispose()
      {
         // Destroy all trees
         if (_trees != null)
         {
            // Each tree is disposed and the list is then cleared. A second Dispose call finds an
            // empty list and a null owner content, so it releases nothing again.
            foreach (GlobalItemDataGridTree tree in _trees)
            { 
               tree.Dispose();
            }

            _trees.Clear();

            // The handler is only attached in the multi-tab case, so it is detached only when the
            // owner still holds a TabControl.
            if (_owner.Content is System.Windows.Controls.TabControl tab)
            {
               tab.SelectionChanged -= TabControl_SelectionChanged;
            }

            _owner.Content = null;
         }
      }


      // 
      // INavigator interface
      //
      public bool IsTarget(object container, IGlobalItem target)
      {
         // In grid mode every item is accepted as a navigation target, whatever container is
         // passed.
         return true;
      }

      public bool NavigateTo(IGlobalItem target)
      {
         // The current tree is remembered so it can be restored if no tree matches the target.
         GlobalItemDataGridTree previousTree = this.SelectedTree;

         // Select tree
         if (target is DataTypeStructure)
         {
            // This check is a plain "if", not part of the else-if chain below. A structure is
            // matched only here and falls through the later checks unchanged. In Variables mode no
            // tree has these names, so FirstOrDefault returns null and the previous tree is kept.
            this.SelectedTree = _trees.FirstOrDefault(t => t.Name == StringTable.StrStructure);
         }

         if (target is DataTypeUnion)
         {
            this.SelectedTree = _trees.FirstOrDefault(t => t.Name == StringTable.StrUnion);
         }
         else if (target is DataTypeEnum)
         {
            this.SelectedTree = _trees.FirstOrDefault(t => t.Name == StringTable.StrEnum);
         }
         else if (target is DataTypeBitField)
         {
            this.SelectedTree = _trees.FirstOrDefault(t => t.Name == StringTable.StrBitField);
         }
         else if (target is Variable)
         {
            // A variable always goes to the first tree, which in variables mode is the only one.
            this.SelectedTree = _trees[0];
         }

         // This happens when no tree has the wanted name, for example a union target in variables
         // mode. The earlier selection is put back and false is returned.
         if (this.SelectedTree == null)
         {
            this.SelectedTree = previousTree;
            return false;
         }

         // Let the tree to navigate to a specific item
         this.SelectedTree.NavigateTo(target);
         // The tree is asked to select the item, but its result is discarded, and this method
         // reports false here as well.
         return false;
      }

      public bool NavigateTo(IGlobalItem target, Object parameter)
      {
         // The extra parameter is ignored, and navigation is the same as the single-argument
         // overload.
         return NavigateTo(target);
      }
   }
}

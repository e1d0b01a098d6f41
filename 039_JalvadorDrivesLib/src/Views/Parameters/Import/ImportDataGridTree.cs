/*
 * Shows one imported module as an expandable grid tree and lets the caller step the selection
 * forward or backward through rows that match a condition. SetData picks the tree model: a plain
 * model, or a filtered one when ShowDifferent or ShowNotValid is on. It then expands nodes,
 * selects the first row and rebuilds a linked navigation list of every node in display order.
 * SelectNext and SelectPrev, and their CanSelect checks, walk that list from the selected node.
 * Changing either filter flag calls SetData again, so the model, selection and list are all
 * rebuilt together.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using Aga.Controls.Tree;
using Jalvador.DrivesLib.Models.Parameters.Import;
using Jalvador.SharedLibrary;

namespace Jalvador.DrivesLib.Views.Parameters.Import
{
  public class ImportDataGridTree : DataGridTree
  {
    /// <summary>
    /// Maps each tree node to its link in a doubly linked chain built in pre-order, so next and
    /// previous rows are found from any node without walking the tree again.
    /// </summary>
    private readonly IDictionary<TreeNode, NavigationItem> _naviagtionList = new Dictionary<TreeNode, NavigationItem>();

    private bool _showDifferent;
    private bool _showNotValid;
    private ModuleImport _module;

    /// <summary>
    /// Matches any import item that reports changes against the current value.
    /// </summary>
    private static Func<ItemImportBase, bool> _showDifferentExpresion = item => item.HasChanges;
    /// <summary>
    /// A null validity never counts as not valid; only an explicit false on a parameter, or an
    /// explicit true on a group, matches.
    /// </summary>
    private static Func<ItemImportBase, bool> _showNotValidExpresion = item => (item is ParameterImport param && param.ImportedValueIsValid != null && param.ImportedValueIsValid == false) ||
                                                                               (item is GroupObjectImport group && group.HasNotValidValues != null && group.HasNotValidValues == true);

    protected override void PrepareContainerForItemOverride(System.Windows.DependencyObject element, object item)
    {
      base.PrepareContainerForItemOverride(element, item);

      // Runs after the row is prepared; WasExpanded makes the automatic expansion of a module
      // happen only the first time, so a module the user collapsed stays collapsed when its row
      // container is prepared again.
      Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Render, new Action(() =>
      {
        if (item is TreeNode node && node.Tag is ModuleImport module && !module.WasExpanded)
        {
          node.IsExpanded = true;
          module.WasExpanded = true;
        }
      }));
    }

    /// <summary>
    /// Sets the expansion state of every node whose Tag is an instance of the given type, searching
    /// all top-level nodes and their loaded descendants.
    /// </summary>
    internal void SetIsExpanded(Type type, bool isExpanded)
    {
      foreach (TreeNode node in Nodes)
      {
        SetIsExpanded(node, type, isExpanded);
      }
    }

    /// <summary>
    /// Recurses into the children even when this node does not match, so nested matches are reached
    /// too.
    /// </summary>
    private static void SetIsExpanded(TreeNode node, Type type, bool isExpanded)
    {
      if (type.IsInstanceOfType(node.Tag))
      {
        node.IsExpanded = isExpanded;
      }

      if (node.HasChildren)
      {
        foreach (var child in node.Nodes)
        {
          SetIsExpanded(child, type, isExpanded);
        }
      }
    }

    /// <summary>
    /// Expanding the ancestors first creates the row, so ScrollIntoView can find it.
    /// </summary>
    private void SetSelectedItem(TreeNode node)
    {
      if(node != null)
      {
        ExpandAllParents(node);
        ScrollIntoView(node);
      }

      // Puts the current cell in the second column, so the grid needs at least two columns.
      CurrentCell = new DataGridCellInfo(node, Columns[1]);
      SelectedItem = node;

    }

    /// <summary>
    /// Starts from the selected row, or from the first top-level node when nothing is selected, and
    /// selects the next row in the navigation list that meets the condition; if none does, the
    /// selection stays unchanged.
    /// </summary>
    internal void SelectNext(Func<TreeNode, bool> selectionCondition)
    {
      var current = SelectedItem as TreeNode ?? Nodes.FirstOrDefault();

      if (current != null)
      {
        var node = SelectNext(current, selectionCondition);

        if (node != null)
        {
          SetSelectedItem(node);
        }
      }
    }

    /// <summary>
    /// Only rows after the current one are tested, never the current row itself; a node missing
    /// from the navigation list yields null.
    /// </summary>
    private TreeNode? SelectNext(TreeNode current, Func<TreeNode, bool> selectionCondition)
    {
      TreeNode? next = null;

      if (_naviagtionList.TryGetValue(current, out var currentItem))
      {
        for (var item = currentItem.Next; item != null; item = item.Next)
        {
          if (selectionCondition.Invoke(item.Node))
          {
            next = item.Node;
            break;
          }
        }
      }

      return next;
    }

    internal bool CanSelectNext(Func<TreeNode, bool> selectionCondition)
    {
      var current = SelectedItem as TreeNode ?? Nodes.FirstOrDefault();

      return current != null && SelectNext(current, selectionCondition) != null;
    }

    internal void SelectPrev(Func<TreeNode, bool> selectionCondition)
    {
      // With no selection the search starts at the last top-level node, not at the deepest row.
      var current = SelectedItem as TreeNode ?? Nodes.LastOrDefault();

      if (current != null)
      {
        var node = SelectPrev(current, selectionCondition);

        if (node != null)
        {
          SetSelectedItem(node);
        }
      }
    }

    private TreeNode? SelectPrev(TreeNode current, Func<TreeNode, bool> selectionCondition)
    {
      TreeNode? prev = null;

      if (_naviagtionList.TryGetValue(current, out var currentItem))
      {
        for (var item = currentItem.Prev; item != null; item = item.Prev)
        {
          if (selectionCondition.Invoke(item.Node))
          {
            prev = item.Node;
            break;
          }
        }
      }

      return prev;

    }

    internal bool CanSelectPrev(Func<TreeNode, bool> selectionCondition)
    {
      var current = SelectedItem as TreeNode ?? Nodes.LastOrDefault();

      return current != null && SelectPrev(current, selectionCondition) != null;
    }

    /// <summary>
    /// Walks up the parent links and expands each ancestor, so every level between the node and the
    /// root becomes visible.
    /// </summary>
    private void ExpandAllParents(TreeNode node)
    {
      for (; node.Parent != null; node = node.Parent)
      {
        node.Parent.IsExpanded = true;
      }
    }

    private static void ForceChildrenLoad(TreeNode node)
    {
      // Runs only when the node reports children but none are loaded yet; the earlier expansion
      // state is restored afterwards.
      if (node.HasChildren && !node.Nodes.Any())
      {
        // Ugly hack to force loading of all children. This is because we need the to flattened tree of nodes.
        var expanded = node.IsExpanded;
        node.IsExpanded = true;
        node.IsExpanded = expanded;
      }
    }

    public bool ShowDifferent
    {
      get { return _showDifferent; }
      set
      {
        // The model is rebuilt only on a real change, because SetData resets the selection and the
        // navigation list.
        if (_showDifferent != value)
        {
          _showDifferent = value;
          SetData(_module);
        }
      }
    }

    public bool ShowNotValid
    {
      get { return _showNotValid; }
      set
      {
        if (_showNotValid != value)
        {
          _showNotValid = value;
          SetData(_module);
        }
      }
    }

    /// <summary>
    /// Stores the module so the filter setters can rebuild from it later.
    /// </summary>
    internal void SetData(ModuleImport module)
    {
      _module = module;

      var filterd = false;
      if (ShowDifferent || ShowNotValid)
      {
        var conditions = new List<Func<ItemImportBase, bool>>();
        if (ShowDifferent)
        {
          conditions.Add(_showDifferentExpresion);
        }
        if (ShowNotValid)
        {
          conditions.Add(_showNotValidExpresion);
        }

        // The predicate is true only when every active condition holds; with both flags on, a
        // parameter shows only if it has changes and its imported value is invalid.
        Model = new AgaTreeModelFiltered(_module, p => !conditions.Any(item => !item(p)));
        filterd = true;
      }
      else
      {
        Model = new AgaTreeModel(_module);
      }

      SetIsExpanded(typeof(ModuleImport), true);

      if (filterd)
      {
        // In a filtered view the groups are expanded so the matching parameters are visible at
        // once.
        SetIsExpanded(typeof(ParameterGroup), true);
      }

      SetSelectedItem(Nodes.FirstOrDefault());

      // Built last, after the model and expansion are in place, so the list covers the nodes of
      // the new model.
      BuildNavigationList();
    }

    private void AddToNaviagationList(TreeNode node)
    {
      // Each new item is linked after the entry that Last() returns on the dictionary before it is
      // added.
      var item = new NavigationItem(node);
      if (_naviagtionList.Count > 0)
      {
        var last = _naviagtionList.Last();
        last.Value.Next = item;
        item.Prev = last.Value;
      }
      _naviagtionList.Add(node, item);
    }

    private void BuildNavigationList()
    {
      _naviagtionList.Clear();
      foreach (TreeNode node in Nodes)
      {
        BuildNavigationList(node);
      }
    }

    private void BuildNavigationList(TreeNode node)
    {
      // Pre-order: a node comes before its children, which matches the order of the rows on
      // screen.
      AddToNaviagationList(node);

      if (node.HasChildren)
      {
        ForceChildrenLoad(node);

        foreach (var child in node.Nodes)
        {
          BuildNavigationList(child);
        }
      }
    }
  }

  /// <summary>
  /// One link of the navigation chain; Prev and Next are null at the ends.
  /// </summary>
  class NavigationItem
  {
    internal readonly TreeNode Node;
    internal NavigationItem? Prev;
    internal NavigationItem? Next;

    public NavigationItem(TreeNode node)
    {
      Node = node;
    }
  }

  /// <summary>
  /// Unfiltered model: the single module is the root, and import items supply their own children.
  /// </summary>
  class AgaTreeModel : ITreeModel
  {
    private readonly ModuleImport[] _modules;

    public AgaTreeModel(ModuleImport module)
    {
      if (module != null)
        _modules = new[] { module };
    }
    public IEnumerable GetChildren(object parent)
    {
      // A null parent asks for the roots; with no module this returns null and HasChildren reports
      // false.
      if (parent == null)
        return _modules;
      else if(parent is ItemImportBase item)
        return item.Children;
      return null;
    }

    public bool HasChildren(object parent)
    {
      if (parent == null)
        return _modules != null;
      else if (parent is ItemImportBase item)
        return item.Children.Any();

      return false;
    }
  }

  /// <summary>
  /// Filtered model: a parameter is shown only if the filter accepts it, and any other item is
  /// shown only if some descendant parameter is accepted.
  /// </summary>
  class AgaTreeModelFiltered : ITreeModel
  {
    private readonly ModuleImport[] _modules;
    private readonly Func<ItemImportBase, bool> _filter;

    public AgaTreeModelFiltered(ModuleImport module, Func<ItemImportBase, bool> filter)
    {
      _filter = filter;
      if (module != null)
        _modules = new[] { module };
    }

    public IEnumerable GetChildren(object parent)
    {
      var result = new List<ItemImportBase>();

      if (parent == null)
      {
        if (_modules != null)
        {
          // A module with nothing to show is left out of the roots entirely.
          result.AddRange(_modules.Where(item => HasChildren(item)));
        }
      }
      else if (parent is ItemImportBase item)
      {
        foreach (ItemImportBase child in item.Children)
        {
          // The filter is applied only to parameters; groups are kept or dropped through
          // HasChildren.
          if (child is ParameterImport)
          {
            if(_filter(child))
            {
              result.Add(child);
            }
          }
          else if (HasChildren(child)) // Check for group,.. if any children has parameter to show, show the group
          {
            result.Add(child);
          }
        }
      }
      return result;
    }

    public bool HasChildren(object parent)
    {
      // Recurses depth first and stops at the first accepted parameter; a module with no matching
      // parameters anywhere below it reports no children.
      if (parent == null)
      {
        return _modules != null && _modules.Any(item => HasChildren(item));
      }
      else if (parent is ItemImportBase item)
      {
        foreach (ItemImportBase child in item.Children)
        {
          if (child is ParameterImport)
          {
            if (_filter(child))
            {
              return true;
            }
          }
          else if (HasChildren(child)) // Check for group,.. if any children has parameter to show, show the group
          {
            return true;
          }
        }
      }
      return false;
    }
  }
}

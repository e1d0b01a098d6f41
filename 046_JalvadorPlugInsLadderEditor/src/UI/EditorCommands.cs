/*
 * Undoable editing commands on a ladder program view, each taking the FFLDEditor as context for Do
 * and Undo. Commands aimed at one cell keep only where it was: network order, row, column, whether
 * it is a branch, and whether it sits in visual column 0, which counts as the start rail.
 * FindOriginNode then looks the live cell view up again by those values in both Do and Undo. Do
 * takes a snapshot of the affected network view with MakeSnapshot before changing it, and Undo
 * calls RestoreSnapshot. CmdInsertSymbol also acts as an element visitor that writes a symbol into
 * selected elements.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Jalvador.LadderEditorCore;
using Jalvador.LadderEditorCore.Models;
using Jalvador.LadderEditorCore.Interfaces;

namespace Jalvador.PlugIns.LadderEditor.UI
{
  /// <summary>
  /// Sets the end point of a binding branch to connection point cpIndex of the cell given to the
  /// constructor.
  /// </summary>
  class CmdConnectViews : Command
  {
    private bool _isRail;
    private int _networkId;
    private int _row;
    private int _col;
    private bool _isBranch;
    private int _connectionPointIndex = -1;

    public CmdConnectViews(ICellView destView, int cpIndex)
    {
      _connectionPointIndex = cpIndex;
      // A cell in visual column 0 is stored as the rail, so FindOriginNode returns StartRail and
      // ignores row and column.
      _isRail = destView.VisualColumn == 0;
      _networkId = destView.NetworkView.Network.Order;
      _row = destView.ProgramElement.Row;
      _col = destView.ProgramElement.Column;
      _isBranch = destView.ProgramElement is Branch;
    }

    public override bool Do(FFLDEditor context)
    {
      var originNode = FindOriginNode(context);
      if (originNode == null)
        return false;

      MakeSnapshot(originNode.NetworkView);

      if (!originNode.NetworkView.SetBindingBranchEndPoint(originNode, _connectionPointIndex))
        return false;
      
      return true;
    }

    public override bool Undo(FFLDEditor context)
    {
      // After a successful restore, Undo fails only if the origin cell can no longer be found; a
      // failed restore still returns true.
      if (RestoreSnapshot(context.ProgramView, context.Host))
      {
        var originNode = FindOriginNode(context);
        if (originNode == null) return false;
      }
      return true;
    }

    /// <summary>
    /// Matches the network by Order, then its view, refreshes the view's snapshot cells and returns
    /// the rail or the cell at the stored position; null if either lookup finds nothing. Example:
    /// order 3, row 1, col 2 gives GetCellView(1, 2, isBranch) on network 3's view.
    /// </summary>
    private ICellView FindOriginNode(FFLDEditor context)
    {
      var targetNetwork = context.ProgramView.Program.Networks.FirstOrDefault(n => n.Order == _networkId);

      if (targetNetwork != null)
      {
        var networkView = context.ProgramView.NetworkViews.FirstOrDefault(n => n.Network == targetNetwork);

        if (networkView != null)
        {
          networkView.UpdateSnapshotCells();
          return _isRail ? networkView.StartRail : networkView.GetCellView(_row, _col, _isBranch);
        }
      }
      return null;
    }
  }

  /// <summary>
  /// Removes everything reached from one connection point of a cell through
  /// ProgramView.RemoveAllFrom; the rail and cell paths make the same call.
  /// </summary>
  class CmdDeleteFrom : Command
  {
    bool isRail;
    private int networkId;
    private int row;
    private int col;
    private bool isBranch;

    private int _connectionPointIndex = -1;

    public CmdDeleteFrom(ICellView originNode, AddCellArgs e)
    {
      _connectionPointIndex = e.ConnectionPointIndex;
      isRail = originNode.VisualColumn == 0;
      networkId = originNode.NetworkView.Network.Order;
      row = originNode.ProgramElement.Row;
      col = originNode.ProgramElement.Column;
      isBranch = originNode.ProgramElement is Branch;
    }

    public override bool Do(FFLDEditor context)
    {
      // Any exception makes Do return false instead of propagating.
      try
      {
        var originalNode = FindOriginNode(context);
        if (originalNode == null)
          return false;

        // The snapshot covers the network that holds the origin cell, so Undo restores the cells
        // removed from it.
        var selectedNetwork = originalNode.NetworkView;
        if (selectedNetwork != null)
        {
          MakeSnapshot(selectedNetwork);
        }

        if (isRail)
        {
          context.ProgramView.RemoveAllFrom(_connectionPointIndex, originalNode);
        }
        else
        {
          context.ProgramView.RemoveAllFrom(_connectionPointIndex, originalNode);
        }
        return true;
      }
      catch (Exception)
      {
      }
      return false;
    }

    public override bool Undo(FFLDEditor context)
    {
      if (RestoreSnapshot(context.ProgramView, context.Host))
      {
        var originNode = FindOriginNode(context);
        if (originNode == null) return false;
      }

      // EditCompleted is raised and true returned whether or not the restore succeeded, unless the
      // origin cell is missing after a successful restore.
      context.RaiseEditCompleted();
      return true;
    }

    private ICellView FindOriginNode(FFLDEditor context)
    {
      var targetNetwork = context.ProgramView.Program.Networks.FirstOrDefault(n => n.Order == networkId);

      if (targetNetwork != null)
      {
        var networkView = context.ProgramView.NetworkViews.FirstOrDefault(n => n.Network == targetNetwork);

        if (networkView != null)
        {
          networkView.UpdateSnapshotCells();
          return isRail ? networkView.StartRail : networkView.GetCellView(row, col, isBranch);
        }
      }
      return null;
    }
  }

  /// <summary>
  /// Deletes the selected cells. The selection position is captured on the first Do and reused on a
  /// redo, and Undo reselects it.
  /// </summary>
  class CmdDeleteSelected : Command
  {
    private NavigationPosition _position;

    public CmdDeleteSelected()
    {}

    public override bool Do(FFLDEditor context)
    {
      try
      {
        if (_position == null)
        {
          _position = context.ProgramView.SelectedPosition;
        }

        if (_position == null) return false;

        // Only the first selected network gets a snapshot; with no network selected the removal
        // still runs without one.
        var selectedNetwork = context.ProgramView.SelectedNetworks.FirstOrDefault();
        if (selectedNetwork != null)
        {
          MakeSnapshot(selectedNetwork);
        }

        context.ProgramView.RemoveSelectedCells();
        return true;
      }
      catch (Exception)
      {
      }
      return false;
    }

    public override bool Undo(FFLDEditor context)
    {
      // Fails when the restore fails or no position was captured.
      if (RestoreSnapshot(context.ProgramView, context.Host))
      {
        if (_position != null)
        {
          context.SelectCells(_position);
          context.RaiseEditCompleted();
          return true;
        }
      }
      return false;
    }
  }

  /// <summary>
  /// Inserts an element at one connection point of a cell, on its left side when AddLeft was set.
  /// The parameterless constructor leaves the type null and the index at -1.
  /// </summary>
  class CmdInsertCells : Command
  {
    private AddElementMask? _type;
    private bool _insertOnLeftSide;
    private bool isRail;
    private int networkId;
    private int row;
    private int col;
    private bool isBranch;
    private int _connectionPointIndex = -1;

    public CmdInsertCells()
    {
    }

    public CmdInsertCells(ICellView originNode, AddElementMask? type, AddCellArgs e)
    {
      _connectionPointIndex = e.ConnectionPointIndex;
      _insertOnLeftSide = e.AddLeft;
      _type = type;

      isRail = originNode.VisualColumn == 0;
      networkId = originNode.NetworkView.Network.Order;
      row = originNode.ProgramElement.Row;
      col = originNode.ProgramElement.Column;
      isBranch = originNode.ProgramElement is Branch;
    }

    public override bool Do(FFLDEditor context)
    {
      ICellView originNode = FindOriginNode(context);
      if (originNode == null)
        return false;

      MakeSnapshot(originNode.NetworkView);

      // If the index gives no connection point, Do returns false after the snapshot has already
      // been taken.
      var targetCp = originNode.GetConnectionPointByIndex(_connectionPointIndex, _insertOnLeftSide);
      if (targetCp == null)
        return false;

      // A null type falls back to Contact.
      context.ProgramView.InsertCell(targetCp, _type.GetValueOrDefault(AddElementMask.Contact));
      return true;
    }

    public override bool Undo(FFLDEditor context)
    {
      if (RestoreSnapshot(context.ProgramView, context.Host))
      {
        var originNode = FindOriginNode(context);
        if (originNode == null) return false;
      }
      return true;
    }

    private ICellView FindOriginNode(FFLDEditor context)
    {
      var targetNetwork = context.ProgramView.Program.Networks.FirstOrDefault(n => n.Order == networkId);

      if (targetNetwork != null)
      {
        var networkView = context.ProgramView.NetworkViews.FirstOrDefault(n => n.Network == targetNetwork);

        if (networkView != null)
        {
          networkView.UpdateSnapshotCells();
          return isRail ? networkView.StartRail : networkView.GetCellView(row, col, isBranch);
        }
      }
      return null;
    }
  }

  /// <summary>
  /// The first Do creates a network next to the one at existingOrder and serializes it; a redo
  /// rebuilds the same network from that text through the host.
  /// </summary>
  class CmdInsertNetwork : Command
  {
    private ILadderEditorHost _host;

    private INetworkView _addedNetwork;
    private string _networkText;
    private int _position;
    private bool _insertBelow;

    public CmdInsertNetwork(int existingOrder, bool insertBelow, ILadderEditorHost host)
    {
      _position = existingOrder;
      _host = host;
      _insertBelow = insertBelow;
    }

    public override bool Do(FFLDEditor context)
    {
      if (_networkText == null)
      {
        _addedNetwork = context.ProgramView.AddNetwork(_position, _insertBelow);
        _networkText = ProgramSerializator.Serialize(_addedNetwork.Network);
      }
      else
      {
        _addedNetwork = context.ProgramView.AddNetwork(_position, _networkText, _host, _insertBelow);
      }
      return true;
    }

    public override bool Undo(FFLDEditor context)
    {
      try
      {
        // Removes position + 1 when inserting below and position otherwise, e.g. below order 4
        // removes 5, above order 4 removes 4. Any exception makes Undo return false.
        context.ProgramView.RemoveNetwork(_insertBelow ? _position + 1 : _position);
      }
      catch
      {
        return false;
      }
      return true;
    }
  }

  /// <summary>
  /// Writes a symbol into the selected elements by visiting each one, stops at the first visit that
  /// returns non-empty text, and Do succeeds only if that text equals the symbol.
  /// </summary>
  public class CmdInsertSymbol : Command, IElementVisitor<String>
  {
    private NavigationPosition _position;
    private FFLDEditor _currentContext;
    private string _symbol = String.Empty;

    public CmdInsertSymbol(string symbol)
    {
      _symbol = symbol;
    }

    public override Boolean Do(FFLDEditor context)
    {
      if (_position == null)
      {
        _position = context.ProgramView.SelectedPosition;
      }

      if (_position == null) return false;

      IEnumerable<ICellView> crtLst = context.SelectCells(_position);
      if (crtLst == null || crtLst.FirstOrDefault()?.NetworkView == null)
        return false;

      MakeSnapshot(crtLst.FirstOrDefault().NetworkView);

      String text = null;
      try
      {
        // Gives VisitBlock access to Host during the loop; it is cleared in finally, so outside Do
        // it is null.
        _currentContext = context;

        foreach (ICellView element in crtLst)
        {
          {
            if (element != null)
            {
              text = element.ProgramElement.AcceptVisitor(this);
            }
          }

          if (!String.IsNullOrEmpty(text))
            break;
        }

        // Raised even when no element took the symbol.
        context.RaiseEditCompleted();
      }
      finally
      {
        _currentContext = null;
      }

      return text == _symbol;
    }

    public override Boolean Undo(FFLDEditor context)
    {
      if (RestoreSnapshot(context.ProgramView, context.Host) )
      {
        context.RaiseEditCompleted();
        return true;
      }
      return false;
    }

    /// <summary>
    /// Execute blocks take the symbol as ST code. Otherwise, a symbol the host knows as a block
    /// becomes the type, and DefineVariable supplies an instance from the current one if that type
    /// needs it. Any other symbol is read as an instance name for the block's existing type. Types
    /// needing no instance become Function with an empty instance; the rest become FunctionBlock.
    /// </summary>
    public String VisitBlock(Block block)
    {
      if (block.BlockType == BlockType.Execute)
      {
        block.STCode = _symbol;
        return _symbol;
      }

      var blockType = String.Empty;
      var instance = String.Empty;
      var needInstance = false;
      if (_currentContext.Host.IsBlock(_symbol)) // Variables defined as variables are not blocks, regardless of the symbol 
      {
        blockType = _symbol;
        needInstance = _currentContext.Host.BlockNeedsInstance(blockType);
        if (needInstance)
        {
          instance = _currentContext.Host.DefineVariable(_symbol, block.Instance);
        }
      }
      else
      {
        blockType = block.Type;
        needInstance = _currentContext.Host.BlockNeedsInstance(blockType);
        instance = _symbol;
      }

      var blockIos=  _currentContext.Host.GetBlockIOs(blockType);

      if (!needInstance)
      {
        block.BlockType = BlockType.Function;
        block.Type = blockType;
        block.BlockIOs = blockIos;
        block.Instance = string.Empty;
        // When the symbol was an instance name for a type that needs no instance, this returns
        // block.Type rather than the symbol, so Do reports false.
        return blockType;
      }
      else
      {
        block.BlockType = BlockType.FunctionBlock;
        block.Type = blockType;
        block.BlockIOs = blockIos;
        block.Instance = instance;
        return _symbol;
      }
    }

    public String VisitCoil(Coil coil)
    {
      coil.Text = _symbol;
      return coil.Text;
    }

    /// <summary>
    /// Comments, lines, branches, networks and rails take no symbol; the empty result lets the loop
    /// go on to the next element.
    /// </summary>
    public String VisitComment(Comment comment)
    {
      return String.Empty;
    }

    public String VisitContact(Contact contact)
    {
      contact.Text = _symbol;
      return contact.Text;
    }

    public String VisitData(Data data)
    {
      data.Text = _symbol;
      return data.Text;

    }

    public String VisitJump(Jump jump)
    {
      jump.Text = _symbol;
      return jump.Text;
    }

    public String VisitLine(Line line)
    {
      return String.Empty;
    }

    public String VisitBranch(Branch line)
    {
      return String.Empty;
    }

    public String VisitNetwork(Network network)
    {
      return String.Empty;
    }

    public String VisitRail(Rail rail)
    {
      return String.Empty;
    }
  }
}

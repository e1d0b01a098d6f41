using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using Jalvador.BaseLib;
using Jalvador.LadderEditorCore.Interfaces;
using Jalvador.LadderEditorCore.Properties;

namespace Jalvador.LadderEditorCore.Models
{
  /// <summary>
  /// This class represents one ladder editor program.
  /// its responsible to manage all networks and the addition, change and removal of networks.
  /// </summary>
  public class Program : NotifyPropertyChangedBase
  {
    private string _name = string.Empty;
    private ObservableCollection<Network> _networks = new ObservableCollection<Network>();
    private bool _isModified;

     /// <summary>
     /// The program name.
     /// </summary>
    public string Name
    {
      get
      {
        return _name;
      }
      set
      {
        if ( _name != value )
        {
          _name = value;
          NotifyPropertyChanged( "Name" );
        }
      }
    }

    /// <summary>
    /// True if the program was modified.
    /// </summary>
    public bool IsModified
    {
      get { return _isModified; }
      set 
      { 
        if ( _isModified != value )
        {
          _isModified = value;
          NotifyPropertyChanged( "IsModified" );
        }
      }
    }

    /// <summary>
    /// List of all networks of the program.
    /// </summary>
    public IEnumerable<Network> Networks
    {
      get
      {
        return _networks;
      }
    }

    /// <summary>
    /// Initalize program.
    /// </summary>
    public Program()
    {
    }

    private const int DEFAULT_COLUMNS_COUNT = 10;
    private bool _networksLocked;

    #region Program network management

    /// <summary>
    /// Lock program networks for editing so no outside code can edit it when its locked.
    /// Until the editing operation is complett no other operation can be made on the program.
    /// </summary>
    /// <returns>The locked collection of the program networks.</returns>
    /// <exception cref="System.InvalidOperationException"> Networks collection is already locked for editing.</exception>
    public IList<Network> BeginEditElements()
    {
      if ( _networksLocked )
      {
        throw new InvalidOperationException( "Collection of networks already locked for editing." );
      }
      _networksLocked = true;
      IsModified = true;
      return _networks;
    }

    /// <summary>
    /// Unlock the networks collections so other conde can acces it for edit, or the program commit changes.
    /// </summary>
    public void FinishEditElements()
    {
      _networksLocked = false;
    }

    /// <summary>
    /// Adds a network to the program and applies text to it if it has.
    /// </summary>
    /// <param name="order">
    /// Position where to place the network.
    /// </param>
    /// <param name="text"> The Network textual representation that needs to be load. </param>
    /// <param name="host">Supporting the network in his operations. </param>
    /// <param name="insertBelow">Indicates if the network needs to be inserted below <paramref name="order"/>. </param>
    /// <returns>The new added <see cref="Network"/>if succeed. null otherwise.</returns>
    internal Network AddNetwork(int order, bool insertBelow, ILadderEditorHost host, string text)
    {
      // Holds the edit lock for the whole add. Any exception inside the try is caught, the lock is
      // released below and null is returned, so callers must handle a null result.
      IList<Network> networks = BeginEditElements();
      string copy = "Copy";
      try
      {
        bool proceed = true;
        int newRow = 0;
        int count = 0;
        if ( _networks.Count < 0 )
        {
          proceed = false;
        }
        if ( proceed )
        {
          if ( !_networks.Any() )
          {
            newRow = 0;
            count = 0;
          }
          else
          {
            //indexer will throw exception if we reach for indexer that is on negative or not in range
            Network previousNetwork = order < 0 ? _networks[0]
                : order >= _networks.Count ? _networks[_networks.Count - 1] : _networks[order];
            // Inserting below starts the new network at the bottom of the reference network. For
            // example, Row 4, Height 3 and HeaderHeight 1 give row 8; inserting above reuses row
            // 4.
            newRow = insertBelow ? previousNetwork.Row + previousNetwork.Height + previousNetwork.HeaderHeight : previousNetwork.Row;
            // Index used for insertion. For example, order 2 inserted below gives index 3, while
            // order 2 inserted above gives index 2.
            count = insertBelow ? order + 1 : order;
            // Pasted networks get labels derived from the reference network's label, such as "Copy
            // Network 2".
            copy = copy + " " + previousNetwork.Label;
          }
        }
        Network result = null;
        if ( string.IsNullOrEmpty( text ) )
        {
          result = new Network( this, count );
          _networks.Insert( count, result );
          // The label is built after Insert, so it uses the Order given to the constructor.
          result.Label = string.Format( "Network {0}", result.Order );
        }
        else
        {
          // First and when too large order, takes last. Otherwise takes the value at position.
          ProgramLoader.LoadNetwork( this, networks, count, text, host );
          // The loader inserts the parsed network at index count, so it is read back from that
          // slot.
          result = Networks.ElementAt( count );
          result.Order = count;
          // Validate label does not exist
          int i = 0;
          // The first format uses suffix 0 but the loop overwrites it at once. Candidates
          // therefore start at 1 ("Copy Network 2 1") and count up until no network carries the
          // label.
          string uniqueName = string.Format( "{0} {1}", copy, i++ );
          do
          {
            uniqueName = string.Format( "{0} {1}", copy, i++ );
          } while ( Networks.Any( n => n.Label == uniqueName ) );
          result.Label = uniqueName;
        }
        result.Row = newRow;
        // Row and Order are recomputed from the new index onward so the networks below shift down
        // under the new one.
        ReloadNextNetwork( count );
        FinishEditElements();
        return result;
      }
      catch ( Exception )
      {
      }
      FinishEditElements();
      return null;
    }

    /// <summary>
    /// Removes a network from the program.
    /// </summary>
    /// <param name="networkToRemove">The Network that needs to be removed.</param>
    /// <returns>The Removed <see cref="Network"/>if succeed. null otherwise.</returns>
    internal Network RemoveNetwork(Network networkToRemove)
    {
      BeginEditElements();

      _networks.Remove(networkToRemove);
      // Starting one order earlier makes the network before the gap the anchor, so its successors
      // close up under it.
      ReloadNextNetwork( networkToRemove.Order - 1 );

      FinishEditElements();      
      return networkToRemove;
    }

    /// <summary>
    /// Ensures that the width of each network is at least the width of the machine.
    /// </summary>
    internal void SetNetworksMaxWidth()
    {
      // With no networks nothing changes. Otherwise every network gets the widest width, but never
      // less than DEFAULT_COLUMNS_COUNT (10).
      if ( _networks.Any() )
      {
        int width = _networks.Max( n => n.Width );
        if ( width < DEFAULT_COLUMNS_COUNT )
        {
          width = DEFAULT_COLUMNS_COUNT;
        }
        foreach ( Network network in _networks )
        {
          network.Width = width;
        }
      }
    }

    /// <summary>
    /// Will reload each network location in the program.
    /// </summary>
    /// <param name="order"> The start node that we need to indicate as start from. </param>
    private void ReloadNextNetwork(int order)
    {
      // Walks the collection in list order. The first network whose Order is at least the given
      // order keeps its place, and each later one is placed directly under the previous one and
      // numbered one higher.
      Network prevNetwork = null;
      if ( _networks.Count == 1 )
      {
        // A single network always sits at order 0 and row 0.
        _networks[0].Order = 0;
        _networks[0].Row = 0;
        return;
      }
      foreach ( Network network in _networks )
      {
        if ( network.Order >= order )
        {
          if ( prevNetwork != null )
          {
            //Set the new row as the bottom row of previous network
            network.Row = prevNetwork.Row + prevNetwork.HeaderHeight + prevNetwork.Height;
            // For example, a previous network at Row 0 with HeaderHeight 1 and Height 3 puts this
            // network at Row 4.
            network.Order = prevNetwork.Order + 1;
          }
          else if ( order < 0 )
          {
            network.Order = 0;
            network.Row = 0;
          }
          prevNetwork = network;
        }
      }
    }

    #endregion

    #region Cells management

    /// <summary>
    /// Creates a new <see cref="Cell"/> of a certain type in a certain network at position.
    /// </summary>
    /// <param name="host"> the host for getting informaton and providers. </param>
    /// <param name="network"> The <see cref="Network"/> needs to append the cell. </param>
    /// <param name="type"> The Cell type that needs to be created. </param>
    /// <param name="sameCellElement"> If the new cell used to be same cell as other or not, used for visual information. </param>
    /// <returns>The new added <see cref="Cell"/> if succeed. null otherwise.</returns>
    internal Cell CreateCell(ILadderEditorHost host, Network network, AddElementMask type, Cell sameCellElement)
    {
      // Types without a case below, including combined flag values, return null.
      BeginEditElements();
      Cell result = null;
      switch ( type )
      {
        case AddElementMask.Contact:
        // Both contact masks create the same XIC contact; the mask only matters to the caller's
        // placement.
        case AddElementMask.ContactParallelBelow:
          {
            result = new Contact( network, ContactType.XIC );
            break;
          }
        case AddElementMask.Coil:
          {
            result = new Coil( network, CoilType.OTE );
            break;
          }
        case AddElementMask.Line:
          {
            result = new Line( network );
            break;
          }
        case AddElementMask.Branch:
          {
            result = new Branch( network, sameCellElement );
            break;
          }
        case AddElementMask.DataIn:
          {
            result = new Data( network, DataType.INP );
            break;
          }
        case AddElementMask.InvertedDataIn:
          {
            result = new Data( network, DataType.NIN );
            break;
          }
        case AddElementMask.DataOut:
          {
            result = new Data( network, DataType.OUT );
            break;
          }
        case AddElementMask.Jump:
          {
            result = new Jump( network, false );
            break;
          }
        case AddElementMask.Return:
          {
            result = new Jump( network, true );
            break;
          }
        case AddElementMask.Block:
          {
            var v = new Block( network );
            // A new function block starts 4 rows high with the text "&".
            v.Height = 4;
            v.Text = "&";
            // The IOs and icon are looked up by the block's Type. An icon that is not a
            // ComponentResourceKey leaves BlockIcon null.
            var instance = host.GetBlockIOs( v.Type );
            var icon = host.GetBlockIcon( v.Type );
            v.BlockIOs = instance;
            v.BlockIcon = icon as ComponentResourceKey;
            result = v;
            break;
          }
        case AddElementMask.ExecuteBlock:
          {
            var v = new Block( network );
            // An Execute block starts 3 rows high with placeholder ST text.
            v.Height = 3;
            v.BlockType = BlockType.Execute;
            v.STCode = Localizable.Str_TODOAddYourSTInstructionsHere_;
            var instance = host.GetBlockIOs( v.Type );
            var icon = host.GetBlockIcon( v.Type );
            v.BlockIOs = instance;
            v.BlockIcon = icon as ComponentResourceKey;
            result = v;
            break;
          }
      }
      FinishEditElements();
      return result;
    }

    #endregion

    /// <summary>
    /// Gets rid of all the unmanaged resource uses by this program and network. Clears the backing networks collection.
    /// </summary>
    public void Dispose()
    {
      // BeginEditElements sets IsModified, so it is reset to false after the clear.
      BeginEditElements();
      _networks.Clear();
      IsModified = false;
      FinishEditElements();
    }
  }
}

/*
 * Constructor wiring: creates the undo manager, forwards its CanUndo and CanRedo changes into the
 * sector's notification queue, and sets MoveType so that a Move exists.
 */
using System.ComponentModel;
using Jalvador.SharedLibrary;
using Jalvador.BaseLib;
using Jalvador.MathLib;
using Jalvador.ProfilesLib.Properties;
using Jalvador.ProfilesLib.Json;

namespace Jalvador.ProfilesLib
{
  public abstract partial class Sector
  {
    internal Sector() 
    {
      _undoManager = new UndoManager<Sector>(this);
      _undoManager.PropertyChanged += OnUndoManagerPropertyChanged;
      // The setter runs even when the value is unchanged as long as Move is null, so this creates
      // the initial movement and records an undo action.
      MoveType = MovementType.None;
    }

    private void OnUndoManagerPropertyChanged(object sender, PropertyChangedEventArgs e)
    {
      // Bubble update of these properties
      if (e.PropertyName == "CanUndo" || e.PropertyName == "CanRedo")
      {
        NotifyPropertyChanged(e.PropertyName);
      }
    }
  }
}

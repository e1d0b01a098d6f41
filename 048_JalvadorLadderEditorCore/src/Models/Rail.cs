using System;
using System.ComponentModel;
using Jalvador.LadderEditorCore.Interfaces;

namespace Jalvador.LadderEditorCore.Models
{
  /// <summary>
  /// Enum that represents rail types.
  /// </summary>
  public enum RailType
  {
    /// <summary>
    /// End rail that the network flow ends at.
    /// </summary>
    End,

    /// <summary>
    /// Begin rail that the network flow flows from.
    /// </summary>
    Begin,

    /// <summary>
    /// The left power rail, that is the begin rail: the network flow leaves it and never enters it.
    /// </summary>
    PowerRail = Begin,
  }


  /// <summary>
  /// The class that represents rail in the ladder editor.
  /// </summary>
  public class Rail : Cell
  {
    /// <summary>
    /// Rail type of this element.
    /// </summary>
    public RailType RailType { get; private set; }

    /// <summary>
    /// Initialize rail class.
    /// </summary>
    /// <param name="network">The network of the rail.</param>
    /// <param name="railType">The type of the rail.</param>
    public Rail(Network network, RailType railType)
      : base( network )
    {
      RailType = railType;
      // The rail follows the network's height for as long as the network lives, because the
      // handler is never removed here.
      network.PropertyChanged += Network_PropertyChanged;
    }

    /// <summary>
    /// Accept visitor of the rail.
    /// </summary>
    /// <typeparam name="T">The type of the visitor return value.</typeparam>
    /// <param name="visitor"> The visitor.</param>
    /// <returns>The value that the visitor return after impact on the element</returns>
    public override T AcceptVisitor<T>( IElementVisitor<T> visitor )
    {
      return visitor.VisitRail( this );
    }
      
    private void Network_PropertyChanged( object sender, PropertyChangedEventArgs e )
    {
      if (e.PropertyName == "Height")
      {
        // Only "Height" changes are copied; other network property changes are ignored.
        Height = this.Owner.Height;
      }
    }
  }
}

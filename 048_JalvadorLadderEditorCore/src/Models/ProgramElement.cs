using Jalvador.LadderEditorCore.Interfaces;
using Jalvador.SharedLibrary;

namespace Jalvador.LadderEditorCore.Models
{
  /// <summary>
  /// The base of all Ladder editor model class.
  /// Mainly handle the row and col of the element.
  /// </summary>
  public abstract class ProgramElement : ErrorLogImpl, IProgramElement
  {
    private int _row;
    private int _col;
    /// <summary>
    /// New elements occupy one cell until resized.
    /// </summary>
    private int _width = 1;
    private int _height = 1;

    /// <summary>
    /// Initialize Program element.
    /// </summary>
    public ProgramElement()
      : base( "LD" )
    {
    }

    /// <summary>
    /// The row of the element inside the network.
    /// </summary>
    public int Row
    {
      get
      {
        return _row;
      }
      set
      {
        if ( _row != value )
        {
          _row = value;
          NotifyPropertyChanged( "Row" );
        }
      }
    }

    /// <summary>
    /// The column of the element.
    /// </summary>
    public int Column
    {
      get
      {
        return _col;
      }
      set
      {
        if ( _col != value )
        {
          _col = value;
          NotifyPropertyChanged( "Column" );
        }
      }
    }

    /// <summary>
    /// Width of the element.
    /// Default: 1.
    /// </summary>
    public int Width
    {
      get
      {
        return _width;
      }
      set
      {
        if ( _width != value )
        {
          _width = value;
          NotifyPropertyChanged( "Width" );
        }
      }
    }

    /// <summary>
    /// Height of the element.
    /// Default: 1.
    /// </summary>
    public virtual int Height
    {
      get
      {
        return _height;
      }
      set
      {
        if ( _height != value )
        {
          // A height of 0 is stored as 1, so an element never collapses to zero rows; negative
          // values are stored as given.
          if ( value == 0 )
          {
            _height = 1;
          }
          else
          {
            _height = value;
          }
          // The change is notified even when 0 was mapped to a height of 1 that is already stored.
          NotifyPropertyChanged( "Height" );
        }
      }
    }

    /// <summary>
    /// Moves the position of the element by a certain offset.
    /// </summary>
    /// <param name="rows">The number of rows to move by.</param>
    /// <param name="columns">The number of columns to move by.</param>
    public void Move(int rows, int columns)
    {
      // Goes through the setters, so each axis that actually changes raises its own notification.
      Row += rows;
      Column += columns;
    }

    /// <summary>
    /// Accept visitor of the element.
    /// </summary>
    /// <typeparam name="T">The type of the visitor return value.</typeparam>
    /// <param name="visitor"> The visitor.</param>
    /// <returns>The value that the visitor return after impact on the element</returns>
    public abstract T AcceptVisitor<T>( IElementVisitor<T> visitor );

    /// <summary>
    /// Release element unmanaged resources,
    /// </summary>
    public virtual void Dispose()
    { }
  }
}

using System;
using System.ComponentModel;
using Jalvador.SharedLibrary;

namespace Jalvador.LadderEditorCore.Interfaces
{
  /// <summary>
  /// Interface of Program element class. The base class of all ladder editor model class.
  /// </summary>
  public interface IProgramElement : IErrorLog, INotifyPropertyChanged, IDisposable
  {
    /// <summary>
    /// The row of the element inside the network.
    /// </summary>
    int Row { get; }

    /// <summary>
    /// The column of the element.
    /// </summary>
    int Column { get; }

    /// <summary>
    /// Accept visitor of the element.
    /// </summary>
    /// <typeparam name="T">The type of the visitor return value.</typeparam>
    /// <param name="visitor"> The visitor.</param>
    /// <returns>The value that the visitor return after impact on the element</returns>
    T AcceptVisitor<T>( IElementVisitor<T> visitor );

    /// <summary>
    /// Clears the errors of the element.
    /// </summary>
    void ClearErrors();

    /// <summary>
    /// Raises an error on the element.
    /// </summary>
    /// <param name="message">The error message.</param>
    /// <param name="type">The type of the message.</param>
    /// <param name="canBeCleared">True if the error can be cleared.</param>
    /// <returns>The raised error entry.</returns>
    ErrorEntry RaiseError( string message, LogMessageType type, bool canBeCleared );
  }
}

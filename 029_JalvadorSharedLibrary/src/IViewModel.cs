/*
 * A titled, disposable view model that raises a change event; the generic form narrows View to a
 * specific view type.
 */
using System;
using System.ComponentModel;

namespace Jalvador.SharedLibrary
{
  public interface IViewModel : INotifyPropertyChanged, IDisposable
  {
    string Title { get; }
    IView View { get; }
    event EventHandler ModelChanged;
  }
  public interface IViewModel<TView> : IViewModel
    where TView : IView
  {
    TView View { get; }
  }
}

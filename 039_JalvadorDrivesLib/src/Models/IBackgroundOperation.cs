/*
 * Defines a background task that can be aborted, raises property change notifications, and exposes
 * done, aborted and error status.
 */
using System;
using Jalvador.SharedLibrary;
using System.ComponentModel;
namespace Jalvador.DrivesLib.Models
{
    public interface IBackgroundOperation : INotifyPropertyChanged
    {
        void Abort();
        bool Done { get; }
        bool Aborted { get; }
        Exception Error { get; }
    }
}

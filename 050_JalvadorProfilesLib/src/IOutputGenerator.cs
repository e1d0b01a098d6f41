/*
 * Contract for a generator that exposes computed profile points, control point editing, the
 * supported and current export outputs, and an Update that recomputes them, with change
 * notification.
 */
using System.Collections.Generic;
using System.ComponentModel;

namespace Jalvador.ProfilesLib
{
    public interface IOutputGenerator : INotifyPropertyChanged
    {
        IEnumerable<ProfilePoint> Points { get; }

        IControlPointManager ControlPointsManager { get; }

        IEnumerable<OutputType> SupportedOutputTypes { get; }

        ICommandCodeOutput Output { get; }

        void Update();
    }
}

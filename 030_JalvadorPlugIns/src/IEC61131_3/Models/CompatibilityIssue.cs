/*
 * Base class for compatibility issues. Each subclass supplies a description, a resolve action and
 * a build entry. This class tracks whether the user omits the issue and raises a change
 * notification for IsOmitted.
 */
using Jalvador.BaseLib;
using Jalvador.SharedLibrary;

namespace Jalvador.PlugIns.IEC61131_3.Models
{
    public abstract class CompatibilityIssue : NotifyPropertyChangedBase, ICompatibilityIssue
    {
        private bool _isOmitted = true;
        public abstract bool CanBeOmitted { get; }

        public abstract void Resolve();

        public abstract string Description { get; }

        public abstract string ResolveAction { get; }

        public abstract BuildEntry CreateBuildEntry(IECContainer project);

        public bool IsOmitted
        {
            // Issues start as omitted. An issue that cannot be omitted always reads false,
            // whatever value was stored.
            get { return CanBeOmitted && _isOmitted;  }
            set 
            {
                if (_isOmitted != value)
                {
                    _isOmitted = value;
                    NotifyPropertyChanged("IsOmitted");
                }
            }
        }
    }
}

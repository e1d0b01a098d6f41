/*
 * Base for a drive module's components: it keeps a title, the owning module, an I/O timeout and an
 * async helper, and sends errors to the module's drive. Subclasses supply a help keyword and
 * visitor dispatch. Timeouts for communication contexts and UI waits grow with the number of
 * operations.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SharedLibrary = Jalvador.SharedLibrary;
using Jalvador.BaseLib;
using Jalvador.SharedLibrary;

namespace Jalvador.DrivesLib.Models
{
    public abstract class DriveComponent : NotifyPropertyChangedBase, IDisposable, SharedLibrary.IHelp
    {
        private string _title;
        public abstract string HelpKeyword { get; }
        protected DriveComponent(string title, Module module, int ioTimeout = 0, SharedLibrary.AsyncActionHelper asyncHelper = null)
        {
            _title = title;
            _module = module;
            _ioTimeout = ioTimeout;
            _asyncHelper = asyncHelper;
        }
        /// <summary>
        /// The parameter access levels a component is limited to; None: no limit.
        /// </summary>
        public enum ParameterLevels
        {
            None = 0,
        }
        protected DriveComponent(string title, Module module, ParameterLevels parameterLevels, SharedLibrary.AsyncActionHelper asyncHelper = null)
            : this(title, module, 0, asyncHelper)
        {
        }
        public abstract T AcceptModuleVisitor<T>(IComponentVisitor<T> visitor);
        
        protected Module _module;
        protected readonly int _ioTimeout;
        protected AsyncActionHelper _asyncHelper;
        protected bool _isInitialized = false;
        public virtual bool Initialize()
        {
            // Marks the component as initialized and returns true; Component_State checks
            // _isInitialized so its setup runs only on the first call.
            return _isInitialized = true;
        }
        public Module Module { get { return _module; } }
        public string DisplayName { get { return _title; } }
        public virtual int Priority { get { return 1; } }
        public virtual bool IsSupported { get { return true; } }
        public bool IsOverriden(IEnumerable<DriveComponent> components, Type type)
        {
            // Returns true when another supported component of the given type has a higher
            // Priority. With the default priority of 1, a supported match with priority 2
            // overrides this component.
            return components.FirstOrDefault(c => c.IsSupported && c.Priority > Priority && type.IsInstanceOfType(c)) != null;
        }
        public virtual IDataLink GetDataLink()
        {
            return _module == null ? null : _module.DataLink;
        }

        public virtual void Dispose()
        {
            // After this, GetDataLink returns null.
            _module = null;
        }

        protected CommunicationsLibrary.ICommunicationsContext CreateCommunicationsContext(int nOperations)
        {
            // With a timeout, the context gets _ioTimeout per operation, so 200 ms and 5
            // operations give 1000 ms. Without one, a SimpleCommunicationsContext is used.
            return _ioTimeout > 0 ? new CommunicationsLibrary.TimeoutCommunicationsContext(_ioTimeout * nOperations)
                    : (CommunicationsLibrary.ICommunicationsContext)new CommunicationsLibrary.SimpleCommunicationsContext();
        }
        protected int CalculateUiTimeout(int nOperations, bool doNotShowUI = false)
        {
            // The timeout is half of _ioTimeout times nOperations, or twenty times that when no UI
            // is shown. For example, 200 ms and 4 operations give 400 ms, or 8000 ms without UI. A
            // zero or negative timeout gives a fixed 500.
            if (_ioTimeout > 0)
                return (doNotShowUI ? _ioTimeout * 20 : _ioTimeout) * nOperations / 2;
            return 500;
        }

        public void PushError(Exception error)
        {
            Module.Drive.PushError(error);
        }

        public void ClearErrors()
        {
            Module.Drive.ClearErrors();
        }
    }

}

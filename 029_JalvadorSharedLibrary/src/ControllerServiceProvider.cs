/*
 * Registers controller service types and hands out instances, either a fresh one on each request
 * or one shared instance per registration. Instances are built by reflection through a constructor
 * taking the controller and the provider's token. The provider follows the controller's connection
 * state: on any change to a state other than ConnSync it disposes and drops every shared instance.
 * It then eagerly creates shared services registered for the new state, while other services are
 * created on first request. ListResult pairs a list with a flag telling whether it is complete.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using Jalvador.CommunicationsLibrary;
using Jalvador.SharedLibrary.Properties;
using Jalvador.SharedLibrary.XSD;

namespace Jalvador.SharedLibrary
{
    /// <summary>
    /// Subclasses need a public (IController, Guid) constructor, since the provider looks up
    /// exactly that signature.
    /// </summary>
    public abstract class ControllerServiceBase: IDisposable
    {
        protected IController Controller{ get; private set; }
        protected Guid Token { get; private set; }

        public ControllerServiceBase(IController controller, Guid token)
        {
            Controller = controller;
            Token = token;
        }

        /// <summary>
        /// True only when a controller is present and connected; on failure a given context also
        /// receives a not-connected error, so callers can return false and leave the message there.
        /// </summary>
        protected bool ValidateControllerState(ICommunicationsContext context = null)
        {
            bool hasErrors = Controller?.IsConnected != true;
            if(hasErrors && context != null)
            {
                context.Error.Add(
                    new Jalvador.CommunicationsLibrary.ErrorContext.MinoLinError(
                            Localizable.ErrControllerNotConnected));
            }
            return !hasErrors;
        }
        
        /// <summary>
        /// The provider calls this with its token when it drops a shared instance; it does nothing
        /// unless overridden, and the parameterless Dispose only clears Controller.
        /// </summary>
        public virtual void Dispose(Guid token)
        {
        }

        public virtual void Dispose()
        {
            this.Controller = null;
        }
    }

    public abstract class ListResultBase<T>
    {
        public abstract IEnumerable<T> Items { get; }
        public abstract bool IsFullList { get; }
    }

    /// <summary>
    /// helper class to collect a items and a result if the list is complete or partial
    /// </summary>
    public class ListResult<T>: ListResultBase<T>
    {
        private readonly IEnumerable<T> _items;
        private readonly bool _isFullList;

        public ListResult(IEnumerable<T> items, bool isFullList)
        {
            this._items = items;
            this._isFullList = isFullList;
        }
        
        /// <summary>
        /// False if list data is invalid (e.g. connection problem during retrieval)
        /// </summary>
        public override bool IsFullList { get { return _isFullList; } }
        
        public override IEnumerable<T> Items { get { return _items; }  }
    }

public class ControllerServiceProvider: IControllerServiceProvider<ControllerServiceBase>, IDisposable
    {
        IController _controller;
        /// <summary>
        /// One token per provider, passed to every service it creates and again to Dispose(Guid)
        /// when shared instances are dropped.
        /// </summary>
        readonly System.Guid _token = Guid.NewGuid();

        /// <summary>
        /// Keyed by the requested service type U, not by the implementing type.
        /// </summary>
        private ConcurrentDictionary<Type, ServiceInfo> _services = new ConcurrentDictionary<Type, ServiceInfo>();

        public ControllerServiceProvider(IController controller)
        {
            _controller = controller;
            
            //register events
            controller.ConnectionStateChanged += Controller_ConnectionStateChanged;
        }


        private void Controller_ConnectionStateChanged(object sender, ConnectionStateChangeArgs e)
        {
            // Any state but ConnSync drops shared instances; eager creation for the new state runs
            // either way.
            if(e.NewState != ConnectionState.ConnSync)
                Reset();

            InitServices(e.NewState);
        }

        public U GetService<U>() where U : ControllerServiceBase
        {
            U service;
            // An unregistered type raises an ApplicationException with a localized message;
            // TryGetService is the non-throwing form.
            if(!TryGetService<U>(out service))
                throw new ApplicationException(
                    string.Format(
                        Jalvador.CommunicationsLibrary.Properties.Resources.StrService_0_NotFound,
                        typeof(U).FullName
                    )
                );

            return service;
        }

        public bool Register<U>(Type implementingType, ConnectionState createAtState) where U : ControllerServiceBase
        {
            // Registrations tied to a connection state are always shared; TryAdd returns false and
            // keeps the existing entry when U is already registered.
            return _services.TryAdd(typeof(U), new ServiceInfo(implementingType, true, createAtState));
        }

        public bool Register<U>(ConnectionState createAtState) where U : ControllerServiceBase
        {
            return _services.TryAdd(typeof(U), new ServiceInfo(typeof(U), true, createAtState));
        }

        public bool Register<U>(Type implementingType, bool singleton) where U : ControllerServiceBase
        {
            // Keyed by U, so GetService<U> finds it whatever the implementing type.
            return _services.TryAdd(typeof(U), new ServiceInfo(implementingType, singleton));
        }

        public bool Register<U>(bool singelton) where U: ControllerServiceBase
        {
            return _services.TryAdd(typeof(U), new ServiceInfo(typeof(U), singelton));
        }
        
        public bool TryGetService<U>(out U service) where U : ControllerServiceBase
        {
            return TryGetService<U>(typeof(U), out service);
        }

        /// <summary>
        /// Non-shared registrations construct a new instance on every call, while shared ones
        /// construct once and then return the stored instance; e.g. two requests for a singleton
        /// give the same object, for a non-singleton two different ones. The implementing type must
        /// have the public (IController, Guid) constructor, otherwise ctr is null and Invoke
        /// throws.
        /// </summary>
        private bool TryGetService<U>(Type t, out U service) where U : ControllerServiceBase
        {
            service = null;
            
            ServiceInfo info;
            if(_services.TryGetValue(t, out info))
            { 
                // Locking the entry makes concurrent first requests for a shared service create
                // only one instance.
                lock(info)
                {
                    if(!info.IsSingleton || info.Instance == null)
                    {
                        //create new instance
                        var ctr = info.ImplementingType.GetConstructor(new Type[] { typeof(IController), typeof(Guid) });
                        service = ctr.Invoke(new object[] { _controller, _token }) as U;
                        if(info.IsSingleton)
                            info.Instance = service;
                    }
                    else
                    {
						service = info.Instance as U;
						return service != null;
                    }
                }
                return true;
            }
            return false;
        }

        private void Reset()
        {
            // Entries stay registered; only their shared instances are disposed with this
            // provider's token and cleared, so the next request or matching state builds new ones.
            foreach(var key in _services.Keys)
            {
                ServiceInfo info;
                if(_services.TryGetValue(key, out info))
                {
                    info.Instance?.Dispose(_token);
                    info.Instance = null;
                }
            }
        }

        private void InitServices(ConnectionState connectionState)
        {
            //realize all services that have a connection state set that matches
            foreach(var kvp in _services.Where(item => item.Value.IsSingleton && item.Value.Instance == null && item.Value.CreateAtState == connectionState).ToArray())
            {
                ControllerServiceBase ignore;
                TryGetService(kvp.Key, out ignore);
            }

        }

        /// <summary>
        /// CreateAtState stays null for registrations made without a state, so InitServices never
        /// matches them and they wait for a first request.
        /// </summary>
        class ServiceInfo: IDisposable
        {
            internal ControllerServiceBase Instance;

            internal ServiceInfo(Type implementingType, bool isSingleton)
            {
                this.ImplementingType = implementingType ?? throw new ArgumentNullException("implementingType");
                this.IsSingleton = isSingleton;
                this.Instance = null;
            }

            internal ServiceInfo(Type implementingType, bool isSingleton, ConnectionState initConnectionState): this(implementingType, isSingleton)
            {
                CreateAtState = initConnectionState;
            }

            internal bool IsSingleton{get;}
            internal Type ImplementingType { get; private set; }

            internal ConnectionState? CreateAtState{get;}

            public void Dispose()
            {
                this.Instance?.Dispose();
                this.Instance = null;
            }
        }

        public void Dispose()
        {
            // Unsubscribes first so no later state change can recreate services, then drops every
            // shared instance; the registrations themselves remain.
            _controller.ConnectionStateChanged -= Controller_ConnectionStateChanged;
            
            Reset();
        }
    }
}

// Stands in for AvalonEdit (ICSharpCode.AvalonEdit.Utils): a typed base for WPF weak event managers.
using System;
using System.Windows;

namespace ICSharpCode.AvalonEdit.Utils
{
    public abstract class WeakEventManagerBase<TManager, TEventSource> : WeakEventManager
        where TManager : WeakEventManagerBase<TManager, TEventSource>, new()
        where TEventSource : class
    {
        protected WeakEventManagerBase()
        {
        }

        public static void AddListener(TEventSource source, IWeakEventListener listener)
        {
            CurrentManager.ProtectedAddListener(source, listener);
        }

        public static void RemoveListener(TEventSource source, IWeakEventListener listener)
        {
            CurrentManager.ProtectedRemoveListener(source, listener);
        }

        static TManager CurrentManager
        {
            get
            {
                Type managerType = typeof(TManager);
                var manager = (TManager)GetCurrentManager(managerType);
                if (manager == null)
                {
                    manager = new TManager();
                    SetCurrentManager(managerType, manager);
                }
                return manager;
            }
        }

        protected sealed override void StartListening(object source)
        {
            StartListening((TEventSource)source);
        }

        protected sealed override void StopListening(object source)
        {
            StopListening((TEventSource)source);
        }

        protected abstract void StartListening(TEventSource source);
        protected abstract void StopListening(TEventSource source);
    }
}

/*
 * Adapts editor event hosts into event items for the page editor, and tracks HMI server file
 * transfers. The event descriptor passes every host's descriptor to its base, but only the first
 * host drives the editor template, the action list and the re-raised change notifications. For
 * transfers, a registrator creates a tracker, adds it to a caller-supplied list under a lock on
 * that list, and cancels it when its root item drops the tracker's session. WaitCompletion polls
 * the tracker on a worker until it completes or is canceled. Dispose unsubscribes, cancels the
 * tracker and removes it from the list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Jalvador.HMIComponents;
using Jalvador.HMIComponents.Editor;
using static Jalvador.HMIComponents.Editor.ContentHost;
using Jalvador.SharedLibrary;
using Jalvador.CommunicationsLibrary;
using System.Threading;
using Jalvador.TGDLib;

namespace Jalvador.PlugIns.HMIDesigner
{
    /// <summary>
    /// Stands for one or more selected instances, but the template, the actions and the
    /// notifications are all read from the first event host.
    /// </summary>
    internal class HMIEventItemDescriptor : EventItemDescriptor, IHmiEventItemDescriptor
    {
        DataTemplate _dtEventDisplayName;
        DataTemplate _dtStyled;
        DataTemplate _editorTemplateButton;
        DataTemplate _editorTemplateTextBlock;
        EventHost[] _eventHosts;
        EventHost _firstEventHost;

        IValidatorInEditorContext _validator;

        bool _enableExtraTimeout;

        public PageEditor Editor { get; private set; }
        public HMIEditor EditorControl { get { return Editor?.EditorControl; } }


        public IEnumerable<EventHost> EventHosts { get { return _eventHosts; } }

        /// <summary>
        /// When eventHosts is null, the base gets null descriptors and the first host stays null. A
        /// non-null array must hold at least one host, because its first element is read.
        /// </summary>
        public HMIEventItemDescriptor(object[] instances, EventHost[] eventHosts, PageEditor editor, IValidatorInEditorContext validator) : base(instances, eventHosts == null ? null : eventHosts.Select(eventHost => eventHost.Descriptor).ToArray())
        {
            _validator = validator;
            _eventHosts = eventHosts;
            _firstEventHost = _eventHosts == null ? null : _eventHosts[0];

            // The handler is weak, so the host's event does not keep this descriptor alive.
            if (_firstEventHost != null)
                WeakEventManager<EventHost, System.ComponentModel.PropertyChangedEventArgs>.AddHandler(_firstEventHost, "PropertyChanged", EventHost_PropertyChanged);

            Editor = editor;

            // The templates are fetched once from the shared resource dictionary. A missing key,
            // or an entry that is not a DataTemplate, leaves the field null because of the as
            // cast.
            _dtEventDisplayName = HMIResourceDictionary.Instance["dtEventDisplayName"] as DataTemplate;
            _editorTemplateButton = HMIResourceDictionary.Instance["dtEventEditorTemplate"] as DataTemplate;
            _editorTemplateTextBlock = HMIResourceDictionary.Instance["dtEventEditorTemplateNoActions"] as DataTemplate;
            _dtStyled = HMIResourceDictionary.Instance["dtStyled"] as DataTemplate;
        }

        /// <summary>
        /// Raises change notifications for this descriptor's properties that depend on the host's
        /// property. An ActionList change can switch EditorTemplate between the button and
        /// text-block templates and can flip HasActions.
        /// </summary>
        void EventHost_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "ActionList")
            {
                NotifyPropertyChanged("EditorTemplate");
                NotifyPropertyChanged("ActionList");
                NotifyPropertyChanged("HasActions");
            }
            if (e.PropertyName == "IsStyled")
            {
                NotifyPropertyChanged("IsStyled");
                NotifyPropertyChanged("EditorTemplate");
            }
        }

        public bool IsStyled { get { return _firstEventHost != null && _firstEventHost.IsStyled; } }
        public override DataTemplate DisplayNameTemplate { get { return _dtEventDisplayName; } }
        /// <summary>
        /// The checks run in order, so styling wins over actions. A styled host with actions gets
        /// _dtStyled, and a multi-instance selection gets no editor.
        /// </summary>
        public override DataTemplate EditorTemplate
        {
            get
            {
                if (!HasSingleInstance)
                    return null;

                if (_firstEventHost.IsStyled)
                    return _dtStyled;

                if (!_firstEventHost.HasActionList)
                    return _editorTemplateTextBlock;

                return _editorTemplateButton;
            }
        }

        public Jalvador.HMIComponents.Editor.ContentHost.EventHost EventHost { get { return _firstEventHost; } }
        public EventActionList GetActionListCopy() { return EventHost.GetActionListCopy(); }

        public EventActionList ActionList
        {
            get { return EventHost.ActionList; }
            set { EventHost.ActionList = value; }
        }
        /// <summary>
        /// True only when a list exists and holds at least one action.
        /// </summary>
        public bool HasActions { get { return EventHost.ActionList != null && EventHost.ActionList.Actions.Any(); } }

        public IValidatorInEditorContext Validator
        {
            // A validator given to the constructor takes precedence over the editor's.
            get { return _validator ?? Editor?.Validator; }
        }

        public string ContentName
        {
            get { return _eventHosts != null && _eventHosts.Length > 0 ? _eventHosts[0].Host.ContentName : null; }
        }

        #region IHmiEventItemDescriptor members

        /// <summary>
        /// Notifies only on a real change, so setting the same value twice raises one notification.
        /// </summary>
        public bool EnableExecTimeout
        {
            get { return _enableExtraTimeout; }
            set
            {
                if (_enableExtraTimeout != value)
                {
                    _enableExtraTimeout = value;
                    NotifyPropertyChanged("EnableExecTimeout");
                }
            }
        }
        bool IHmiEventItemDescriptor.HasSingleInstance { get { return base.HasSingleInstance; } }

        #endregion
    }

    /// <summary>
    /// Records one transfer by session and file. Completed and IsCanceled are separate flags, and
    /// both can end up set.
    /// </summary>
    internal class HmiFileTransferTracker
    {
        private bool _completed;
        private string _file;
        private bool _canceled;
        private int _sessionID;

        public HmiFileTransferTracker(int sessionID, string file)
        {
            _completed = _canceled = false;
            _sessionID = sessionID;
            _file = file;
        }

        public bool Completed { get { return _completed; } }
        public string File { get { return _file; } }
        public bool IsCanceled { get { return _canceled; } }
        public int SessionID { get { return _sessionID; } }

        public bool MatchAndSetCompleted(int sessionID, string file)
        {
            // The session must match exactly and the file name ignores case, so "Page.xml" and
            // "PAGE.XML" in the same session match. Completion is recorded even on a canceled
            // tracker.
            if (sessionID == _sessionID && String.Compare(_file, file, true) == 0)
            {
                _completed = true;
                return true;
            }
            else
                return false;
        }

        public void Cancel()
        {
            _canceled = true;
        }

        /// <summary>
        /// Does the same as Cancel.
        /// </summary>
        public void Dispose()
        {
            _canceled = true;
        }
    }

    internal class HmiFileTransferRegistrator : IDisposable
    {
        private HmiFileTransferTracker _item;
        private List<HmiFileTransferTracker> _register;
        private RootItem _rootItem;
        private bool _disposed;

        /// <summary>
        /// The list object itself is the lock, so any other access to it should lock the same list.
        /// A null register throws at the lock.
        /// </summary>
        public HmiFileTransferRegistrator(RootItem ri, List<HmiFileTransferTracker> register, int sessionID, string file)
        {
            _rootItem = ri;
            if (_rootItem != null)
                _rootItem.RemoveConnection += RemoveConnectionHandler;

            _item = new HmiFileTransferTracker(sessionID, file);

            lock (register)
            {
                register.Add(_item);
            }

            _register = register;
        }

        /// <summary>
        /// Ignores other sessions. For its own session it unsubscribes and cancels, which ends the
        /// polling loop in WaitCompletion.
        /// </summary>
        void RemoveConnectionHandler(RootItem ri, int sessionID)
        {
            if (_item.SessionID == sessionID)
            {
                _rootItem.RemoveConnection -= RemoveConnectionHandler;
                _item.Cancel();
            }
        }

        /// <summary>
        /// The _disposed flag makes a second call a no-op. Cancel and removal share one lock on the
        /// list.
        /// </summary>
        public void Dispose()
        {
            if (!_disposed)
            {
                if (_rootItem != null)
                    _rootItem.RemoveConnection -= RemoveConnectionHandler;

                lock (_register)
                {
                    _item.Cancel(); // but can be overridden if transfer notification is already received
                    _register.Remove(_item);
                }
                _register = null;
                _disposed = true;
            }
        }

        /// <summary>
        /// Runs the loop through CancelableOperation on another thread, sleeping
        /// pollingMilliseconds between checks. The loop stops when the operation is cancelled, the
        /// tracker completes or the tracker is canceled. A CancelableOperationException turns into
        /// false.
        /// </summary>
        public bool WaitCompletion(int pollingMilliseconds)
        {
            try
            {
                return CancelableOperation.ExecuteWithResultInThread(
                    delegate(SimpleCommunicationsContext oc)
                    {
                        CancelableOperation.Progress.LogMessage(string.Format(Properties.Localizable.MsgWaitingForHmiServerFileTransfer0, _item.File));
                        while (!oc.Cancel && !_item.Completed && !_item.IsCanceled)
                            Thread.Sleep(pollingMilliseconds);
                        // Reads Completed after the loop, so a completion that arrives together
                        // with a cancel still returns true.
                        return _item.Completed;
                    },
                    new SimpleCommunicationsContext(),
                    200);
            }
            catch (CancelableOperationException)
            {
                return false;
            }
        }

    }
}

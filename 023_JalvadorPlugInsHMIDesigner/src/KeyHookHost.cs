using System;
using System.Collections.Generic;
using Jalvador.BaseLib;
using Jalvador.HMIComponents;
using Jalvador.TGDLib;

namespace Jalvador.PlugIns.HMIDesigner
{
    /// <summary>
    /// A row of the key hooks editor: a key code, the key event (down or up) and the actions run
    /// on it, made editable from the page's stored actions.
    /// </summary>
    public class KeyHookHost : NotifyPropertyChangedBase, IDisposable
    {
        private uint _keyCode;
        private TGDData.KeyHook.EventType _event;
        private EventActionList _actionList;
        private readonly EventHandler _modified;
        private EventActionListListener _listener;

        public KeyHookHost(string controlName, uint keyCode, TGDData.KeyHook.EventType eventType, IEnumerable<ComponentDescriptor.EventAction> actions, IValidatorContext validator, EventHandler modified)
        {
            ControlName = controlName;
            Validator = validator;
            _keyCode = keyCode;
            _event = eventType;
            _modified = modified;
            var list = new EventActionList();
            if (actions != null)
            {
                foreach (var action in actions)
                    list.Actions.Add(EventActionBase.FromTGDAction(action.Action));
            }
            ActionList = list;
        }

        /// <summary>
        /// The control the hook belongs to (its actions are validated in its context).
        /// </summary>
        public string ControlName { get; private set; }

        public IValidatorContext Validator { get; private set; }

        public uint KeyCode
        {
            get { return _keyCode; }
            set
            {
                if (_keyCode != value)
                {
                    _keyCode = value;
                    NotifyPropertyChanged();
                    _modified?.Invoke(this, EventArgs.Empty);
                }
            }
        }

        public TGDData.KeyHook.EventType Event
        {
            get { return _event; }
            set
            {
                if (_event != value)
                {
                    _event = value;
                    NotifyPropertyChanged();
                    _modified?.Invoke(this, EventArgs.Empty);
                }
            }
        }

        public EventActionList ActionList
        {
            get { return _actionList; }
            set
            {
                if ((object)_actionList != (object)value)
                {
                    _listener?.Dispose();
                    _actionList = value;
                    _listener = new EventActionListListener(_actionList, (s, e) => { NotifyPropertyChanged(nameof(HasActions)); _modified?.Invoke(this, e); });
                    NotifyPropertyChanged();
                    NotifyPropertyChanged(nameof(HasActions));
                }
            }
        }

        public bool HasActions => _actionList != null && _actionList.Actions.Count > 0;

        public void Dispose()
        {
            _listener?.Dispose();
            _listener = null;
        }
    }
}

/*
 * Undo entries for editor page changes. They address hosts by name and look them up again on every
 * Undo or Redo, so an entry holds no host object and skips hosts that cannot be found. Grouping
 * entries add or remove one group id on each named host, and ungrouping runs the same steps in
 * reverse. UndoControlChangeBase handles the lookup, refreshes a ControlHost's cached image and
 * flags the page as modified, leaving subclasses to restore styles, local variables or a single
 * property value.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Jalvador.BaseLib;
using Jalvador.HMIComponents.Editor;
using Jalvador.HMIComponents.Properties;
using Jalvador.TGDLib;
using static Jalvador.TGDLib.TGDData;

namespace Jalvador.HMIComponents.Editor.Undo
{
    /// <summary>
    /// Records which hosts joined a group: Undo removes the group id from each one's
    /// GroupMembership and Redo adds it back. hosts must hold at least one element, because First
    /// throws on an empty sequence.
    /// </summary>
    public class UndoGrouping : IUndoAction, INamed
    {
        protected HMIEditor _editor;
        protected List<string> _hostNames;
        protected string _groupId;
        protected string _name;

        public UndoGrouping(HMIEditor editor, IEnumerable<ControlHost> hosts)
        {
            _editor = editor;
            // The id comes from the first host's OutmostGroupId at the moment the entry is built
            // and is applied to every listed host.
            _groupId = hosts.First().OutmostGroupId;
            _hostNames = new List<string>();
            foreach (var h in hosts)
            {
                _hostNames.Add(h.Name);
            }
            _name = Jalvador.SharedLibrary.Properties.Localizable.StrGroup;
        }

        #region IUndoAction Members

        public virtual void Undo()
        {
            foreach (var name in _hostNames)
            {
                // Missing hosts are skipped, but the page is still marked modified afterwards.
                var host = _editor.FindHostByName(name);
                if (host != null)
                    host.GroupMembership.Remove(_groupId);
            }

            _editor.IsPageModified = true;
        }

        public virtual void Redo()
        {
            foreach (var name in _hostNames)
            {
                var host = _editor.FindHostByName(name);
                if (host != null)
                    host.GroupMembership.Add(_groupId);
            }

            _editor.IsPageModified = true;
        }

        #endregion

        #region INamed Members

        public virtual string Name
        {
            get { return _name; }
        }

        #endregion
    }

    //
    // UndoUnGrouping
    //

    public class UndoUnGrouping : UndoGrouping
    {
        /// <summary>
        /// Inherits the group id read in the base constructor, so Undo re-adds whichever group was
        /// outmost on the first host when this entry was created.
        /// </summary>
        public UndoUnGrouping(HMIEditor editor, IEnumerable<ControlHost> hosts)
            : base(editor, hosts)
        {
            _name = Jalvador.SharedLibrary.Properties.Localizable.StrUnGroup;
        }

        #region IUndoAction Members

        /// <summary>
        /// Undoing an ungroup re-adds the id, which is exactly the grouping's Redo.
        /// </summary>
        public override void Undo()
        {
            base.Redo();
        }

        public override void Redo()
        {
            base.Undo();
        }

        #endregion
    }

    /// <summary>
    /// Change of ContentHost.VisibleInEditor
    /// </summary>
    internal class UndoVisibleInEditorChanged : IUndoAction, INamed
    {
        private HMIEditor _editor;
        private string _hostName;
        private bool _oldValue;
        private bool _newValue;
        protected string _name;

        public UndoVisibleInEditorChanged(HMIEditor editor, ContentHost host, bool oldValue, bool newValue)
        {
            _editor = editor;
            // Only the name is kept; the host is found again by name on each call.
            _hostName = host.Name;
            _oldValue = oldValue;
            _newValue = newValue;
            _name = Localizable.StrHideForEditing;
        }

        #region IUndoAction Members

        public virtual void Undo()
        {
            var host = _editor.FindHostByName(_hostName);

            // Because this Undo can be called after a control has been deleted.
            if (host != null && host.Parent != null)
            {
                host.VisibleInEditor = _oldValue;
                _editor.IsPageModified = true;
            }
        }

        public virtual void Redo()
        {
            var host = _editor.FindHostByName(_hostName);
            // Same checks as Undo; nothing is marked modified when the host is missing or has no
            // parent.
            if (host != null && host.Parent != null)
            {
                host.VisibleInEditor = _newValue;
                _editor.IsPageModified = true;
            }
        }

        #endregion

        #region INamed Members

        public virtual string Name
        {
            get { return _name; }
        }

        #endregion
    }

    /// <summary>
    /// Restores a host's full style list; ReApplyStyles runs after each assignment so the content
    /// reflects the restored list.
    /// </summary>
    internal class UndoStylesChanged : UndoControlChangeBase
    {
        private List<Style> _oldValue;
        private List<Style> _newValue;

        public UndoStylesChanged(HMIEditor editor, string hostName, IEnumerable<Style> oldValue, IEnumerable<Style> newValue)
            : base(editor, hostName, Localizable.StrStylesChanged)
        {
            // Each sequence is copied into a new list, so later changes by the caller do not alter
            // the recorded state; a null or empty sequence is stored as null, so the host receives
            // null rather than an empty list.
            _oldValue = (oldValue == null || oldValue.Count() == 0) ? null : new List<Style>(oldValue);
            _newValue = (newValue == null || newValue.Count() == 0) ? null : new List<Style>(newValue);
        }

        protected override void UndoCore(ContentHost host)
        {
            host.Styles = _oldValue;
            host.ReApplyStyles();
        }

        protected override void RedoCore(ContentHost host)
        {
            host.Styles = _newValue;
            host.ReApplyStyles();
        }
    }

    /// <summary>
    /// Follows the same storage rule as UndoStylesChanged but runs no re-apply step after assigning
    /// Variables.
    /// </summary>
    internal class UndoVariablesChanged : UndoControlChangeBase
    {
        private List<UserVariable> _oldValue;
        private List<UserVariable> _newValue;

        public UndoVariablesChanged(HMIEditor editor, string hostName, IEnumerable<UserVariable> oldValue, IEnumerable<UserVariable> newValue)
            : base(editor, hostName, Localizable.StrLocalVariablesChanged)
        {
            _oldValue = (oldValue == null || oldValue.Count() == 0) ? null : new List<UserVariable>(oldValue);
            _newValue = (newValue == null || newValue.Count() == 0) ? null : new List<UserVariable>(newValue);
        }

        protected override void UndoCore(ContentHost host)
        {
            host.Variables = _oldValue;
        }

        protected override void RedoCore(ContentHost host)
        {
            host.Variables = _newValue;
        }
    }

    /// <summary>
    /// Restores one property by TGD value through its value host. The property host is looked up by
    /// name on each call, and the step is skipped when it or its ValueHost is missing.
    /// </summary>
    internal class UndoPropertyValueHostChange : UndoControlChangeBase
    {
        private string _propName;
        private ITGDValueHolder _oldValue;
        private ITGDValueHolder _newValue;

        public UndoPropertyValueHostChange(HMIEditor editor, string hostName, string propName, ITGDValueHolder oldValue, ITGDValueHolder newValue)
            : base(editor, hostName, string.Format(Localizable.StrChanged_0_, propName))
        {
            _propName = propName;
            _oldValue = oldValue;
            _newValue = newValue;
        }

        protected override void UndoCore(ContentHost host)
        {
            var pc = host.GetPropertyHost(_propName);
            if (pc != null && pc.ValueHost != null)
            {
                pc.ValueHost.FromTGDValue(_oldValue, host.Editor);
            }
        }

        protected override void RedoCore(ContentHost host)
        {
            var pc = host.GetPropertyHost(_propName);
            if (pc != null && pc.ValueHost != null)
            {
                pc.ValueHost.FromTGDValue(_newValue, host.Editor);
            }
        }
    }

    /// <summary>
    /// Template for per-host changes: Undo and Redo find the host by name, run the subclass step,
    /// refresh the cached image of a ControlHost and mark the page modified. When no host has that
    /// name, nothing happens at all, and the page is not flagged.
    /// </summary>
    internal abstract class UndoControlChangeBase : IUndoAction, INamed
    {
        private HMIEditor _editor;
        private string _hostName;
        protected string _name;

        protected abstract void UndoCore(ContentHost host);
        protected abstract void RedoCore(ContentHost host);

        public UndoControlChangeBase(HMIEditor editor, string hostName, string name)
        {
            _editor = editor;
            _hostName = hostName;
            _name = name;
        }

        public virtual void Undo()
        {
            var host = _editor.FindHostByName(_hostName);
            if (host != null)
            {
                UndoCore(host);
                if (host is ControlHost)
                {
                    ((ControlHost)host).UpdateCachedImage();
                }
                _editor.IsPageModified = true;
            }
        }

        public virtual void Redo()
        {
            var host = _editor.FindHostByName(_hostName);
            if (host != null)
            {
                RedoCore(host);
                if (host is ControlHost)
                {
                    ((ControlHost)host).UpdateCachedImage();
                }
                _editor.IsPageModified = true;
            }
        }

        public virtual string Name
        {
            get { return _name; }
        }
    }
}

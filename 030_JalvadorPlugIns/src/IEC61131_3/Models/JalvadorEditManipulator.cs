/*
 * Gives the host's item editor contract to a JalvadorEditTypes view. The link is made only in the
 * View setter: it detaches the previous view, stores the new one, and then attaches and loads it
 * when it is a JalvadorEditTypes. Every other member looks the view up through GetView on each
 * call, so a view of any other type acts as if nothing were attached. Queries then return the base
 * values and commands do nothing.
 */
using System.ComponentModel;
using System.Windows;
using Jalvador.PlugIns.IEC61131_3.Views;
using Jalvador.SharedLibrary;

namespace Jalvador.PlugIns.IEC61131_3.Models
{
    /// <summary>
    /// Adapter that routes the host's edit commands to a JalvadorEditTypes view when one is
    /// attached, and falls back to the base no-op editor otherwise.
    /// </summary>
    class JalvadorEditManipulator : NoOpItemEditor
    {
        /// <summary>
        /// Casts with as, so a missing view or a view of another type both give null; callers test
        /// for null and never throw here.
        /// </summary>
        internal JalvadorEditTypes GetView()
        {
            return View as JalvadorEditTypes;
        }

        public override FrameworkElement View
        {
            get { return base.View; }
            set
            {
                // Detach the current view first, so that a view being replaced no longer calls
                // back into this manipulator.
                JalvadorEditTypes edit = GetView();
                if (edit != null)
                {
                    edit.AttachManipulator(null);
                }

                base.View = value;

                // Read again after assignment because base.View may hold something other than
                // value; only a JalvadorEditTypes is attached and loaded.
                edit = GetView();
                if (edit != null)
                {
                    edit.AttachManipulator(this);
                    // Contents are loaded only after AttachManipulator. The view therefore already
                    // knows its manipulator when loading.
                    edit.LoadContents(true);
                }
            }
        }

        /// <summary>
        /// Lets the attached view report a finished save; it passes the notice on through the base
        /// RaiseContentsSaved.
        /// </summary>
        public void OnContentsSaved()
        {
            RaiseContentsSaved();
        }

        public override bool CanCopy
        {
            get
            {
                JalvadorEditTypes edit = GetView();
                if (edit != null)
                    return edit.CanCopy;
                return base.CanCopy;
            }
        }

        public override bool CanCut
        {
            get
            {
                JalvadorEditTypes edit = GetView();
                if (edit != null)
                    return edit.CanCut;
                return base.CanCut;
            }
        }

        public override bool CanPaste
        {
            get
            {
                JalvadorEditTypes edit = GetView();
                if (edit != null)
                    return edit.CanPaste;
                return base.CanPaste;
            }
        }

        public override bool CanRedo
        {
            get
            {
                JalvadorEditTypes edit = GetView();
                if (edit != null)
                    return edit.CanRedo;
                return base.CanRedo;
            }
        }

        public override bool CanUndo
        {
            get
            {
                JalvadorEditTypes edit = GetView();
                if (edit != null)
                    return edit.CanUndo;
                return base.CanUndo;
            }
        }

        /// <summary>
        /// With a view attached, saving is allowed exactly when the view is not read-only. The view
        /// is not asked whether it has changes.
        /// </summary>
        public override bool CanSave
        {
            get
            {
                JalvadorEditTypes edit = GetView();
                if (edit == null)
                    return base.CanSave;
                return !edit.IsReadOnly;
            }
        }

        public override bool IsModified
        {
            get
            {
                JalvadorEditTypes edit = GetView();
                if (edit != null)
                    return edit.IsModified;
                return base.IsModified;
            }
        }

        /// <summary>
        /// Copy, Cut, Paste, Redo and Undo do not call the base class when no view is attached.
        /// They simply do nothing.
        /// </summary>
        public override void Copy()
        {
            JalvadorEditTypes edit = GetView();
            if (edit != null)
                edit.Copy();
        }

        public override void Cut()
        {
            JalvadorEditTypes edit = GetView();
            if (edit != null)
                edit.Cut();
        }

        public override void Paste()
        {
            JalvadorEditTypes edit = GetView();
            if (edit != null)
                edit.Paste();
        }

        public override void Redo()
        {
            JalvadorEditTypes edit = GetView();
            if (edit != null)
                edit.Redo();
        }

        public override void Undo()
        {
            JalvadorEditTypes edit = GetView();
            if (edit != null)
                edit.Undo();
        }

        /// <summary>
        /// The caller's CancelEventArgs goes to the view unchanged, so a Cancel set by the view can
        /// be seen by the caller after the call.
        /// </summary>
        public override void SaveContents(CancelEventArgs e)
        {
            JalvadorEditTypes edit = GetView();
            if (edit != null)
                edit.SaveContents(e);
        }

        /// <summary>
        /// Find requests are ignored when no JalvadorEditTypes view is attached.
        /// </summary>
        public override void QuickFind(IFindReplaceTextParams p)
        {
            JalvadorEditTypes edit = GetView();
            if (edit != null)
                edit.QuickFind(p);
        }
    }
}

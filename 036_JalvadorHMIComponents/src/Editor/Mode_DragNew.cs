/*
 * Runs a drag-to-create session. Start builds a preview bitmap, the daemon, for the dragged
 * component. MovetoPosition centres the daemon under the pointer and snaps it. OnRender draws the
 * daemon with an outline and snap guides. Stop either creates and places the real control or
 * discards everything. A component with a preview image file is shown from that file and is only
 * instantiated at drop time, after its image resources are imported. A component without a preview
 * is instantiated at Start, and its cached image becomes the daemon. Undo collection is switched
 * off during the drag and restored when Stop finishes; one creation action is recorded if
 * collection was on at Start.
 */
namespace Jalvador.HMIComponents.Editor
{
    using System;
    using System.Windows;
    using System.Windows.Media;
    using System.Windows.Media.Imaging;
    using System.Windows.Input;
    using System.Windows.Shapes;
    using System.IO;
    using Jalvador.HMIComponents.Editor.Undo;
    using Drawing = System.Drawing;

    using TGDLib = Jalvador.TGDLib.ComponentDescriptor;
    using OwnResources = Jalvador.HMIComponents.Editor.Resources;

    /// <summary>
    /// Manages creation of controls by dragging a component from the Components Tree (or any other DragDrop) onto the editor surface and dropping it there to create a new control.
    /// </summary>
    internal class Mode_DragNew : ModeAnchor
    {
        public Mode_DragNew(HMIEditor editor)
            : base(editor)
        {
            // Two vertical and two horizontal guideline slots, refilled on every render with the
            // edges of the outline.
            _guidelines = new GuidelineSet(new double[2], new double[2]);
        }

        #region Moving (for dragging & dropping)

        public void MovetoPosition(Drawing.Point localPos)
        {
            // Centres the daemon on the pointer. For example, a 100x40 daemon at pointer (300,200)
            // gets its top-left corner at (250,180) before any snapping.
            _moveDaemonPosition.X = localPos.X - (_moveDaemonSize.Width / 2);
            _moveDaemonPosition.Y = localPos.Y - (_moveDaemonSize.Height / 2);

            // Grid snapping takes priority; object snapping is tried only when the grid is off,
            // and it is passed the land zone found under the pointer.
            if (_editor.UseGrid)
                _editor.SnapToGrid(ref _moveDaemonPosition);
            else if (Mode_Move.GetSnapToObjectEnabled(_editor))
            {
                var ancor = PosSnapper.RectAnchor.SidesAndCenter;
                var side = PosSnapper.Side.Any;
                _snapper.SnapRect(ref _moveDaemonPosition, _moveDaemonSize, ancor, side, GetLandZoneID(localPos, _editor, null));
            }

            UpdateView();
        }
        #endregion Moving (for dragging & dropping)



        private ControlHost _newControl; // The cloned control before it has been dropped (before actually added to the Page host)
        private BitmapSource _moveDaemon; // We show this daemon when dragging a new control from the Toolbox
        /// <summary>
        /// Top-left corner of the daemon in canvas units; it is also the position where the control
        /// is created on drop.
        /// </summary>
        private Drawing.Point _moveDaemonPosition;
        /// <summary>
        /// Size of the daemon, taken either from the preview's pixel size or from the instantiated
        /// control's content bounds.
        /// </summary>
        private Drawing.Size _moveDaemonSize;
        private GuidelineSet _guidelines; // For defining lines so we have sharp borders for the daemon

        private IHMIComponentDescription _componentSource;
        private PosSnapper _snapper;

        #region "Moving" adorner mode

        /// <summary>
        /// Undo-collection state captured at Start and restored when Stop completes.
        /// </summary>
        private bool _wasCollectingUndo;

        /// <summary>
        /// This is kept separate from the base class's private re-entry flag, because this Stop
        /// calls base.Stop from inside its own guarded block.
        /// </summary>
        private bool _inStop = false;

        public IMode Start(IHMIComponentDescription componentSource)
        {
            // Hides the selection during the drag; Stop shows it again if anything is selected.
            _editor.Selection.Visible = false;

            base.Start(null);

            _wasCollectingUndo = _editor.IsCollectingUndo;
            _editor.IsCollectingUndo = false; // While we move, no actual change is happening yet, so no collection.

            InitSnapper();

            // A daemon is only built when none exists, so calling Start during an active session
            // keeps the current daemon.
            if (_moveDaemon == null)
            {
                try
                {
                    // Clears anything left over from an earlier drag before the new source is
                    // stored.
                    DestroyContent();
                    _componentSource = componentSource;

                    if (_componentSource.Preview != null)
                    {
                        // Only absolute file URIs are loaded. Any other preview URI leaves the
                        // daemon null, and Stop then creates nothing.
                        if (_componentSource.Preview.IsFile && _componentSource.Preview.IsAbsoluteUri)
                        {
                            string fPath = _componentSource.Preview.LocalPath;
                            if (File.Exists(fPath))
                            {
                                BitmapImage newSource = new BitmapImage();

                                using (var str = new FileStream(fPath, FileMode.Open, FileAccess.Read))
                                {
                                    newSource.BeginInit();
                                    // OnLoad decodes the whole image during EndInit, so the using
                                    // block can close the stream right afterwards.
                                    newSource.CacheOption = BitmapCacheOption.OnLoad;
                                    newSource.StreamSource = str;
                                    newSource.EndInit();
                                }

                                // An image whose DPI differs from UIElements.DPI by more than 1 is
                                // copied pixel for pixel into a new bitmap stamped with
                                // UIElements.DPI, which keeps its pixel dimensions.
                                if (Math.Abs(newSource.DpiX - UIElements.DPI) > 1
                                 || Math.Abs(newSource.DpiY - UIElements.DPI) > 1)
                                {
                                    WriteableBitmap newSource2
                                        = new WriteableBitmap(newSource.PixelWidth, newSource.PixelHeight, 
                                            UIElements.DPI, UIElements.DPI, newSource.Format, null);
                                    newSource2.Lock();
                                    // The buffer size passed is stride times height, the whole
                                    // back buffer, so the copy fills it exactly.
                                    newSource.CopyPixels(new Int32Rect(0, 0, newSource.PixelWidth, newSource.PixelHeight), 
                                        newSource2.BackBuffer, newSource2.BackBufferStride * newSource2.PixelHeight, 
                                        newSource2.BackBufferStride);
                                    newSource2.AddDirtyRect(new Int32Rect(0, 0, newSource.PixelWidth, newSource.PixelHeight));
                                    newSource2.Unlock();      // Frezzing is possible here, but it can break scaling.

                                    _moveDaemon = newSource2;
                                }
                                else
                                    _moveDaemon = newSource;

                                // The daemon size is in pixels, which matches the rectangle
                                // OnRender draws the image into.
                                _moveDaemonSize.Width = _moveDaemon.PixelWidth;
                                _moveDaemonSize.Height = _moveDaemon.PixelHeight;
                            }
                        }
                    }
                    else
                    {
                        // Without a preview, the control is created now at the origin; Stop later
                        // sets it to the drop position.
                        ControlHost newControl = CreateComponentInstance(_componentSource, new Drawing.Point(0, 0) );
                        if (newControl != null)
                        {
                            _newControl = newControl;
                            _newControl.UpdateCachedImage();
                            _moveDaemon = _newControl.CachedImage.Clone();
                            _moveDaemonSize = _newControl.ContentBounds.Size;
                        }
                    }

                    _editor.IgnoreDragLeaveFor(100);
                }
                catch (Exception)
                {
                    // Any failure while building the daemon cancels the whole mode.
                    Stop(true);
                }

            }

            return this;
        }

        private void InitSnapper()
        {
            // Registers the bounds of every host visible in the editor as a snap target. Each
            // target is keyed by the hash code of the host if it is a container, or otherwise of
            // its parent.
            _snapper = _editor.InitSnapper();
            foreach (var child in _editor.Hosts)
                if (child.GetTreeVisibleInEditor())
                    _snapper.AddRect(_editor.GetBounds(child),
                                     6,
                                     true, false, (child.IsContainer ? child : child.Parent).GetHashCode());
        }
        public override void Stop(bool cancel)
        {
            if (_inStop) return;
            try
            {
                _editor.IsCollectingUndo = false; // May be opened when dealing with container structure

                _inStop = true;
                if (!this.IsEnded)
                {
                    // A control is created only when the drop was not cancelled and a daemon was
                    // built.
                    if (!cancel && _moveDaemon != null)
                    {
                        // No control exists yet only for a preview-file source. Its image
                        // resources are imported first, and the instance is then created at the
                        // drop position.
                        if (_newControl == null)
                        {
                            // we need to do this when the component was dragged by the DataSource (otherwise no resources files are copied)
                            AddControlResources(_componentSource);

                            ControlHost newControl = CreateComponentInstance(_componentSource, _moveDaemonPosition);
                            _newControl = newControl;
                            if (_newControl != null)
                                _newControl.Parent = null;
                        }

                        if (_newControl != null)
                        {
                            // For special components like NumericDisplay: set ContentVisible of the control
                            _newControl.ContentVisible = true;

                            _newControl.Parent = null;
                            // The container is looked up at the daemon's centre, not its corner. A
                            // 100x40 daemon at (250,180) is looked up at (300,200).
                            var container = _editor.GetContainerAt(_moveDaemonPosition.X + _moveDaemonSize.Width / 2,
                                                                   _moveDaemonPosition.Y + _moveDaemonSize.Height / 2,
                                                                   null);


                            // AddControlHost also adds a shared imageresource to the page when necessary
                            HMIEditor.AddControlHost(_newControl, container, true);
                            _editor.SetLocation(_newControl, _moveDaemonPosition);
                            
                            // For special components like NumericDisplay: show control with the actual values
                            _newControl.UpdateCachedImage();
                            // The new control replaces whatever was selected before.
                            _editor.Selection.Replace(_newControl, false);

                            // Undo is recorded only if collection was on at Start; collection is
                            // switched on just for this action, and the finally block restores the
                            // saved state.
                            if (_wasCollectingUndo)
                            {
                                _editor.IsCollectingUndo = true;
                                _editor.AddUndoAction(new UndoCreateControl(_newControl, _editor));
                            }

                            // Cleared so that DestroyContent in the finally block does not dispose
                            // the control that was just placed.
                            _newControl = null;
                        }
                    }
                }
            }
            finally
            {
                // Cleanup and base.Stop run only while the mode is still active; base.Stop removes
                // the adorner and raises Ended.
                if (!IsEnded)
                {
                    DestroyContent();
                    if (!_editor.Selection.IsEmpty)
                        _editor.Selection.Visible = true;

                    base.Stop(cancel);
                }

                _inStop = false;
                // Restores the undo state saved at Start, also after a cancel or an exception.
                _editor.IsCollectingUndo = _wasCollectingUndo;
                // Focus returns to the editor only after a drop that was not cancelled.
                if (!cancel)
                    _editor.Focus();
            }
        }

        /// <summary>
        /// Imports the component's image resources into the resource manager of the page's owner,
        /// reusing any existing image with the same CRC32 content. A new image whose file name is
        /// already taken gets a hex counter prefix starting at A: 'pump.png' becomes 'A-pump.png',
        /// then 'B-pump.png' if that name is also taken. When the stored file name differs from the
        /// original, the descriptor's references to the original name are rewritten.
        /// </summary>
        void AddControlResources(IHMIComponentDescription componentSource)
        {
            if (componentSource.Resources != null && componentSource.Resources.ImageSources != null)
            {
                var resManager = _editor.Page.Owner as HMIComponents.IResourceManager;
                if (resManager != null)
                {
                    foreach (OwnResources.Image image in componentSource.Resources.ImageSources)
                    {
                        var suggestedName = System.IO.Path.GetFileName(image.File);
                        var name = suggestedName;
                        var foundImage = resManager.FindImageByContent(image.Crc32);
                        if (foundImage == null)
                        {
                            uint i = 0x0A;
                            while (resManager.FindImageByName(name) != null)
                                name = String.Format("{0:X}-{1}", i++, suggestedName);
                        }
                        if (foundImage == null)
                        {
                            resManager.ImportImageFile(image.File, name);

                            foundImage = resManager.GetOrCreateImageFor(name);
                        }

                        // This also covers an image reused by content that is stored under another
                        // name.
                        if (foundImage.FileName != suggestedName)
                            ReplaceUsage(componentSource.ComponentDescriptor, _editor.Validator, suggestedName, foundImage.FileName);
                    }
                }
            }
        }

        internal static void ReplaceUsage(object componentDescriptor, Jalvador.TGDLib.IValidatorContext validator, string oldString, string newString)
        {
            // Only ComponentDescriptor objects are rewritten; any other object is left unchanged.
            TGDLib desc = componentDescriptor as TGDLib;
            if (desc != null)
                desc.ReplaceUsage(validator, oldString, newString);
        }


        protected override void OnRender(DrawingContext dc)
        {
            base.OnRender(dc);

            // The image is drawn at pixel size in canvas units, while the outline is drawn in
            // screen space. The bounds are scaled, the inverse scale is pushed, and guidelines
            // offset by 0.5 keep the one-pixel edges sharp.
            if (_moveDaemon != null)
            {
                dc.DrawImage(_moveDaemon, new Rect((double)_moveDaemonPosition.X,
                                                   (double)_moveDaemonPosition.Y,
                                                   (double)_moveDaemon.PixelWidth,
                                                   (double)_moveDaemon.PixelHeight));

                var bds = new Drawing.Rectangle(_moveDaemonPosition, _moveDaemonSize);
                var daemonRect = _editor.ScaleTransform.TransformBounds(UIElements.ToWPF(bds));


                _guidelines.GuidelinesX[0] = daemonRect.Left + 0.5;
                _guidelines.GuidelinesX[1] = daemonRect.Right + 0.5;
                _guidelines.GuidelinesY[0] = daemonRect.Top + 0.5; 
                _guidelines.GuidelinesY[1] = daemonRect.Bottom + 0.5; 

                dc.PushTransform(_editor.ScaleInvTransform);
                dc.PushGuidelineSet(_guidelines);
                dc.DrawRectangle(null, (Pen)UIElements.PenOutlineComponent.Instance, daemonRect);
                // The two Pops undo the guideline set and then the transform, in reverse order of
                // their pushes.
                dc.Pop();
                dc.Pop();

                // Snap guides are drawn only when object snapping is on.
                if (Mode_Move.GetSnapToObjectEnabled(_editor))
                    _snapper.DoRender(dc, new Drawing.Rectangle(_moveDaemonPosition, _moveDaemonSize));
            }
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);

            // A mouse move with neither the left nor the right button held cancels the mode.
            if (e.LeftButton == MouseButtonState.Released && e.RightButton == MouseButtonState.Released)
                Stop(true);
        }

        /// <summary>
        /// Disposes a control that was created but never dropped, and drops the references to the
        /// daemon and the source.
        /// </summary>
        private void DestroyContent()
        {
            if (_newControl != null)
            {
                _newControl.Dispose();
                _newControl = null;
            }

            if (_moveDaemon != null)
            {
                _moveDaemon = null;
            }

            _componentSource = null;
        }

        #endregion

        /// <summary>
        /// Builds a host in one of two ways. From a ComponentDescriptor, it creates the whole host
        /// tree and rewrites references wherever the editor assigned new names. Otherwise it
        /// creates the host from assembly and type names, gives it a generated name and sets the
        /// given location.
        /// </summary>
        private ControlHost CreateComponentInstance(IHMIComponentDescription descriptor, Drawing.Point point)
        {
            ControlHost newControl = null;
            var desc = descriptor.ComponentDescriptor as Jalvador.TGDLib.ComponentDescriptor;
            if (desc != null)   // Create a whole structure of ControlHosts
            {
                // Don't pull up children to Page
                var ctrls = _editor.CreateAndInitControlHosts(new TGDLib[] { desc }, false, false);
                if (ctrls.Count > 0)
                {
                    newControl = ctrls[0].Item2; // Returned top host
                    // Wherever a host's assigned name differs from its descriptor's name,
                    // references to the old name are rewritten throughout the new tree.
                    foreach (var pair in ctrls)
                        if (pair.Item1.Name != pair.Item2.ContentName)
                            Jalvador.TGDLib.Utilities.ApplyNameChangeWalker(newControl, pair.Item1.Name, pair.Item2.ContentName);
                    _editor.PageHost.ResolveGroups(new ControlHost[] { newControl });
                }
            }
            else
            {
                newControl = _editor.CreateControlHost(descriptor.ComponentAssemblyName, descriptor.ComponentTypeName, descriptor.ComponentName);
                if (newControl != null)
                {
                    string name = descriptor.ComponentName;

                    // Special: ITextBlockContent components can have empty text and will show '###' - so for those we set the text to the componentname
                    if (newControl.ContentHasText && string.IsNullOrEmpty(newControl.ContentText))
                    {
                        var typeName = newControl.Content.GetType().Name;
                        // DateTimePicker and TVBEditor keep their empty text; any other text
                        // component gets the component name as its text.
                        switch (typeName)
                        {
                            // don't set default text for 
                            case "DateTimePicker":
                            case "TVBEditor":
                                break;
                            default:
                                newControl.ContentText = name;
                                break;
                        }
                    }

                    // The text keeps the plain component name, while the control's name comes from
                    // GenerateNextControlName.
                    newControl.ContentName = _editor.GenerateNextControlName(name);
                    var bounds = newControl.ContentBounds;
                    // Only the location changes; the size stays at the component's default bounds.
                    bounds.Location = point;
                    newControl.ContentBounds = bounds;
                }
            }
            // ChildIndex is set to 0 on every host this method returns.
            if (newControl != null)
                newControl.ChildIndex = 0;
            return newControl;
        }
    }
}

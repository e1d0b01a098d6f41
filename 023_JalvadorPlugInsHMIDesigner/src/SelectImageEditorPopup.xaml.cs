/*
 * Runs a popup for picking the image of one HMI property from the images already in the design, or
 * for importing new files through a file browser or the image library. Images are shown as
 * HMIImageHost entries in _imagesInDesign; imported files join that list as pending hosts with no
 * loaded image, and none are added to the design until ApplyAndClose. On apply, pending files are
 * added to the design in one batch, the chosen host is matched to its design image, and the
 * property value is written only if it differs from the image it held on opening. Closing also
 * saves the detailed-view choice to the user settings when it has changed.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using Jalvador.HMIComponents;
using Jalvador.SharedLibrary;
using static Jalvador.TGDLib.SearchPath;
using System.Windows.Ink;
using System.IO;
using System.Windows.Interop;
using Forms = System.Windows.Forms;
using System.Windows.Controls.Primitives;

namespace Jalvador.PlugIns.HMIDesigner
{
    /// <summary>
    /// Interaction logic for SelectImageEditorPopup.xaml
    /// </summary>
    public partial class SelectImageEditorPopup : EditorPopup
    {
        IHmiPropertyItemDescriptor _pd;
        /// <summary>
        /// Image assigned to the property when the popup opened; ApplyAndClose compares the final
        /// choice against it so that an unchanged choice does not write the property again.
        /// </summary>
        HMIImage _originalImage;
        /// <summary>
        /// Counts every file passed to AddImageFiles, duplicates included; ApplyAndClose only
        /// checks it for being above zero to decide whether pending files must be added to the
        /// design.
        /// </summary>
        int _newImagesAdded;
        HMIImageHost _selectedImage;
        bool _detailedView;
        /// <summary>
        /// Holds hosts for the design's images plus pending imports, which have a null Image until
        /// they are added to the design.
        /// </summary>
        ObservableCollection<HMIImageHost> _imagesInDesign;
        public override string HelpKeyword { get { return "HMI/HMI_Content_Layout"; } }
        public override System.Windows.IInputElement FocusTarget
        {
            // Returns whatever element holds logical focus inside this popup's focus scope.
            get { return System.Windows.Input.FocusManager.GetFocusedElement(this); }
        }

        public HMIImageHost SelectedImage
        {
            get { return _selectedImage; }
            set
            {
                if (_selectedImage != value)
                {
                    _selectedImage = value;
                    NotifyPropertyChanged("SelectedImage");
                    // Any change marks the popup modified, including the selection made in the
                    // constructor when the current image is found.
                    IsModified = true;
                }
            }
        }

        public bool DetailedView
        {
            get { return _detailedView; }
            set
            {
                if (_detailedView != value)
                {
                    _detailedView = value;
                    NotifyPropertyChanged("DetailedView");
                }
            }
        }

        public IEnumerable<HMIImageHost> ImagesInDesign
        {
            get
            {
                // Built lazily on first read; if there is no descriptor or no image list, the
                // field stays null, null is returned, and the next read tries again.
                if (_imagesInDesign == null)
                {
                    IEnumerable<HMIImage> images = _pd?.RootItem.Images;
                    if (images != null)
                    {
                        _imagesInDesign = new ObservableCollection<HMIImageHost>();
                        foreach (var item in images)
                            _imagesInDesign.Add(new HMIImageHost(item, _pd.RootItem.GetImageFullPathName(item.FileName)));
                    }
                }
                return _imagesInDesign;
            }
        }

        /// <param name="pd">Target property for the image</param>
        public SelectImageEditorPopup(IHmiPropertyItemDescriptor pd)
        {
            _pd = pd;
            DataContext = pd;
            SetDefaultLockedState(false, true);
            // Read before InitializeComponent so the first layout already uses the saved view
            // mode.
            DetailedView = Properties.Settings.Default.ImagePickerDetailedView;
            InitializeComponent();
            if (pd != null)
            {
                var root = pd.RootItem;
                if (root != null)
                {
                    // Currently-assigned image
                    var img = pd.Value as System.Drawing.Bitmap;
                    var path = img?.Tag as string;
                    // Matches the bitmap's Tag, read as a file name, against the hosts; a value
                    // that is not a Bitmap, or one with no Tag, leaves the selection at null.
                    SelectedImage = _imagesInDesign.FirstOrDefault(x => x.FileName == path);
                    _originalImage = SelectedImage?.Image;

                    // Preload the images that have no thumbnail yet
                    foreach (var item in root.Images)
                    {
                        if (item.ThumbnailImage == null)
                        {
                            try
                            {
                                // Reading LoadedImage forces the image to load; a file that fails
                                // to load is ignored so that one bad image does not keep the popup
                                // from opening.
                                var dummy = item.LoadedImage;
                            }
                            catch (Exception )
                            {                                
                            }
                        }
                    }

                    // A double-click on an entry applies the selection and closes, just like
                    // Enter.
                    __imageSelector.ItemDoubleClick += new EventHandler(OnItem_DoubleClick);
                    __imageSelector.ScrollIntoView(SelectedImage);
                }
            }
        }
        
        private void OnItem_DoubleClick(object sender, EventArgs e)
        {
            ApplyAndClose();
        }

        #region EditorPopup overrides

        // Standard enter processing - don't want behaviour the TextBox standard behaviour
        protected override void OnEnterPressed(System.Windows.Input.KeyEventArgs e)
        {
            if (SuspendEnterEscapeOrCancel)
                return;
            // Set before ApplyAndClose, so the close path can tell it was started by the keyboard.
            _isClosedByKey = true;
            ApplyAndClose();
            e.Handled = true;
        }

        protected override void OnEscapeOrCancelPressed(KeyEventArgs e)
        {
            if(IsModified)
            {
                // Handle by OnClosingOrCanceling
                return;
            }
            // default behaviour
            base.OnEscapeOrCancelPressed(e);
        }
        
        public override void ApplyAndClose()
        {
            HMIImageHost selected = __imageSelector?.SelectedImage;
            List<HMIImage> newImages = null;
            // Pending hosts exist only when files were imported, so with no imports the design is
            // not touched at all.
            if(_newImagesAdded > 0)
            {
                List<string> filesToAdd = new List<string>();
                string alteredFileFolder = null;
                foreach (var img in _imagesInDesign)
                {
                    // A null Image marks a host that was imported in this session but is not yet
                    // part of the design.
                    if (img.Image == null)
                    {
                        if (img.IsRenamed)
                        {
                            if (alteredFileFolder == null)
                            {
                                // A renamed file is copied under its new name into a fresh temp
                                // folder so the design imports it under that name; the folder is
                                // wiped first to drop leftovers and deleted after the import.
                                alteredFileFolder = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "HMIImageImport");
                                if (Directory.Exists(alteredFileFolder))
                                    Directory.Delete(alteredFileFolder, true);
                                Directory.CreateDirectory(alteredFileFolder);
                            }
                            var tempFile = System.IO.Path.Combine(alteredFileFolder, img.FileName);
                            File.Copy(img.FilePath, tempFile, true);
                            filesToAdd.Add(tempFile);
                        }
                        else
                        {
                            filesToAdd.Add(img.FilePath);
                        }
                    }
                }
                // All pending files are added in one call; the images it returns are used below to
                // resolve a selection that points at a pending host.
                newImages = _pd.Editor.Design.AddImages(filesToAdd.ToArray());

                if (alteredFileFolder != null)
                    Directory.Delete(alteredFileFolder, true);
            }
        
            var selection = selected?.Image;
            if(selection == null && selected != null)
            {
                // A pending host has no Image, so its design image is found by file name among the
                // new images; for a renamed file that is the new name, such as "00_logo.png".
                selection = newImages.FirstOrDefault(x => x.FileName == selected.FileName);
            }
            if (_originalImage != selection)
            {
                // Writes the loaded bitmap of the chosen image, or null when nothing is selected.
                _pd.Value = selection?.LoadedImage;
            }

            ForceClose(false);
        }

        public override void ForceClose(bool byKey)
        {
            base.ForceClose(byKey);
            // The setting is saved and propagated across domains only if the view mode was changed
            // during this session.
            if (Properties.Settings.Default.ImagePickerDetailedView != DetailedView)
            {
                Properties.Settings.Default.ImagePickerDetailedView = DetailedView;
                Properties.Settings.Default.Save();
                MPSingletons.App.PropagateSettingsChangesCrossDomains<Properties.Settings>();
            }
        }

        #endregion

        private void OnBrowse_Clicked(object sender, RoutedEventArgs e)
        {
            // Deferred through the dispatcher, so the file dialog opens after the click has been
            // fully processed.
            Dispatcher.BeginInvoke(new Action(() =>
            {
                Locked = true;
                string[] filepaths = RootItem.BrowseForImages(true, Window.GetWindow(sender as UIElement));
                AddImageFiles(_pd, filepaths);
            }));
        }

        private void AddImageFiles(IHmiPropertyItemDescriptor pd, string[] imageFiles)
        {
            HMIImageHost firstAdded = null;
            // A null array, for example from a cancelled dialog, skips the import and only scrolls
            // to the current selection.
            if (imageFiles != null)
            {
                // The previous lock state is restored in the finally block, so a failed import
                // cannot leave the popup locked.
                bool wasLocked = Locked;
                try
                {
                    Locked = true;

                    StringBuilder sb = new StringBuilder();
                    int duplicates = 0;
                    // Find new files that don't already exist in the design - an image will be deleted from the design on 
                    // close is not used, so if another image is imported before it's assigned, we might try to import something
                    // which already exists (e.g. if you open a very long list of images which all have unique names).
                    // Also if someone imports an individual differently-named file which is identical to a build-in file
                    foreach (var imagePath in imageFiles)
                    {
                        try
                        {
                            HMIImageHost existing = null;
                            string mustBeRenamed = null;
                            string onlyNamePart = System.IO.Path.GetFileName(imagePath);
                            // The checksum is compared with every host so that identical content
                            // under a different name or path is caught.
                            long Crc32 = ImageTools.GetFileCrc32(imagePath);

                            // The loop stops at the first host that matches by path, by checksum
                            // or by name, in that order within each host; a path or checksum match
                            // reuses that host and adds nothing.
                            foreach (var image in _imagesInDesign)
                            {
                                if (string.Compare(image.FilePath, imagePath, true) == 0)
                                {
                                    sb.AppendLine(System.IO.Path.GetFileName(imagePath) + " : " + Properties.Localizable.StrSameItemAlreadyExists);
                                    existing = image;
                                    ++duplicates;
                                    break;
                                }
                                if (image.Crc32 == Crc32)
                                {
                                    sb.AppendLine(System.IO.Path.GetFileName(imagePath) + " : " + Properties.Localizable.StrSameContentAlreadyExists + string.Format(" ({0})", image.FileName));
                                    existing = image;
                                    ++duplicates;
                                    break;
                                }
                                if (string.Compare(onlyNamePart, image.FileName, true) == 0)
                                {
                                    // A name-only match keeps the file but gives it a free
                                    // prefixed name; it counts toward duplicates but adds no line
                                    // to the details text, so if only renames happened, no message
                                    // is shown.
                                    mustBeRenamed = FindNextSuitableFileName(onlyNamePart);
                                    ++duplicates;
                                    break;
                                }
                            }
                            if (existing == null)
                            {
                                // The new host has no image yet; it is added to the design only in
                                // ApplyAndClose.
                                existing = new HMIImageHost(null, imagePath);
                                if (mustBeRenamed != null)
                                {
                                    existing.FileName = mustBeRenamed;
                                }
                                _imagesInDesign.Add(existing);

                                IsModified = true;
                            }
                            // Select the first of the added images
                            if (firstAdded == null)
                                firstAdded = existing;
                        }
                        catch (Exception err)
                        {
                            // A file that fails, for example while reading its checksum, is
                            // reported on its own and the loop goes on with the next file.
                            MPMessageBox.Show(MPMessageBox.Outlook.Warning, this, Properties.Localizable.StrImageLoadFailed, string.Format(err.Message), Pelrorix.Windows.Controls.TaskDialogButton.OK);
                        }
                    }

                    if (sb.Length > 0)
                    {
                        MPMessageBox.Show(MPMessageBox.Outlook.Info, this,
                            Properties.Localizable.StrCollisionsAndDuplicates,
                            string.Format(Properties.Localizable.Str_0_ImagesWhichHaveDuplicatesOrNameCollisionWereResolved_SeeTheDetails_, duplicates),
                            new TextBox { Text = sb.ToString(), IsReadOnly = true, Padding = new Thickness(4) });
                        Focus();
                    }
                    // Adds the number of files passed in, not the number of hosts created.
                    _newImagesAdded += imageFiles.Length;
                }
                finally
                {
                    Locked = wasLocked;
                }
            }
            // Keeps the current selection when nothing was added, e.g. after a cancelled dialog.
            if (firstAdded != null)
                SelectedImage = firstAdded;
            __imageSelector.ScrollIntoView(SelectedImage);
        }

        /// <summary>
        /// Create a unique file name
        /// </summary>
        string FindNextSuitableFileName(string fileNameOnly)
        {
            // Tries "00_name", "01_name" and so on until a name is unused; for "logo.png" with
            // "00_logo.png" already taken, the result is "01_logo.png". The format pads to two
            // digits only, so 100 gives "100_logo.png".
            int uniqueNumber = 0;
            string newFileName = null;
            do
            {
                newFileName = string.Format("{0:D2}_{1}", uniqueNumber++, fileNameOnly);
            }
            while (ImagesInDesign.Any(x => x.FileName == newFileName));
            return newFileName;
        }

        private void OnLibrary_Clicked(object sender, RoutedEventArgs e)
        {
            Dispatcher.BeginInvoke(new Action(() =>
            {
                // AddImageFiles is passed as the callback, so files chosen in the library popup go
                // through the same duplicate and rename checks as browsed files; the library popup
                // may pass a null array when nothing was selected.
                PageEditor.OpenImageLibraryBrowserPopup(_pd, sender as UIElement, PlacementMode.Center, new Action<IHmiPropertyItemDescriptor, string[]>(AddImageFiles), null, false, false);
            }));
        }
    }
}

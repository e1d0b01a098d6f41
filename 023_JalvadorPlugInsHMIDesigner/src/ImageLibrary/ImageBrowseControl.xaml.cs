/*
 * Lets the user pick image variants from a library, either one at a time or several at once.
 * Clicks on variant tiles and changes of SelectedImage both end in SelectedItemVariants, whose
 * entries also carry IsPicked = true. In single mode SetSinglePicked replaces the whole set, while
 * in multiple mode each click toggles one entry. After each click or SetSinglePicked call,
 * HasSelection is recomputed and SelectionChanged is raised. The last size clicked in single mode
 * is kept in a static field, so every instance of the control steers its next automatic choice
 * toward that size.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using Jalvador.BaseLib;
using Jalvador.SharedLibrary;
using System.Collections.ObjectModel;
using System.Windows.Threading;

namespace Jalvador.PlugIns.HMIDesigner.ImageLibrary
{
    /// <summary>
    /// Turns an ImageItem into the sequence of images to show for it. When the item has variants
    /// that sequence is Variants; otherwise it is a one-element array holding the item itself, so a
    /// template always gets a list. Any other value gives null. The conversion is one-way, since
    /// ConvertBack leaves the source untouched.
    /// </summary>
    internal class ImageVariantsConverter : IValueConverter
    {
        #region IValueConverter Members

        /// <summary>
        /// Convert keeps no state, so this one shared object can serve every binding.
        /// </summary>
        public static readonly ImageVariantsConverter Instance = new ImageVariantsConverter();

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            ImageItem item = value as ImageItem;

            if (item != null)
            {
                if (item.HasVariants)
                {
                    return item.Variants;
                }
                else
                {
                    return new ImageVariant[] { item };
                }
            }

            return null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return Binding.DoNothing;
        }

        #endregion
    }

    public partial class  ImageBrowseControl : UserControl
    {
        static readonly Type MyType = typeof(ImageBrowseControl);
        /// <summary>
        /// Only assigned from outside, for example by the select window; none of the control's own
        /// methods read it.
        /// </summary>
        public static readonly DependencyProperty AllItemsProperty = DependencyProperty.Register("AllItems", typeof(IList<ImageItem>), MyType, new PropertyMetadata());

        public IList<ImageItem> AllItems
        {
            get { return (IList<ImageItem>)GetValue(AllItemsProperty); }
            set { SetValue(AllItemsProperty, value); }
        }

        #region public bool HasSelection { get; private set; }

        /// <summary>
        /// Gets a value indicating whether this instance has selected item(s).
        /// </summary>
        /// <value>
        /// 	<c>true</c> if this instance has selected item(s); otherwise, <c>false</c>.
        /// </value>
        /// <remarks>this is a DependencyProperty</remarks>
        public bool HasSelection
        {
            get { return (bool)GetValue(HasSelectionProperty); }
            set { SetValue(HasSelectionProperty, value); }
        }
        /// <summary>
        /// Starts false and is kept equal to SelectedItemVariants.Count &gt; 0 by
        /// UpdateHasSelection.
        /// </summary>
        public static readonly DependencyProperty HasSelectionProperty = DependencyProperty.Register("HasSelection", typeof(bool), MyType, new PropertyMetadata(BoxedBool.False));
        #endregion

        #region protected ImageItem SelectedImage {get;set;}
        /// <summary>
        /// Gets the currently selected Image
        /// </summary>
        protected ImageItem SelectedImage
        {
            get { return (ImageItem)GetValue(SelectedImageProperty); }
            set { SetValue(SelectedImageProperty, value); }
        }

        /// <summary>
        /// Setting this in single mode runs SelectedImage_Changed, which turns the item into a
        /// single picked variant.
        /// </summary>
        protected static readonly DependencyProperty SelectedImageProperty = DependencyProperty.Register("SelectedImage", typeof(ImageItem), MyType, new PropertyMetadata(null, SelectedImage_Changed));

        /// <summary>
        /// Pixel size of the variant last clicked in single mode. Because it is static, it is
        /// shared by all instances and lasts between dialogs. Its start value 0x0 is not
        /// Size.IsEmpty, which is true only for Size.Empty, so even the first selection goes
        /// through the size matching below.
        /// </summary>
        private static System.Windows.Size s_lastSelectedSize = new Size(0, 0);

        /// <summary>
        /// Chooses the variant closest to s_lastSelectedSize: the exact size first, then the same
        /// height, then the same width, then the first variant. Example: with a last size of 32x32
        /// and variants 16x16, 32x24 and 48x48, the width match gives 32x24. In multiple mode, or
        /// when the new value is null, the selection is left unchanged.
        /// </summary>
        private static void SelectedImage_Changed(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ImageBrowseControl @this = (ImageBrowseControl)d;
            ImageItem newItem = e.NewValue as ImageItem;

            if (newItem != null && !@this.AllowMultipleSelection)
            {
                ImageVariant v = null;

                if (newItem.HasVariants)
                {
                    if (s_lastSelectedSize.IsEmpty)
                    {
                        // First() cannot throw here, because HasVariants guarantees at least one
                        // entry.
                        v = newItem.Variants.First();
                    }
                    else
                    {
                        v = newItem.Variants.FirstOrDefault(x => x.PixelSize == s_lastSelectedSize);    // Always prefer same size

                        // We didn't find  the same or similar size: so try for Similar height
                        if (v == null)
                        {
                            v = newItem.Variants.FirstOrDefault(x => x.PixelSize.Height == s_lastSelectedSize.Height);

                            // We didn't find a same or similar size or height: so try to find a width which is similar
                            if (v == null)
                            {
                                v = newItem.Variants.FirstOrDefault(x => x.PixelSize.Width == s_lastSelectedSize.Width);

                                // We didn't find a new item, so use the first
                                if (v == null)
                                {
                                    v = newItem.Variants.First();
                                }
                            }
                        }
                    }
                }
                else
                {
                    // An item without variants is itself the only choice.
                    v = newItem;
                }

                // v is never null here, because every branch ends with First() or with the item
                // itself.
                @this.SetSinglePicked(v);
            }
        }

        #endregion

        public static readonly DependencyProperty AllowMultipleSelectionProperty = DependencyProperty.Register("AllowMultipleSelection", typeof(bool), MyType, new PropertyMetadata(BoxedBool.False, OnAllowMultiplePick_Changed));

        public bool AllowMultipleSelection
        {
            get { return (bool)GetValue(AllowMultipleSelectionProperty); }
            set { SetValue(AllowMultipleSelectionProperty, value); }
        }

        /// <summary>
        /// Switching to single selection unpicks and removes entries from the front until only the
        /// last one is left; for example, [a, b, c] becomes [c]. Switching multiple selection on
        /// keeps the current selection as it is.
        /// </summary>
        private static void OnAllowMultiplePick_Changed(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ImageBrowseControl @this = (ImageBrowseControl)d;

            if (!(bool)e.NewValue)
            {
                // Reduce all itmes to only one selected item

                while (@this.SelectedItemVariants.Count > 1)
                {
                    @this.SelectedItemVariants[0].IsPicked = false;
                    @this.SelectedItemVariants.RemoveAt(0);
                }
            }
        }

        /// <summary>
        /// Raised after each change made by a click or by SetSinglePicked; handlers read the result
        /// from SelectedItemVariants.
        /// </summary>
        public event EventHandler SelectionChanged;

        private void RaiseSelectionChanged()
        {
            if (SelectionChanged != null)
            {
                SelectionChanged(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Picked variants in the order they were picked, each with IsPicked set. The collection is
        /// never replaced, so bindings to it stay valid.
        /// </summary>
        public ObservableCollection<ImageVariant> SelectedItemVariants { get; } = new ObservableCollection<ImageVariant>();

        public ImageBrowseControl()
        {
            InitializeComponent();

            UIExtensions.FindVisualChildByType<ItemsPresenter>(__lvVariants, true);
        }

        /// <summary>
        /// Picks or unpicks an image
        /// </summary>
        private void OnImageVariant_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            var v = UIExtensions.GetDataContext<ImageVariant>(sender);
            if (v != null)
            {
                if (AllowMultipleSelection)
                {
                    v.IsPicked = !v.IsPicked;

                    if (!v.IsPicked)
                    {
                        SelectedItemVariants.Remove(v);
                    }
                    else
                    {
                        SelectedItemVariants.Add(v);
                        __lvPicked.ScrollIntoView(v);
                    }

                    UpdateHasSelection();
                    RaiseSelectionChanged();
                }
                else
                {
                    s_lastSelectedSize = v.PixelSize;
                    SetSinglePicked(v);
                }
            }
        }

        /// <summary>
        /// Replaces the selection with data alone. Old entries are unpicked before Clear, because
        /// after Clear they can no longer be reached through the list. data must not be null.
        /// </summary>
        private void SetSinglePicked(ImageVariant data)
        {
            foreach (var v in SelectedItemVariants)
            {
                v.IsPicked = false;
            }

            SelectedItemVariants.Clear();

            data.IsPicked = true;
            SelectedItemVariants.Add(data);
            UpdateHasSelection();
            RaiseSelectionChanged();
        }

        private void UpdateHasSelection()
        {
            HasSelection = SelectedItemVariants.Count > 0;
        }
    }
}

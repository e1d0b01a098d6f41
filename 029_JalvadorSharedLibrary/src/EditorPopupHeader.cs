using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using Jalvador.SharedLibrary.Properties;

namespace Jalvador.SharedLibrary
{
    /// <summary>
    /// Represents the continuos control header. Used for popup editing.
    /// </summary>
    [TemplatePart(Name = "PART_ButtonApply", Type = typeof(Button))]
    [TemplatePart(Name = "PART_ButtonCancel", Type = typeof(Button))]
    public class EditorPopupHeader : Control, IDefaultFocusProvider
    {
        /// <summary>
        /// Key of the icon resource for the header; it is only stored here for the template to use.
        /// </summary>
        public static readonly DependencyProperty IconKeyProperty = DependencyProperty.Register("IconKey", typeof(ResourceKey), typeof(EditorPopupHeader), new PropertyMetadata(null));

        /// <summary>
        /// Template parts are kept so their handlers can be detached when the template is applied
        /// again.
        /// </summary>
        private Button _btnApply;
        private Button _btnCancel;
        private Thumb _dragThumb;

        /// <summary>
        /// Gets or sets the key that identify a resource from a ResourceDictionary in the application.
        /// </summary>
        public ResourceKey IconKey
        {
            get => (ResourceKey)GetValue(IconKeyProperty);
            set => SetValue(IconKeyProperty, value);
        }

        /// <summary>
        /// Identifies the Title dependency property.
        /// </summary>
        public static readonly DependencyProperty TitleProperty = DependencyProperty.Register("Title", typeof(object), typeof(EditorPopupHeader), new PropertyMetadata(null, OnTitleChanged));

        /// <summary>
        /// Identifies the ShowModifiedInTitle dependency property.
        /// </summary>
        public static readonly DependencyProperty ShowModifiedInTitleProperty = DependencyProperty.Register("ShowModifiedInTitle", typeof(bool), typeof(EditorPopupHeader), new PropertyMetadata(defaultValue: true, OnTitleChanged));

        /// <summary>
        /// Identifies the TitleText dependency property.
        /// </summary>
        public static readonly DependencyProperty TitleTextProperty = DependencyProperty.Register("TitleText", typeof(string), typeof(EditorPopupHeader), new PropertyMetadata(defaultValue: string.Empty));

        /// <summary>
        /// Identifies the ApplyButtonVisibility dependency property.
        /// </summary>
        public static readonly DependencyProperty ApplyButtonVisibilityProperty = DependencyProperty.Register("ApplyButtonVisibility", typeof(Visibility), typeof(EditorPopupHeader), new UIPropertyMetadata(Visibility.Visible));

        /// <summary>
        /// Identifies the CancelButtonVisibility dependency property.
        /// </summary>
        public static readonly DependencyProperty CancelButtonVisibilityProperty = DependencyProperty.Register("CancelButtonVisibility", typeof(Visibility), typeof(EditorPopupHeader), new UIPropertyMetadata(Visibility.Visible));

        /// <summary>
        /// Identifies the ApplyButtonToolTip dependency property.
        /// </summary>
        public static readonly DependencyProperty ApplyButtonToolTipProperty = DependencyProperty.Register("ApplyButtonToolTip", typeof(string), typeof(EditorPopupHeader), new UIPropertyMetadata(Localizable.StrClickToApply));

        /// <summary>
        /// Identifies the CancelButtonToolTip dependency property.
        /// </summary>
        public static readonly DependencyProperty CancelButtonToolTipProperty = DependencyProperty.Register("CancelButtonToolTip", typeof(string), typeof(EditorPopupHeader), new UIPropertyMetadata(Localizable.StrDiscardChanges));

        /// <summary>
        /// Identifies the IsModifiedIndicator dependency property.
        /// </summary>
        public static readonly DependencyProperty IsModifiedIndicatorProperty = DependencyProperty.Register("IsModifiedIndicator", typeof(Visibility), typeof(EditorPopupHeader), new UIPropertyMetadata(Visibility.Hidden));

        /// <summary>
        /// Shared by Title and ShowModifiedInTitle, so a change to either one recomputes TitleText
        /// and the modified indicator.
        /// </summary>
        private static void OnTitleChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            if (sender is EditorPopupHeader)
                ((EditorPopupHeader)sender).UpdateTitleText();
        }

        /// <summary>
        /// Gets or sets the title for the section.
        /// </summary>
        public object Title
        {
            get => GetValue(TitleProperty);
            set => SetValue(TitleProperty, value);
        }

        /// <summary>
        /// Gets or sets a value indicating if changes in the underlying information are marked visibly
        /// in the header through the modified indicator.
        /// </summary>
        public bool ShowModifiedInTitle
        {
            get => (bool)GetValue(ShowModifiedInTitleProperty);
            set => SetValue(ShowModifiedInTitleProperty, value);
        }

        /// <summary>
        /// Gets or sets the text to display on the popup header. It's different than Title. 
        /// When ShowModifiedInTitle is true and there are some change in the underlying value... the
        /// modified indicator is shown beside the title.
        /// </summary>
        public string TitleText
        {
            get => (string)GetValue(TitleTextProperty);
            set => SetValue(TitleTextProperty, value);
        }

        /// <summary>
        /// Updates the title header visually based on dependency properties set.
        /// </summary>
        private void UpdateTitleText()
        {
            // The indicator shows only when an owning IPopupEditor is found, it reports
            // IsModified, Title is non-null and ShowModifiedInTitle is true. Before the header
            // sits under an owner, the owner is null and the indicator stays hidden.
            IPopupEditor owner = FindOwnerPopup();
            if (owner != null && owner.IsModified && Title != null && ShowModifiedInTitle)
            {
                // Both branches set the same text; only the indicator differs. A null Title gives
                // an empty TitleText.
                this.TitleText = Title.ToString();
                this.IsModifiedIndicator = Visibility.Visible;
            }
            else
            {
                this.TitleText = Title?.ToString() ?? string.Empty;
                this.IsModifiedIndicator = Visibility.Hidden;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether to display the apply button in the header.
        /// </summary>
        public Visibility ApplyButtonVisibility
        {
            get => (Visibility)GetValue(ApplyButtonVisibilityProperty);
            set => SetValue(ApplyButtonVisibilityProperty, value);
        }

        /// <summary>
        /// Gets or sets a value indicating whether to display the cancel button in the header.
        /// </summary>
        public Visibility CancelButtonVisibility
        {
            get => (Visibility)GetValue(CancelButtonVisibilityProperty);
            set => SetValue(CancelButtonVisibilityProperty, value);
        }

        /// <summary>
        /// Gets or sets a string to display as tooltip for the Apply button in the header.
        /// </summary>
        public string ApplyButtonToolTip
        {
            get => (string)GetValue(ApplyButtonToolTipProperty);
            set => SetValue(ApplyButtonToolTipProperty, value);
        }

        /// <summary>
        /// Gets or sets a string to display for the Cancel button in the header.
        /// </summary>
        public string CancelButtonToolTip
        {
            get => (string)GetValue(CancelButtonToolTipProperty);
            set => SetValue(CancelButtonToolTipProperty, value);
        }

        /// <summary>
        /// Gets or sets a value indicating whether to display or not the modified indicator in the header.
        /// </summary>
        public Visibility IsModifiedIndicator
        {
            get => (Visibility)GetValue(IsModifiedIndicatorProperty);
            set => SetValue(IsModifiedIndicatorProperty, value);
        }

        static EditorPopupHeader()
        {
            // Without this override the theme style for this type is not looked up, so the control
            // would get no template and every part would stay null.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(EditorPopupHeader), new FrameworkPropertyMetadata(typeof(EditorPopupHeader)));
        }

        private void OnOwnerPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                // Only IsModified matters here; other owner property changes are ignored.
                case "IsModified": UpdateTitleText(); break;
            }
        }

        /// <summary>
        /// Called when the template has been applied.
        /// </summary>
        public override void OnApplyTemplate()
        {
            // OnApplyTemplate can run more than once. Handlers are detached from the old parts
            // first so replaced buttons no longer call into this header.
            if (_btnApply != null)
            {
                _btnApply.Click -= OnButtonApplyClick;
                _btnApply.MouseLeave -= OnButtonApplyMouseLeave;
                _btnApply = null;
            }

            if (_btnCancel != null)
            {
                _btnCancel.Click -= OnButtonCancelClick;
                _btnCancel = null;
            }

            if (_dragThumb != null)
            {
                _dragThumb.DragDelta -= OnThumbDragDelta;
                _dragThumb = null;
            }

            base.OnApplyTemplate();

            _btnApply = GetTemplateChild("PART_ButtonApply") as Button;
            if (_btnApply != null)
            {
                _btnApply.Click += OnButtonApplyClick;
                _btnApply.MouseLeave += OnButtonApplyMouseLeave;
            }

            _btnCancel = GetTemplateChild("PART_ButtonCancel") as Button;
            if (_btnCancel != null)
            {
                _btnCancel.Click += OnButtonCancelClick;
            }

            // The drag thumb is optional. Without it, dragging and the mouse-down forwarding do
            // nothing.
            _dragThumb = GetTemplateChild("PART_DragThumb") as Thumb;
            if (_dragThumb != null)
            {
                _dragThumb.DragDelta += OnThumbDragDelta;
            }

            var popup = FindOwnerPopup();
            if (popup != null)
            {
                // The owner gets a zero-offset Move with the flag false, unlike drag moves, which
                // pass true.
                popup.Move(0, 0, false);
                // Remove before add, so applying the template again still leaves a single
                // PropertyChanged subscription.
                popup.PropertyChanged -= OnOwnerPropertyChanged;
                popup.PropertyChanged += OnOwnerPropertyChanged;
                popup.Closed += OnOwnerClosed;
            }
        }

        private void OnOwnerClosed(object sender, EventArgs e)
        {
            // On close the owner gets the same zero-offset Move that it gets when the template is
            // applied.
            if (sender is IPopupEditor owner)
                owner.Move(0, 0, false);
        }

        /// <summary>
        /// A left press anywhere on the header is handed to the thumb, so the whole header starts a
        /// drag and not only the thumb area.
        /// </summary>
        protected override void OnMouseDown(MouseButtonEventArgs e)
        {
            // Force the mouse down to start a thumb dragging.
            if (_dragThumb != null && e.LeftButton == MouseButtonState.Pressed)
                _dragThumb.RaiseEvent(e);

            base.OnMouseDown(e);
        }

        /// <summary>
        /// Allow the drag of the embedded owner editor.
        /// </summary>
        private void OnThumbDragDelta(object sender, DragDeltaEventArgs e)
        {
            // DragDelta carries the change since the previous delta, and it is passed straight to
            // the owner.
            var popup = FindOwnerPopup();
            popup?.Move(e.HorizontalChange, e.VerticalChange, true);
        }

        private void OnButtonApplyMouseLeave(object sender, MouseEventArgs e)
        {
            // The error tooltip anchored to the apply button is dismissed as soon as the pointer
            // leaves that button.
            IPopupEditor owner = FindOwnerPopup();
            owner?.HideErrorTooltip();
        }

        /// <summary>
        /// Try to find a parent of a given type
        /// If no appropriate ancestor is found, the
        /// null reference is returned.
        /// </summary>
        /// <typeparam name="T">The type of the queried parent</typeparam>
        /// <param name="child">A direct or indirect child
        /// of the queried parent.</param>
        /// <returns>The first parent item that matches the submitted
        /// type parameter. If not matching item can be found, a null 
        /// reference is returned.</returns>
        public static T TryFindParent<T>(DependencyObject child) where T : class
        {
            // Returns the nearest ancestor of type T, never the child itself. It returns null once
            // the parent chain ends. Recursion depth equals the tree depth.
            if (GetParentObject(child) is DependencyObject parentObject)
            {
                if (parentObject is T parent)
                    return parent;

                return TryFindParent<T>(parentObject);
            }

            return null;
        }

        /// <summary>
        /// This method is an alternative to WPF's
        /// <see cref="VisualTreeHelper.GetParent"/> method, which also
        /// supports content elements. Do not use this method to 
        /// retrieve the visual parent of a UI element.  
        /// </summary>
        /// <param name="child">Reference child.</param>
        /// <returns>Parent object.</returns>
        public static DependencyObject GetParentObject(DependencyObject child)
        {
            // The logical parent is tried before the visual parent, so the walk follows the
            // logical tree wherever one exists.
            if (child == null)
                return null;

            //handle content elements separately
            if (child is ContentElement contentElement)
            {
                DependencyObject parent = ContentOperations.GetParent(contentElement);
                if (parent != null) return parent;

                // A ContentElement with no parent ends the walk with null. VisualTreeHelper is not
                // reached because it accepts only visuals.
                return contentElement is FrameworkContentElement fce ? fce.Parent : null;
            }

            //also try searching for parent in framework elements
            if (child is FrameworkElement frameworkElement)
            {
                DependencyObject parent = frameworkElement.Parent;
                if (parent != null) return parent;
            }

            //if it's not a ContentElement/FrameworkElement, rely on VisualTreeHelper
            return VisualTreeHelper.GetParent(child);
        }

        /// <summary>
        /// The search starts at the header itself. Every owner call in this class goes through it,
        /// so a header outside an IPopupEditor does nothing.
        /// </summary>
        public IPopupEditor FindOwnerPopup() => TryFindParent<IPopupEditor>(this);

        /// <summary>
        /// Displays some error information in form of a tooltip myPopup in the first children of an IPopupEditor owner.
        /// </summary>
        public void ShowErrorToolTip(object errorToolTipContent)
        {
            IPopupEditor owner = this.FindOwnerPopup();

            // The tooltip is anchored below the apply button. It stays up until hidden explicitly
            // or until the pointer leaves that button.
            owner?.ShowErrorTooltipFor(_btnApply, errorToolTipContent, System.Windows.Controls.Primitives.PlacementMode.Bottom);
        }

        /// <summary>
        /// Hides the error tooltip for the first children of an IPopupEditor owner.
        /// </summary>
        public void HideErrorToolTip()
        {
            IPopupEditor owner = this.FindOwnerPopup();
            owner?.HideErrorTooltip();
        }

        /// <summary>
        /// Called when the apply button is clicked.
        /// </summary>
        private void OnButtonApplyClick(object sender, RoutedEventArgs e)
        {
            IPopupEditor owner = FindOwnerPopup();
            // Applying and closing are left to the owner; the header holds no edit state.
            owner?.ApplyAndClose();
        }

        /// <summary>
        /// Called when the cancel button is clicked.
        /// </summary>
        private void OnButtonCancelClick(object sender, RoutedEventArgs e)
        {
            IPopupEditor owner = FindOwnerPopup();
            owner?.ForceClose(false);
        }

        /// <summary>
        /// Gets the element to focus by default for this editor.
        /// </summary>
        public IInputElement FocusTarget => this._btnApply;
    }
}

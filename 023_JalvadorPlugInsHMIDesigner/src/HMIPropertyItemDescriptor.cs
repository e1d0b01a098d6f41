/*
 * Presents a property of one or more selected HMI controls for editing, passing each host's
 * descriptor to the base. It picks an editor template from the owner type name, the property name
 * and the property type, and wraps every value write in an undo group. The styled state is
 * computed from all hosts at construction and then follows change notifications from the first
 * host only. When any selected content is a Windows Forms control, Top/Left and Width/Height items
 * are also hooked to the control's Location and Size changes through TypeDescriptor. Dispose
 * removes those hooks and the first host's handler. Static helpers open image or color popups to
 * set an initial value.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.ComponentModel;
using Jalvador.HMIComponents.Editor;
using static Jalvador.HMIComponents.Editor.ContentHost;
using Jalvador.TGDLib;
using Jalvador.HMI.Controls;
using System.Drawing;
using Jalvador.HMIComponents;
using Jalvador.SharedLibrary;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace Jalvador.PlugIns.HMIDesigner
{
    /// <summary>
    /// Items are built per selection. The first host stands for the group when deciding styling and
    /// the owner type for templates.
    /// </summary>
    internal class HMIPropertyItemDescriptor : PropertyItemDescriptor, IHmiPropertyItemDescriptor
    {
        IValidatorInEditorContext _validator;

        DataTemplate _dtDisplayNameTemplate;
        DataTemplate _dtBindingEditor;
        DataTemplate _dtStyled;

        PropertyHost[] _propHosts;
        PropertyHost _firstPropertyHost;
        bool _isStyled;
        /// <summary>
        /// Each descriptor/component pair recorded here is passed back to RemoveValueChanged in
        /// Dispose, so every added handler can be removed.
        /// </summary>
        List<KeyValuePair<PropertyDescriptor, object>> _patchedNotifications;

        public PageEditor Editor { get; private set; }
        public HMIPage Page { get { return Editor == null ? null : Editor.Page; } }
        public RootItem RootItem { get { return Editor.Server; } }
        public HMIEditor EditorControl { get { return Editor == null ? null : Editor.EditorControl; } }
        public IValidatorInEditorContext Validator { get { return _validator ?? (Editor != null ? Editor.Validator : null); } }

        public IEnumerable<PropertyHost> PropertyHosts { get { return _propHosts; } }
        IEnumerable<IPropertyHost> IHmiPropertyItemDescriptor.PropertyHosts { get { return _propHosts; } }

        public PropertyHost PropertyHost { get { return _firstPropertyHost; } }
        IPropertyHost IHmiPropertyItemDescriptor.PropertyHost { get { return _firstPropertyHost; } }

        /// <summary>
        /// editor must be non-null, because its EditorControl is read while calling the base. A
        /// non-null propHosts must hold at least one element, because its first one is read.
        /// </summary>
        public HMIPropertyItemDescriptor(object[] instances, PropertyHost[] propHosts, PageEditor editor, IValidatorInEditorContext validator) : base(instances, propHosts == null ? null : propHosts.Select((ph) => ph.Descriptor).ToArray(), editor.EditorControl.PropertyValueService)
        {
            _validator = validator;
            _propHosts = propHosts;

            _firstPropertyHost = propHosts == null ? null : propHosts[0];
            // This is an ordinary event subscription, so the host keeps this descriptor reachable
            // until Dispose removes it.
            if (_firstPropertyHost != null)
                _firstPropertyHost.PropertyChanged += PropertyHost_PropertyChanged;

            Editor = editor;

            _dtDisplayNameTemplate = HMIResourceDictionary.Instance["dtPropertyDisplayName"] as DataTemplate;
            _dtBindingEditor = HMIResourceDictionary.Instance["dtBindingEditor"] as DataTemplate;
            _dtStyled = HMIResourceDictionary.Instance["dtStyled"] as DataTemplate;

            // Like the null checks around it, this line skips a null propHosts.
            if (_propHosts != null && _propHosts.Any(ph => ph.Host.Content is System.Windows.Forms.Control))
                PatchSizeAndLocationNotifications();

            // A bound first host means _propHosts is non-null here. The content name is passed
            // only for a single host, so a multi-selection validates with a null name.
            if (_firstPropertyHost != null && _firstPropertyHost.IsBound)
                AsyncValidationHelper.ScheduleValidation(
                    PropertyHost.Binding,
                    Validator,
                    _propHosts.Length == 1 ? _firstPropertyHost.Host.ContentName : null);
            // The item is styled if any host is styled, and null entries are skipped. For example,
            // with hosts [plain, styled, plain] the loop stops at the second host.
            _isStyled = false;
            if (_propHosts != null)
                for(int i=0;i < _propHosts.Length;i++)
                {
                    var ph = _propHosts[i];
                    if(ph != null && ph.IsStyled) // no need to notifyISStyled changes here since we are just instantiating
                    {
                        _isStyled = true;
                        break;
                    }
                }
        }

        /// <summary>
        /// Each field is nulled after cleanup, so a later call, such as the one from the finalizer,
        /// skips the unhooking.
        /// </summary>
        public override void Dispose()
        {
            if (_firstPropertyHost != null)
            {
                _firstPropertyHost.PropertyChanged -= PropertyHost_PropertyChanged;
                _firstPropertyHost = null;
            }
            if (_patchedNotifications != null)
            {
                foreach (var patchedNotification in _patchedNotifications)
                    patchedNotification.Key.RemoveValueChanged(patchedNotification.Value, base.PropertyChangedHandler);
                _patchedNotifications.Clear();
                _patchedNotifications = null;
            }

            base.Dispose();
        }

        ~HMIPropertyItemDescriptor()
        {
            Dispose();
        }

        /// <summary>
        /// After construction only the first host is watched. The cache and the two notifications
        /// change only when its IsStyled value really differs.
        /// </summary>
        private void PropertyHost_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if(e.PropertyName == "IsStyled" && _isStyled != _firstPropertyHost.IsStyled)
            {
                _isStyled = _firstPropertyHost.IsStyled;
                NotifyPropertyChanged("IsStyled");
                NotifyPropertyChanged("EditorTemplate");
            }
        }

        public static readonly string GridLayoutPropertyName = "GridLayout";
        public override DataTemplate DisplayNameTemplate { get { return _dtDisplayNameTemplate; } }
        /// <summary>
        /// Only the setter is changed. The write is grouped for undo under a label built from
        /// DisplayName.
        /// </summary>
        public override object Value
        {
            get
            {
                return base.Value;
            }
            set
            {
                bool hasUndoGroup = false;
                try
                {
                    hasUndoGroup = EditorControl.OpenUndoGroup(string.Format(Properties.Localizable.StrChanged_0_, DisplayName));
                    base.Value = value;
                }
                finally
                {
                    // The group is closed only if it was opened, and the finally block closes it
                    // even when the base setter throws.
                    if (hasUndoGroup)
                        EditorControl.CloseUndoGroup();
                }
            }
        }

        /// <summary>
        /// The first matching rule wins and null means no special editor. Owner type rules come
        /// first, then type and name rules. For example, RowHeight on TVBDataGrid gives
        /// dtIntEditorWithAuto, Text on TVBListBox gives dtReadOnlyStringEditor, and an Int32
        /// property on a plain control falls through to dtIntEditor. ownerType must not be null,
        /// because its FullName is read.
        /// </summary>
        public static DataTemplate FindEditorTemplate(string propertyName, Type propertyType, Type ownerType)
        {
            if (propertyType == null)
                return null;

            string ownerTypeFullName = ownerType.FullName;

            bool bIsGridControl = false;
            // For these three list-like owners, Columns gets its own editor, and the flag sends
            // sizing and selection integers to the shared editors below.
            if (ownerTypeFullName == "Jalvador.HMI.Controls.TVBDataGrid")
            {
                bIsGridControl = true;
                if (propertyName == "Columns")
                    return HMIResourceDictionary.Instance["dtDataGridColumnsEditor"] as DataTemplate;
            }
            else if (ownerTypeFullName == "Jalvador.HMI.Controls.TVBAlarmList")
            {
                bIsGridControl = true;
                if (propertyName == "Columns")
                    return HMIResourceDictionary.Instance["dtAlarmListColumnsEditor"] as DataTemplate;
            }
            else if (ownerTypeFullName == "Jalvador.HMI.Controls.TVBRecipeList")
            {
                bIsGridControl = true;
                if (propertyName == "Columns")
                    return HMIResourceDictionary.Instance["dtRecipeListColumnsEditor"] as DataTemplate;
            }

            if (bIsGridControl)
            {
                if (propertyName == "RowCount" || propertyName == "RowHeight" || propertyName == "HeaderHeight" || propertyName == "CaptionHeight")
                    return HMIResourceDictionary.Instance["dtIntEditorWithAuto"] as DataTemplate;
                if (propertyName == "SelectedRow" || propertyName == "SelectedColumn")
                    return HMIResourceDictionary.Instance["dtIntEditorWithNone"] as DataTemplate;
            }

            // Column-type owners take ColumnWidth and Id editors here, before any type-based rule.
            if (ownerTypeFullName.IsDataGridColumnType())
            {
                if (propertyName == "ColumnWidth")
                    return HMIResourceDictionary.Instance["dtIntEditorWithAutoAndStar"] as DataTemplate;
                if (propertyName == "Id")
                    return HMIResourceDictionary.Instance["dtEditorDataGridColumnId"] as DataTemplate;
            }

            if (ownerTypeFullName == "Jalvador.HMI.Controls.TVBVKPad" || ownerTypeFullName == "Jalvador.HMI.Controls.TVBVirtKeyBoard")
            {
                if (propertyName == "KeyboardStyle")
                    return HMIResourceDictionary.Instance["dtKeyboardStyleEditor"] as DataTemplate;
            }

            // These type checks run after every owner rule, so a grid's Columns editor takes
            // precedence even if its type would match a check here.
            string propertyTypeFullName = propertyType.FullName;
            if (propertyTypeFullName.IsControlType())
                return HMIResourceDictionary.Instance["dtFormsControlEditor"] as DataTemplate;
            if (propertyTypeFullName.IsImageType())
                return HMIResourceDictionary.Instance["dtFormsImageEditor"] as DataTemplate;
            if (propertyName == "Name")
                return HMIResourceDictionary.Instance["dtControlNameEditor"] as DataTemplate;
            if (propertyName == "Text")
            {
                if (ownerTypeFullName == "Jalvador.HMI.Controls.TVBComboBox" || ownerTypeFullName == "Jalvador.HMI.Controls.TVBListBox")
                    return HMIResourceDictionary.Instance["dtReadOnlyStringEditor"] as DataTemplate;
                return HMIResourceDictionary.Instance["dtControlTextEditor"] as DataTemplate;
            }
            if (propertyName == "ItemsString")
                return HMIResourceDictionary.Instance["dtItemsStringEditor"] as DataTemplate;
            if (propertyTypeFullName == "System.Windows.Forms.AnchorStyles")
                return HMIResourceDictionary.Instance["dtControlAnchorEditor"] as DataTemplate;
            // These types use their full type name as the resource key. Because they are checked
            // before IsEnum, enum types like ContentAlignment and DockStyle get their own template
            // rather than dtEnumEditor.
            if (propertyTypeFullName == "System.Drawing.ContentAlignment")
                return HMIResourceDictionary.Instance[propertyTypeFullName] as DataTemplate;
            if (propertyTypeFullName == "Jalvador.HMI.Controls.ContentLayout")
                return HMIResourceDictionary.Instance[propertyTypeFullName] as DataTemplate;
            if (propertyTypeFullName == "System.Windows.Forms.DockStyle")
                return HMIResourceDictionary.Instance[propertyTypeFullName] as DataTemplate;
            if (propertyType.IsEnum)
                return HMIResourceDictionary.Instance["dtEnumEditor"] as DataTemplate;
            if (propertyTypeFullName == "Jalvador.HMI.Support.Padding")
                return HMIResourceDictionary.Instance["dtJalvadorPaddingEditor"] as DataTemplate;
            if (propertyTypeFullName == "Jalvador.HMI.Support.CellLocation")
                return HMIResourceDictionary.Instance["dtGridLayoutCellLocationEditor"] as DataTemplate;
            if (propertyName == "PreferredLocale" && propertyTypeFullName == "System.String")
                return HMIResourceDictionary.Instance["dtLocaleEditor"] as DataTemplate;
            // Custom style properties are matched before the generic array, Double and Int32
            // editors, which act as the last fallbacks.
            if (Property.IsCustomStyle(propertyName, propertyTypeFullName, false))
                return HMIResourceDictionary.Instance["dtUserStylePicker"] as DataTemplate;
            if (propertyName == "KeyHooks")
                return HMIResourceDictionary.Instance["dtKeyHooksEditor"] as DataTemplate;
            if (propertyName == GridLayoutPropertyName)
                return HMIResourceDictionary.Instance["dtGridLayoutEditor"] as DataTemplate;
            if (propertyType.IsArray)
                return HMIResourceDictionary.Instance["dtSimpleArrayEditor"] as DataTemplate;
            if (propertyType == typeof(Double))
                return HMIResourceDictionary.Instance["dtDoubleEditor"] as DataTemplate;
            if (propertyType == typeof(Int32))
                return HMIResourceDictionary.Instance["dtIntEditor"] as DataTemplate;
            return null;
        }

        /// <summary>
        /// Styling overrides every other rule. Otherwise the runtime type of the first host's
        /// content is the owner, and a null lookup falls back to the base template.
        /// </summary>
        public override DataTemplate EditorTemplate
        {
            get
            {
                DataTemplate dt = null;
                if (_isStyled)
                {
                    dt = _dtStyled;
                }
                else
                {
                    Type ownerType = PropertyHost.Host.Content.GetType();
                    dt = FindEditorTemplate(Name, Type, ownerType);
                }
                return (dt != null) ? dt: base.EditorTemplate;
            }
        }

        public bool IsStyled { get { return _isStyled; } }

        /// <summary>
        /// Each host is wired separately, so editing Width for two selected controls adds two Size
        /// hooks, one per control. Top/Left map to Location, and Width/Height map to Size.
        /// </summary>
        private void PatchSizeAndLocationNotifications()
        {
            if(_propHosts != null)
                for(int i=0;i < _propHosts.Length;i++)
                {
                    var ph = _propHosts[i];
                    var name = ph.Descriptor.Name;
                    if(name == "Top" || name == "Left")
                    {
                        WireUpToPropertyChange(ph.Host.Content, "Location");
                    }
                    if(name == "Width" || name == "Height")
                    {
                        WireUpToPropertyChange(ph.Host.Content, "Size");
                    }
                }
        }

        /// <summary>
        /// Property lookup is case-sensitive. A control without the named property gets no hook and
        /// no record.
        /// </summary>
        private void WireUpToPropertyChange(object ctrl, string propertyName)
        {
            var pd = TypeDescriptor.GetProperties(ctrl).Find(propertyName, false);
            if(pd != null)
            {
                pd.AddValueChanged(ctrl, base.PropertyChangedHandler);
                if (_patchedNotifications == null)
                    _patchedNotifications = new List<KeyValuePair<PropertyDescriptor, object>>();
                _patchedNotifications.Add(new KeyValuePair<PropertyDescriptor, object>(pd, ctrl));
            }
        }

        /// <summary>
        /// One static handler serves every popup, with the target descriptor passed in as state.
        /// The picked media color is converted to a drawing color before it is assigned, and it is
        /// added to the root item's ColorsInUse when there is a root item.
        /// </summary>
        static readonly ColorEditorPopup.ApplySelectedColorHandler OnApplyColor = new ColorEditorPopup.ApplySelectedColorHandler(delegate (ColorEditorPopup sender, System.Windows.Media.Color color, object target)
        {
            IHmiPropertyItemDescriptor pid = (IHmiPropertyItemDescriptor)target;
            pid.Value = ColorTypeConverter.ToDrawingColor(color);
            var ri = pid.RootItem;
            if(ri != null)
                ri.ColorsInUse.Add(color);
        });
        /// <summary>
        /// Image and Bitmap properties open the image picker below the sender. Color properties
        /// open the color popup, starting from the current value or white when the value is null.
        /// Other types do nothing. The sender is used only when it is a UIElement.
        /// </summary>
        public static void SetInitialValueFor(object sender, IHmiPropertyItemDescriptor pid)
        {
            if (pid.Type == typeof(System.Drawing.Image) || pid.Type == typeof(Bitmap))
            {
                PageEditor.OpenSelectImageEditorPopup(pid, sender as UIElement, PlacementMode.Bottom, null, false);
                return;
            }
            else if (pid.Type == typeof(Color))
            {
                var color = (pid.Value == null) ? System.Windows.Media.Colors.White : (System.Windows.Media.Color)ColorTypeConverter.ToMediaColor((Color)pid.Value);
                var ri = pid.RootItem;
                ColorEditorControl.OpenColorSelectPopup(
                    sender as UIElement,
                    color,
                    ri != null ? ri.ColorsInUse : null, OnApplyColor, pid);
            }
        }

        /// <summary>
        /// Exposes the base's HasSingleInstance through the interface.
        /// </summary>
        bool IHmiPropertyItemDescriptor.HasSingleInstance { get { return base.HasSingleInstance; } }
    }
}

/*
 * Fills a popup panel with property and event editors for one or more content hosts selected in a
 * page editor. LoadContentData collects descriptors from the hosts, sorts them by the component's
 * layout order and groups them. A group of several items becomes a button that carries its items
 * as an attached list, and a single item becomes a templated presenter. Clicking a group button or
 * a toolbar button opens a child PropertiesPopup, and _openedChild tracks the one child at a time
 * so that opening another closes the previous one.
 */
using System;
using System.CodeDom.Compiler;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Markup;
using Jalvador.BaseLib;
using Jalvador.HMIComponents.Editor;
using Jalvador.PlugIns.HMIDesigner.Properties;
using Jalvador.SharedLibrary;
using static Jalvador.TGDLib.UILayout;

namespace Jalvador.PlugIns.HMIDesigner
{
    /// <summary>
	/// Interaction logic for PropertiesPopupContent.xaml
	/// </summary>
    public partial class PropertiesPopupContent : UserControl
    {
        private static readonly Type _myType = typeof(PropertiesPopupContent);

        /// <summary>
        /// Defaults to true. LoadContentData shows the toolbar and separator only when this is true
        /// and there are hosts.
        /// </summary>
        public static readonly DependencyProperty ShowToolBarProperty =
            DependencyProperty.Register(nameof(ShowToolBar), typeof(bool), _myType, new PropertyMetadata(BoxedBool.True));

        /// <summary>
        /// Assigned at the end of LoadContentData. The command handlers forward to it, and toolbar
        /// command buttons use it as their CommandTarget.
        /// </summary>
        public static readonly DependencyProperty PageEditorProperty =
            DependencyProperty.Register(nameof(PageEditor), typeof(PageEditor), _myType);

        /// <summary>
        /// Static, so the item template is looked up by the first instance and shared by all later
        /// ones.
        /// </summary>
        private static DataTemplate s_dtPropertyItem;
        /// <summary>
        /// The child popup most recently opened from this panel. It is closed before a new one
        /// replaces it.
        /// </summary>
        private Popup _openedChild;

        public PropertiesPopupContent()
        {
            InitializeComponent();
            // Looked up after InitializeComponent so the control's own resources can resolve the
            // key.
            if (s_dtPropertyItem == null)
                s_dtPropertyItem = FindResource("dtPropertyItem") as DataTemplate;
        }

        public bool ShowToolBar
        {
            get { return (bool)(GetValue(ShowToolBarProperty)); }
            set { SetValue(ShowToolBarProperty, BoxedBool.Box(value)); }
        }

        public PageEditor PageEditor
        {
            get { return (PageEditor)(GetValue(PageEditorProperty)); }
            set { SetValue(PageEditorProperty, value); }
        }

        /// <summary>
        /// Holds the descriptor items behind a group button. ButtonOpenChildPopup_Click reads the
        /// list back to fill the child popup.
        /// </summary>
        public static readonly DependencyProperty ItemCollectionProperty =
            DependencyProperty.RegisterAttached("Order", typeof(List<object>), _myType, null);

        public static void SetItemCollection(UIElement element, List<object> value)
        {
            element.SetValue(ItemCollectionProperty, value);
        }

        public static List<object> GetItemCollection(UIElement element)
        {
            return (List<object>)(element.GetValue(ItemCollectionProperty));
        }

        /// <summary>
        /// Pairs a descriptor with its layout OrderInfo, which is null when the layout has no entry
        /// for the descriptor's name.
        /// </summary>
        private class MenuBuilderItem
        {
            public readonly OrderInfo OrderInfo;

            public readonly object Item;

            public MenuBuilderItem(OrderInfo orderInfo, object item)
            {
                OrderInfo = orderInfo;
                Item = item;
            }
        }

        /// <summary>
        /// Clears and rebuilds the list on every call. With null or empty hosts it only hides the
        /// toolbar and stores the editor.
        /// </summary>
        public void LoadContentData(PageEditor editor, ContentHost[] hosts, IValidatorInEditorContext validator, bool showVariables)
        {
            ValidatorHelper.SetValidator(this, validator);

            __PropertyList.Items.Clear();

            FormsFontEditorControl.SetFontCollectionSource(__PropertyList, RootItem.HmiFontCollectionProviderInstance);

            var haveHosts = hosts != null && hosts.Length > 0;

            if (haveHosts)
            {
                // A name context is set only for a single selection. With several hosts it is
                // cleared to null.
                ValidatorHelper.SetControlNameContext(this, hosts.Length == 1 ? new ContentHostNameProxy(hosts[0]) : null);

                var e = editor.EditorControl;
                var plist =
                    PageEditor.DescriptorsProvider<ContentHost.PropertyHost, IPropertyItemDescriptor>(
                        hosts, host => host.PropertyHosts,
                        (iss, phs) => new HMIPropertyItemDescriptor(iss, phs, editor, validator)
                    );

                var oiList = new List<MenuBuilderItem>();

                // Layout order is looked up by the full type name of the first host's content
                // only, even when several hosts are selected.
                var firstControlType = hosts[0].Content.GetType().FullName;
                ComponentUILayout compLayoutInfo = e.TGTFilter.ParentTGT.UILayout.ComponentOrder.FirstOrDefault(x => x.TypeName == firstControlType);
                // With no layout entry the method returns here. The list stays empty, and the
                // toolbar visibility and PageEditor are not updated.
                if (compLayoutInfo == null)
                    return;
                var orderInfo = compLayoutInfo.PropertyOrder;
                // Descriptors of other types are dropped. Each kept one is matched to OrderInfo by
                // its Name.
                oiList.AddRange(
                    plist.Select(pd => new { pd, hpd = pd as HMIPropertyItemDescriptor }).Where(a => a.hpd != null)
                        .Select(a => new { a, oi = orderInfo.ContainsKey(a.hpd.Name) ? orderInfo[a.hpd.Name] : null })
                        .Select(a => new MenuBuilderItem(a.oi, a.a.hpd))
                );

                var elist =
                    PageEditor.DescriptorsProvider<ContentHost.EventHost, IEventItemDescriptor>(
                        hosts, host => host.EventHosts,
                        (iss, ehs) => new HMIEventItemDescriptor(iss, ehs, editor, validator)
                    );
                // Events use the same orderInfo dictionary as properties, so both share one
                // ordering and grouping namespace.
                oiList.AddRange(
                    elist.Select(ed => new { ed, hed = ed as HMIEventItemDescriptor }).Where(a => a.hed != null)
                        .Select(a => new { a, oi = orderInfo.ContainsKey(a.hed.Name) ? orderInfo[a.hed.Name] : null })
                        .Select(a => new MenuBuilderItem(a.oi, a.a.hed))
                );

                // Items without OrderInfo sort last via int.MaxValue. OrderBy is stable, so ties
                // keep properties before events. An item gets a fresh Guid key, which makes it a
                // group of its own, when it has no OrderInfo, has an empty group, or is an event
                // with actions. For example, A(order 1, group G), B(no info) and C(order 3, group
                // G) yield groups G[A,C] and a Guid group [B], in order of first appearance.
                IEnumerable<IGrouping<string, MenuBuilderItem>> groups = oiList
                    .Select(itemToShow => new { itemToShow, noOrderInfo = itemToShow.OrderInfo == null })
                    .Select(a => new { ta = a, order = a.noOrderInfo ? int.MaxValue : a.itemToShow.OrderInfo.Order })
                    .OrderBy(a => a.order)
                    .Select(a => new { ta = a, hed = a.ta.itemToShow.Item as HMIEventItemDescriptor })
                    .Select(a => new { ta = a, grp1 = a.ta.ta.noOrderInfo || (a.hed != null && a.hed.HasActions) ? null : a.ta.ta.itemToShow.OrderInfo.Group })
                    .Select(a => new { ta = a, grp2 = string.IsNullOrEmpty(a.grp1) ? Guid.NewGuid().ToString() : a.grp1 })
                    .GroupBy(a => a.grp2, a => a.ta.ta.ta.ta.itemToShow);

                // dtIndex is where single items belonging to the last button's group get inserted.
                // currentGroup is that button's key.
                var dtIndex = 0;
                var currentGroup = (string)null;
                foreach (var keyAgg in groups)
                {
                    var rsid = keyAgg.Key;
                    // Items whose layout group is keyHidden are not shown at all.
                    if (rsid == "keyHidden")
                        continue;
                    var itemsAgg = keyAgg.ToList();
                    if (itemsAgg.Count > 1)
                    {
                        // A button resource named after the group key is preferred. Otherwise the
                        // generic keyMore button is used and captioned with the localized string
                        // for the key.
                        var btn = TryFindResource(rsid) as Button;
                        if (btn == null)
                        {
                            btn = TryFindResource("keyMore") as Button;
                            btn.Content = Localizable.ResourceManager.GetString(rsid);
                        }
                        if (btn != null)
                        {
                            __PropertyList.Items.Add(btn);
                            SetItemCollection(
                                btn, itemsAgg.Select<MenuBuilderItem, object>(i => i.Item).ToList()
                            );
                            // dtIndex is not advanced here, so it still points at the button's own
                            // position.
                            currentGroup = rsid;
                        }
                        else
                        {
                            // Without a button, every item of the group is shown inline and the
                            // insertion point moves to the end.
                            foreach (var i in itemsAgg)
                            {
                                var dtp = new ContentPresenter { ContentTemplate = s_dtPropertyItem };
                                dtp.Content = i.Item;
                                __PropertyList.Items.Add(dtp);
                            }
                            dtIndex = __PropertyList.Items.Count;
                        }
                    }
                    else
                    {
                        var first = itemsAgg.FirstOrDefault();
                        if (first == null)
                            continue;
                        var dtp = new ContentPresenter { ContentTemplate = s_dtPropertyItem };
                        dtp.Content = first.Item;
                        // A single item reaches this branch with a group equal to currentGroup
                        // when it is an event with actions. Example: two items are listed (dtIndex
                        // 2) and the button is added at index 2; the event is inserted at 2,
                        // before the button, and dtIndex becomes 3.
                        if (currentGroup != null && first.OrderInfo != null && first.OrderInfo.Group == currentGroup)
                        {
                            __PropertyList.Items.Insert(dtIndex, dtp);
                            dtIndex++;
                        }
                        else
                        {
                            __PropertyList.Items.Add(dtp);
                            dtIndex = __PropertyList.Items.Count;
                        }
                    }
                }

                // The custom-variables button is bound to the first host only and always goes last
                // in the list.
                if (showVariables)
                {
                    if (hosts.Length >= 1)
                    {
                        var btn = TryFindResource("keyCustom") as Button;
                        var firstHost = hosts[0];
                        btn.DataContext = firstHost;
                        __PropertyList.Items.Add(btn);
                    }
                }
            }

            // The toolbar and the separator share one visibility value.
            __Separator.Visibility = __ToolBar.Visibility = ShowToolBar && haveHosts ? Visibility.Visible : Visibility.Collapsed;
            PageEditor = editor;
        }

        /// <summary>
        /// The popup is passed by ref so a caller holding an earlier popup can skip reopening it.
        /// The new popup is written back through the ref.
        /// </summary>
        private void OpenChildPopup(IEnumerable<object> items, ref PropertiesPopup popup, object placementTarget)
        {
            // don't open the popup twice when it was already open when hitting the button         
            if (popup != null && popup.IsOpen) return;

            // close opened child
            if (_openedChild != null && _openedChild.IsOpen)
                _openedChild.IsOpen = false;

            var itemsControl = FindResource("tMoreItems") as ItemsControl;
            itemsControl.ItemsSource = items;

            var newPopup = new PropertiesPopup { Tag = "1" };
            newPopup.SetContent(itemsControl);
            // The logical parent is the Popup hosting this panel, linking the child popup to its
            // parent.
            newPopup.LogicalParent = Parent.TryFindParent<Popup>();
            newPopup.Placement = PlacementMode.Top;
            newPopup.PlacementTarget = placementTarget as UIElement;
            // The later Placement assignment wins, so the child opens to the right of the target.
            newPopup.Placement = PlacementMode.Right;

            _openedChild = newPopup;
            newPopup.IsOpen = true;

            popup = newPopup; // out argument
        }


        /// <summary>
        /// Closes the nearest enclosing PropertiesPopup, if the button sits inside one.
        /// </summary>
        private void PopupToolbarButton_Click(object sender, RoutedEventArgs e)
        {
            var popup = (sender as DependencyObject).TryFindParent<PropertiesPopup>();
            if (popup != null)
                popup.CloseByKey();
        }


        /// <summary>
        /// Opens the command toolbar taken from the button's own toolbar resource above the button.
        /// </summary>
        private void ButtonToolbar_Click(object sender, RoutedEventArgs e)
        {
            var button = sender as FrameworkElement;
            if (button != null)
            {
                // don't open duplicate popups when you click multible times
                if (_openedChild != null && _openedChild.IsOpen && _openedChild.PlacementTarget == button) return;

                var itemsControl = button.FindResource("toolbar") as FrameworkElement;
                if (itemsControl != null)
                {
                    var newPopup = new PropertiesPopup();
                    newPopup.SetContent(itemsControl);

                    var panel = itemsControl as StackPanel;
                    if (panel != null)
                    {
                        // Only direct Button children of a StackPanel are retargeted, so their
                        // commands reach the PageEditor rather than the focused element.
                        foreach (var child in panel.Children)
                        {
                            var commandButton = child as Button;
                            if (commandButton != null)
                                commandButton.CommandTarget = PageEditor;
                        }
                    }

                    newPopup.PlacementTarget = button;
                    newPopup.Placement = PlacementMode.Top;
                    newPopup.LogicalParent = Parent.TryFindParent<Popup>();

                    // close opened child
                    if (_openedChild != null && _openedChild.IsOpen)
                        _openedChild.IsOpen = false;

                    _openedChild = newPopup;
                    // remove content from child so it can be reused as child to an other parent again
                    // otherwise WPF complains: cannot be used in more than one Visual or a visual tree 
                    newPopup.Closed += (s, a) => newPopup.SetContent(null);

                    newPopup.IsOpen = true;

                    // Forces commands to re-evaluate CanExecute so the new buttons show the
                    // correct enabled state immediately.
                    CommandManager.InvalidateRequerySuggested();
                }
            }
        }

        /// <summary>
        /// e.OriginalSource, the element actually clicked, becomes the placement target. Buttons
        /// without an attached item list are ignored.
        /// </summary>
        private void ButtonOpenChildPopup_Click(object sender, RoutedEventArgs e)
        {
            var button = sender as UIElement;
            if (button != null)
            {
                var childItems = GetItemCollection(button);
                if (childItems != null)
                {
                    PropertiesPopup popup = null;
                    OpenChildPopup(childItems, ref popup, e.OriginalSource);
                }
            }
        }

        /// <summary>
        /// Builds tooltip text listing user variables. Each variable gets a "Name AS alias" line. A
        /// "Name = value" line follows only when the type is supported and the value differs from
        /// its default, with strings quoted. Unsupported types show the CLR type name and no value
        /// line.
        /// </summary>
        public class VariablesToolTipConverter : IValueConverter
        {
            public static IValueConverter Instance = new VariablesToolTipConverter();

            public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
            {
                var ev = value as IEnumerable<UserVariable>;
                if (ev != null && ev.Any())
                {
                    var sb = new System.Text.StringBuilder(64);
                    foreach (var v in ev)
                    {
                        var sti = UserVariableBase.SupportedTypes.FirstOrDefault(ti_ => ti_.Type == v.Type);
                        sb.AppendLine(string.Format("{0} AS {1}", v.Name, sti == null ? v.Type.Name : sti.TypeAlias));
                        if (v.Value != null && sti != null)
                        {
                            if (sti.DefaultValue == null || v.Value.ToString() != sti.DefaultValue.ToString())
                                sb.AppendLine(string.Format(sti.Type == typeof(string) ? "{0} = \"{1}\"" : "{0} = {1}", v.Name, v.Value));
                        }
                    }
                    // AppendLine ends every line with a newline, so the last two characters are
                    // cut off.
                    return sb.ToString(0, sb.Length - 2); // remove trailing CRLF
                }
                // A null or empty variable list shows the localized prompt instead.
                return Localizable.StrDefineCustomProperties;
            }

            /// <summary>
            /// One-way only. Nothing is converted back.
            /// </summary>
            public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
            {
                return DependencyProperty.UnsetValue;
            }
        }

        /// <summary>
        /// With no PageEditor, CanExecute keeps its default of false.
        /// </summary>
        private void Cmd_IfSelection_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            PageEditor?.Cmd_IfSelection_CanExecute(sender, e);
        }

        /// <summary>
        /// Does nothing when no PageEditor has been set.
        /// </summary>
        private void Cmd_AddToCustomComponentLibrary_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            PageEditor?.Cmd_AddToCustomComponentLibrary_Execute(sender, e);
        }
    }
}

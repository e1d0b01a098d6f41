/*
 * Builds a section of the generated view and runs its child builders through the base class. With
 * a group, their output goes into a stack panel, which is wrapped in a group box when the group
 * has a title or header template. A group can join shared width or height sets handled by the size
 * monitor, and can ask for hidden separators between children. Without a group, the children are
 * built straight into the given panel.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

using Jalvador.SharedLibrary.UIBuilder.Configuration;

namespace Jalvador.SharedLibrary.UIBuilder.View.UIBuilders
{
    internal class SectionBuilder<T> : UIBuilderBase<T> where T : class
    {
        public SectionBuilder(UIBuilderContext context, IConditionsContainer conditionsContainer, UISetupParameterGroup group, IEnumerable<IUIBuilder<T>> builders, IUIBuilderItemManager<T> itemManager) : this(context, conditionsContainer, group, itemManager)
        {
            _builders.AddRange(builders);
        }

        public SectionBuilder(UIBuilderContext context, IConditionsContainer conditionsContainer, UISetupParameterGroup group, IUIBuilderItemManager<T> itemManager) : base(context, conditionsContainer, itemManager)
        {
            Group = group;
        }

        public void AddBuilder(IUIBuilder<T> builder)
        {
            _builders.Add(builder);
        }

        public UISetupParameterGroup Group { get; }

        public override void Build(IAddChild panel, IUIBuilderDataContext<T> dataContext, IElementsSizeMonitor sizeMonitor)
        {
            var parentPanel = panel;
            if (Group != null)
            {
                var title = Group.Text;
                // Appends the parameters sorted by Id then Index, writing Id.Index for indexed
                // parameters and the bare Id otherwise. Example: a group titled Pump with
                // parameters of Id 5 and indexes 1 and 0 gets the title "Pump (5.0, 5.1)".
                if (Group.ShowParameterNumberInHeader)
                {
                    var parameters = GetBuilderParameters();
                    if (parameters.Any())
                    {
                        title = string.Format(CultureInfo.InvariantCulture, "{0} ({1})", title,
                            string.Join(", ", parameters.OrderBy(item => item.Id).ThenBy(item => item.Index).Select(item => (item.Index >= 0) ? string.Format(CultureInfo.InvariantCulture, "{0}.{1}", item.Id, item.Index) : item.Id)));
                    }
                }

                var container = new StackPanel
                {
                    Orientation = GetGroupOrientation(Group),
                    Visibility = Visibility.Visible,
                    MaxWidth = 10000
                };
                // Makes this panel a shared-size scope, so grid columns inside it that use the
                // same SharedSizeGroup line up within this section only.
                Grid.SetIsSharedSizeScope(container, true);
                parentPanel = container;
                if (!string.IsNullOrWhiteSpace(Group.ShareHeightGroup)) sizeMonitor.AddToMonitoring(dataContext, Group.ShareHeightGroup, SizeMonitorType.Height, container);
                if (!string.IsNullOrWhiteSpace(Group.ShareWidthGroup)) sizeMonitor.AddToMonitoring(dataContext, Group.ShareWidthGroup, SizeMonitorType.Width, container);

                // With no title and no header template, the panel is added bare and dependencies
                // are applied to it; otherwise they are applied to the wrapping group box.
                if (string.IsNullOrWhiteSpace(title) && string.IsNullOrWhiteSpace(Group.HeaderTemplate))
                {
                    panel.AddChild(container);
                    ApplyDependencies(Context, Group, ConditionsContainer, new StackPanel[] { container }, null, dataContext, _itemManager);
                }
                else
                {
                    var groupBox = new GroupBox
                    {
                        Visibility = Visibility.Visible,
                        HorizontalAlignment = HorizontalAlignment.Left,
                    };

                    if (!string.IsNullOrWhiteSpace(Group.HeaderTemplate))
                    {
                        // The template is looked up only when the target panel is a
                        // FrameworkElement, and a missing key leaves the default header.
                        if (panel is FrameworkElement fe)
                        {
                            try
                            {
                                groupBox.HeaderTemplate = fe.FindResource(Group.HeaderTemplate) as DataTemplate;
                            }
                            catch (System.Exception)
                            {
                                ; //ignora errori nella ricerca della risorsa
                            }
                        }
                    }
                    groupBox.Header = title;
                    panel.AddChild(groupBox);
                    // The children are not built yet; base.Build below adds them to this panel.
                    groupBox.Content = parentPanel;
                    ApplyDependencies(Context, Group, ConditionsContainer, new GroupBox[] { groupBox }, null, dataContext, _itemManager);
                }
            }

            base.Build(parentPanel, dataContext, sizeMonitor);
            // Unlike PageBuilder, which defers this to idle time, the section refreshes sizes
            // synchronously right after its children are built.
            if (!string.IsNullOrWhiteSpace(Group?.ShareWidthGroup) || !string.IsNullOrWhiteSpace(Group?.ShareHeightGroup))
            {
                sizeMonitor.EnableNotifications(dataContext);
                sizeMonitor.ForceRefresh(dataContext);
            }
        }

        private static Orientation GetGroupOrientation(UISetupParameterGroup group)
        {
            return group.Orientation == UISetupParameterGroup.GroupOrientation.Horizontal ? Orientation.Horizontal : Orientation.Vertical;
        }

        protected override void OnBuilderExecuting(IUIBuilder<T> builder, IAddChild panel)
        {
            // Adds a separator before every child except the first. Being hidden rather than
            // collapsed, the separator still takes up space. IndexOf finds the first occurrence,
            // so a builder listed twice gets a separator only when its first position is not zero.
            if ((Group?.AddSeparators ?? false) && _builders.Count > 1 && _builders.IndexOf(builder) > 0)
            {
                var separator = new Separator();
                separator.Visibility = Visibility.Hidden;
                panel.AddChild(separator);
            }
            base.OnBuilderExecuting(builder, panel);
        }
    }
}

/*
 * Two WPF selectors pick a menu item's style and data template from the IControlCommand in the
 * item container's DataContext. They choose by whether the command is checkable and whether its
 * ImageKey is set. The data template selector also gives a separator template to non-command items
 * and the ChildContainer template to commands with subcommands. The style selector also turns a
 * ControlCommandContainer item into a submenu.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace Jalvador.PlugIns.IEC61131_3.Views
{
    public class WindowStyleSelector : StyleSelector
    {
        Style _normalTemplate;
        Style _checkedTemplate;
        Style _normalTemplateNoImg;

        public Style NormalTemplate
        {
            get { return _normalTemplate; }
            set { _normalTemplate = value; }
        }

        public Style CheckedTemplate
        {
            get { return _checkedTemplate; }
            set { _checkedTemplate = value; }
        }

        public Style NormalTemplateNoImg
        {
            get { return _normalTemplateNoImg; }
            set { _normalTemplateNoImg = value; }
        }

        public WindowStyleSelector()
        {
        }

        public override Style SelectStyle(object item, DependencyObject container)
        {
            // Only a FrameworkElement has a DataContext to inspect, so any other container is left
            // to the base selector.
            if (!(container is FrameworkElement ele))
                return base.SelectStyle(item, container);

            if (!(ele.DataContext is IControlCommand command))
            {
                // A ControlCommandContainer shown in a MenuItem becomes a submenu. Its Name is the
                // header and the container itself is the child source. This selector handles the
                // children too, so nested levels follow the same rules. Returning null leaves the
                // item without a selected style.
                if (item is ControlCommandContainer container1)
                {
                    if (container is MenuItem menuItem)
                    {
                        menuItem.Header = container1.Name;
                        menuItem.ItemContainerStyleSelector = this;
                        menuItem.ItemsSource = container1;
                    }
                }

                return null;
            }

            // Checkability is tested first, so a checkable command gets the checked style even
            // when it has an image key.
            if (command.IsCheckable)
                return _checkedTemplate;

            if (command.ImageKey != null)
                return _normalTemplate;

            return _normalTemplateNoImg;
        }
    }

    public class WindowDataTemplateSelector : DataTemplateSelector
    {
        DataTemplate _separatorTemplate;
        DataTemplate _normalTemplate;
        DataTemplate _checkedTemplate;
        DataTemplate _normalTemplateNoImg;
        DataTemplate _checkedTemplateNoImg;

        public DataTemplate NormalTemplate
        {
            get { return _normalTemplate; }
            set { _normalTemplate = value; }
        }

        public DataTemplate CheckedTemplate
        {
            get { return _checkedTemplate; }
            set { _checkedTemplate = value; }
        }

        public DataTemplate CheckedTemplateNoImg
        {
            get { return _checkedTemplateNoImg; }
            set { _checkedTemplateNoImg = value; }
        }

        public DataTemplate NormalTemplateNoImg
        {
            get { return _normalTemplateNoImg; }
            set { _normalTemplateNoImg = value; }
        }

        public DataTemplate SeparatorTemplate
        {
            get { return _separatorTemplate; }
            set { _separatorTemplate = value; }
        }

        /// <summary>
        /// Used only for non-checkable commands whose SubCommands holds at least one entry.
        /// </summary>
        public DataTemplate ChildContainer { get; set; }

        public WindowDataTemplateSelector()
        {
        }

        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            if (!(container is FrameworkElement ele))
                return null;

            // Any DataContext that is not a command, including null, renders as a separator.
            if (!(ele.DataContext is IControlCommand command))
                return _separatorTemplate;

            // Checkable is tested before subcommands, so a checkable command that has subcommands
            // still gets a checked template, never ChildContainer.
            if (command.IsCheckable)
            {
                if (command.ImageKey != null)
                    return _checkedTemplate;
                else
                    return _checkedTemplateNoImg;
            }
            else if (command.SubCommands != null && command.SubCommands.Any())
            {
                return ChildContainer;
            }
            else
            {
                // A null SubCommands and an empty one both reach this branch.
                if (command.ImageKey != null)
                    return _normalTemplate;
                else
                    return _normalTemplateNoImg;
            }
        }
    }
}

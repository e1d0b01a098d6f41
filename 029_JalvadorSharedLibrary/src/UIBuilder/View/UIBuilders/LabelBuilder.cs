/*
 * Turns one setup parameter into a read-only WPF display, chosen by the parameter's Type. A
 * Parameter gets a single bound TextBlock, while an InfoEncoder or Monitor gets a bordered
 * two-column grid holding the name and the value. Each branch resolves its item through the data
 * context and adds nothing when that lookup returns null. Value text comes from bindings made by
 * the item manager. The grid branches pass the name and value elements to ApplyDependencies after
 * placing them in columns 0 and 1.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Markup;
using Jalvador.BaseLib;
using Jalvador.SharedLibrary.UIBuilder.Configuration;
using static Jalvador.SharedLibrary.UIBuilder.Configuration.UISetupParameterBase;

namespace Jalvador.SharedLibrary.UIBuilder.View.UIBuilders
{
    internal class LabelBuilder<T> : LabelBuilderBase<T> where T : class
    {
        public LabelBuilder(UIBuilderContext context, UISetupParameter parameter, IConditionsContainer conditionsContainer, IUIBuilderItemManager<T> itemManager) : base(context, parameter, conditionsContainer, itemManager)
        {
        }

        public override void Validate(IUIBuilderDataContext<T> dataContext)
        {
            // Text-type parameters skip the base validation, and no Build branch handles Text
            // either, so such a parameter produces no element here.
            if (Parameter.Type != ParameterType.Text)
            {
                base.Validate(dataContext);
            }
        }

        public override void Build(IAddChild panel, IUIBuilderDataContext<T> dataContext, IElementsSizeMonitor sizeMonitor)
        {
            // Types other than Parameter, InfoEncoder and Monitor match no case, so nothing is
            // added to the panel.
            switch (Parameter.Type)
            {
                case ParameterType.Parameter:
                    BuildForParameter(panel, dataContext);
                    break;
                case ParameterType.InfoEncoder:
                    BuildForEncoderInfo(panel, dataContext);
                    break;
                case ParameterType.Monitor:
                    BuildForMonitor(panel, dataContext);
                    break;
            }
        }

        private void BuildForParameter(IAddChild panel, IUIBuilderDataContext<T> dataContext)
        {
            T item = dataContext.GetItem(Parameter);

            if (item != null)
            {
                Binding binding = _itemManager.CreateValueBinding(item, UpdateSourceTrigger.Default, false);
                // When Parameter.Text is non-blank, the bound value is routed through
                // StringFormatConverter with that text as the converter parameter; a blank or
                // whitespace Text leaves the bound value unconverted.
                if (!string.IsNullOrWhiteSpace(Parameter.Text))
                {
                    binding.Converter = Singleton<StringFormatConverter>.Instance;
                    binding.ConverterParameter = Parameter.Text;
                }

                TextBlock textBlock = new TextBlock();
                textBlock.SetBinding(TextBlock.TextProperty, binding);

                if (!string.IsNullOrWhiteSpace(Parameter.Presentation.DataTemplateContainerStyleKey))
                {
                    if (panel is FrameworkElement panelAsFrameworkElement)
                    {
                        // FindResource searches from the panel up through its ancestors and the
                        // application resources, and throws when the key is not found, unlike the
                        // TryFindResource lookups below; the as-cast leaves Style null if the
                        // resource is not a Style.
                        textBlock.Style = panelAsFrameworkElement.FindResource(Parameter.Presentation.DataTemplateContainerStyleKey) as Style;
                    }
                }

                panel.AddChild(textBlock);
            }
        }

        private void BuildForEncoderInfo(IAddChild panel, IUIBuilderDataContext<T> dataContext)
        {
            T infoEncoder = dataContext.GetEncoder(Parameter);

            if (infoEncoder != null)
            {
                // The border is attached to the panel first and the grid is filled in place
                // afterwards; the name goes in column 0 and the value in column 1 of the grid from
                // CreateLabelValueGrid.
                Border border = CreateBorderContainer(infoEncoder);
                panel.AddChild(border);

                Grid grid = CreateLabelValueGrid();
                border.Child = grid;

                Label nameLabel = AddNameTextBlock(grid, _itemManager.GetDisplayName(Parameter, infoEncoder));
                Grid.SetColumn(nameLabel, 0);

                FrameworkElement valueText = AddEncoderInfoValue(grid, Parameter, infoEncoder, _itemManager);
                Grid.SetColumn(valueText, 1);

                List<FrameworkElement> list = ApplyDependencies(Context, Parameter, ConditionsContainer, new Label[] { nameLabel }, new FrameworkElement[] { valueText }, dataContext, _itemManager).ToList();
                list.Add(nameLabel);
                list.Add(valueText);
            }
        }

        private void BuildForMonitor(IAddChild panel, IUIBuilderDataContext<T> dataContext)
        {
            T monitor = dataContext.GetMonitor(Parameter);

            if (monitor != null)
            {
                // Same layout as the InfoEncoder branch; it differs only in resolving the item
                // through GetMonitor and building the value with AddMonitorValue.
                Border border = CreateBorderContainer(monitor);
                panel.AddChild(border);

                Grid grid = CreateLabelValueGrid();
                border.Child = grid;

                Label nameLabel = AddNameTextBlock(grid, _itemManager.GetDisplayName(Parameter, monitor));
                Grid.SetColumn(nameLabel, 0);

                FrameworkElement valueText = AddMonitorValue(grid, Parameter, monitor, _itemManager);
                Grid.SetColumn(valueText, 1);

                List<FrameworkElement> list = ApplyDependencies(Context, Parameter, ConditionsContainer, new Label[] { nameLabel }, new FrameworkElement[] { valueText }, dataContext, _itemManager).ToList();
                list.Add(nameLabel);
                list.Add(valueText);
            }
        }

        /// <summary>
        /// Wraps the text in a TextBlock inside a Label, adds the Label to the given panel (the
        /// grid in both callers) and returns the Label so the caller can set its column.
        /// </summary>
        private static Label AddNameTextBlock(IAddChild panel, string text)
        {
            TextBlock label = new TextBlock()
            {
                Text = text,
                Visibility = Visibility.Visible
            };

            Label content = new Label()
            {
                Content = label
            };

            panel.AddChild(content);

            return content;
        }

        private static FrameworkElement AddEncoderInfoValue(IAddChild panel, UISetupParameter bsParameter, T info, IUIBuilderItemManager<T> itemManager)
        {
            TextBlock textBlock = new TextBlock
            {
                Visibility = Visibility.Visible
            };

            // The value TextBlock is not added to the panel here; it goes to AddUnits together
            // with the panel, and the element AddUnits returns is what the caller places in column
            // 1.
            Binding binding = itemManager.CreateValueBinding(info, UpdateSourceTrigger.LostFocus, true);
            textBlock.SetBinding(TextBlock.TextProperty, binding);

            if (panel is FrameworkElement panelAsFrameworkElement)
            {
                // TryFindResource returns null for a missing ValueTextBlock key, which leaves the
                // default style instead of throwing.
                textBlock.Style = panelAsFrameworkElement.TryFindResource("ValueTextBlock") as Style;
            }

            return AddUnits(panel, textBlock, bsParameter, info, itemManager);
        }

        /// <summary>
        /// Identical to AddEncoderInfoValue, with the monitor item taking the place of the encoder
        /// item.
        /// </summary>
        private static FrameworkElement AddMonitorValue(IAddChild panel, UISetupParameter bsParameter, T info, IUIBuilderItemManager<T> itemManager)
        {
            TextBlock textBlock = new TextBlock
            {
                Visibility = Visibility.Visible
            };

            Binding binding = itemManager.CreateValueBinding(info, UpdateSourceTrigger.LostFocus, true);
            textBlock.SetBinding(TextBlock.TextProperty, binding);

            if (panel is FrameworkElement panelAsFrameworkElement)
            {
                textBlock.Style = panelAsFrameworkElement.TryFindResource("ValueTextBlock") as Style;
            }

            return AddUnits(panel, textBlock, bsParameter, info, itemManager);
        }
    }
}

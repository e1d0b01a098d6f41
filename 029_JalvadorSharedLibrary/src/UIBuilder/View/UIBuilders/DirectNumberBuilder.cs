/*
 * Renders a numeric parameter as a bordered row with the item's name on the left and an editable
 * box on the right. Whenever the box's binding pushes a value to its source and the item manager
 * accepts the item, the item is written back through the data context. Build does the layout, the
 * write-back wiring, the dependency handling and then the tool tips, in that order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Markup;
using Jalvador.SharedLibrary.UIBuilder.Configuration;

namespace Jalvador.SharedLibrary.UIBuilder.View.UIBuilders
{
    internal class DirectNumberBuilder<T> : UIBuilderForParameter<T> where T : class
    {
        public DirectNumberBuilder(UIBuilderContext context, UISetupParameter parameter, IConditionsContainer conditionsContainer, IUIBuilderItemManager<T> itemManager) : base(context, parameter, conditionsContainer, itemManager)
        {
        }


        public override void Build(IAddChild panel, IUIBuilderDataContext<T> context, IElementsSizeMonitor sizeMonitor)
        {
            T item = context.GetItem(Parameter);
            // No item for the parameter means no row is created.
            if (item != null)
            {
                Border container = CreateBorderContainer(item);

                // Grid with Label on Left and TextBox on right side
                Grid parameterGrid = UIBuilderBase<T>.CreateLabelValueGrid();
                container.Child = parameterGrid;

                // Create Parameter Name TextBlock
                FrameworkElement nameTextBlock = UIBuilderBase<T>.AddItemNameTextBlock(parameterGrid, context, _itemManager, Parameter);
                Grid.SetColumn(nameTextBlock, 0);

                // Create Text box on the right
                FrameworkElement parameterTextBox = AddTextBox(parameterGrid, Parameter, item, _itemManager);
                Grid.SetColumn(parameterTextBox, 1);

                // The SourceUpdated handler below reads the item back from this Tag, so if the Tag
                // is replaced with anything else, the type check fails and nothing is written.
                parameterTextBox.Tag = new Tuple<T, IUIBuilderDataContext<T>>(item, context);
                // After Data Write Notify Binding was updated
                Binding.AddSourceUpdatedHandler(parameterTextBox, (sender, rgs) =>
                {
                    if (sender is FrameworkElement element)
                    {
                        if (element.Tag is Tuple<T, IUIBuilderDataContext<T>> tag)
                        {
                            // Only items the manager reports as valid reach WriteItems, so an
                            // invalid edit is not written back.
                            if (_itemManager.IsValid(tag.Item1))
                            {
                                // The write uses the data context captured by the closure, which
                                // is the same object that is stored in the Tag.
                                context.WriteItems(new[] { tag.Item1 });
                            }
                        }
                    }
                });

                panel.AddChild(container);

                // The elements returned by ApplyDependencies are copied to a list and the name and
                // box are appended, so tool tips cover both the returned elements and the two
                // created here.
                List<FrameworkElement> enabledElements = UIBuilderBase<T>.ApplyDependencies(Context, Parameter, ConditionsContainer, new[] { nameTextBlock }, new[] { parameterTextBox }, context, _itemManager).ToList();
                enabledElements.Add(nameTextBlock);
                enabledElements.Add(parameterTextBox);


                // Handle tool tips
                UIBuilderForParameter<T>.AddToolTip(Parameter, enabledElements, context, _itemManager);
            }
        }

        /// <summary>
        /// Returns an array holding only this builder's single parameter.
        /// </summary>
        public override IEnumerable<UISetupParameter> GetBuilderParameters()
        {
            return new[]
            {
                Parameter
            };
        }
    }
}

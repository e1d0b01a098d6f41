/*
 * Shows one parameter's item inside a ContentControl whose template and style are looked up by key
 * in the resources reachable from the target panel. Build fetches the item and adds a control only
 * when there is one. CreateContentControl sets up the control and passes it to the shared
 * dependency logic before returning it.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using Jalvador.SharedLibrary.UIBuilder.Configuration;

namespace Jalvador.SharedLibrary.UIBuilder.View.UIBuilders
{
    internal class DataTemplateBuilder<T> : UIBuilderForParameter<T> where T : class
    {
        public DataTemplateBuilder(UIBuilderContext context, UISetupParameter parameter, IConditionsContainer conditionsContainer, IUIBuilderItemManager<T> itemManager) : base(context, parameter, conditionsContainer, itemManager)
        {
        }

        public override void Build(IAddChild panel, IUIBuilderDataContext<T> dataContext, IElementsSizeMonitor sizeMonitor)
        {
            T item = dataContext.GetItem(Parameter);
            // A null item means nothing at all is added to the panel for this parameter.
            if (item != null)
            {
                ContentControl container = this.CreateContentControl(panel, dataContext);
                container.Content = item;

                panel.AddChild(container);
            }
        }

        protected ContentControl CreateContentControl(IAddChild panel, IUIBuilderDataContext<T> dataContext)
        {
            var container = new ContentControl();

            // Resource lookup needs a FrameworkElement, so for any other IAddChild the control
            // keeps its default template and style.
            if (panel is FrameworkElement feContainer)
            {
                if (!string.IsNullOrWhiteSpace(this.Parameter.Presentation.DataTemplateKey))
                {
                    try
                    {
                        // FindResource throws when the key is not found, and the catch then leaves
                        // the template unset; the as cast gives null when the resource is not a
                        // DataTemplate.
                        container.ContentTemplate = feContainer.FindResource(Parameter.Presentation.DataTemplateKey) as DataTemplate;
                    }
                    catch (Exception)
                    {
                        // do nothing
                    }
                }

                if (!string.IsNullOrWhiteSpace(this.Parameter.Presentation.DataTemplateContainerStyleKey))
                {
                    try
                    {
                        container.Style = feContainer.FindResource(Parameter.Presentation.DataTemplateContainerStyleKey) as Style;
                    }
                    catch (Exception)
                    {
                        // do nothing
                    }
                }
            }

            // The container is passed as the only element in the first array, and null is passed
            // for the second element set.
            UIBuilderBase<T>.ApplyDependencies(Context, Parameter, ConditionsContainer, new ContentControl[] { container }, null, dataContext, _itemManager);
            return container;
        }
    }
}

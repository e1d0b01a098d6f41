/*
 * Builds a page by running its child builders through the base class; when elements were
 * registered for shared sizing, it starts size monitoring afterwards.
 */
using System;
using System.Collections.Generic;

using System.Windows;
using System.Windows.Markup;
using System.Windows.Threading;

using Jalvador.SharedLibrary.UIBuilder.Configuration;

namespace Jalvador.SharedLibrary.UIBuilder.View.UIBuilders
{
    public class PageBuilder<T> : UIBuilderBase<T> where T : class
    {
        public PageBuilder(UIBuilderContext context, IConditionsContainer conditionsContainer, IEnumerable<IUIBuilder<T>> builders, IUIBuilderItemManager<T> itemManager) : base(context, conditionsContainer, itemManager)
        {
            _builders.AddRange(builders);
        }

        public override void Build(IAddChild panel, IUIBuilderDataContext<T> dataContext, IElementsSizeMonitor sizeMonitor)
        {
            base.Build(panel, dataContext, sizeMonitor);
            if (sizeMonitor.HasMonitors)
            {
                // Queued at ApplicationIdle on the current dispatcher, so the built elements have
                // been laid out before their sizes are compared and equalized.
                Dispatcher.CurrentDispatcher.BeginInvoke(new Action(() =>
                {
                    sizeMonitor.EnableNotifications(dataContext);
                    sizeMonitor.ForceRefresh(dataContext);
                }), DispatcherPriority.ApplicationIdle);
            }
        }
    }
}

namespace Jalvador.SharedLibrary.UIBuilder.View.UIBuilders
{
    using System.Linq;
    using System.Windows;
    using System.Windows.Markup;

    using Jalvador.SharedLibrary.UIBuilder.Configuration;

    /// <summary>
    /// Drop Templates builder
    /// </summary>
    /// <typeparam name="T">strongly-typed parameter type</typeparam>
    internal class DropDownTemplateBuilder<T> : DataTemplateBuilder<T> where T : class
    {
        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="DropDownTemplateBuilder{T}"/> class.
        /// </summary>
        /// <param name="context">The context.</param>
        /// <param name="parameter">The bs parameter.</param>
        /// <param name="conditionsContainer">The conditions container.</param>
        /// <param name="itemManager">strongly-typed item manager</param>
        public DropDownTemplateBuilder(
            UIBuilderContext context,
            UISetupParameter parameter,
            IConditionsContainer conditionsContainer,
            IUIBuilderItemManager<T> itemManager)
            : base(context, parameter, conditionsContainer, itemManager)
        {
        }

        #endregion

        #region Public methods

        /// <summary>
        /// Builds the element
        /// </summary>
        /// <param name="panel">The panel.</param>
        /// <param name="dataContext">The data context.</param>
        /// <param name="sizeMonitor">The size monitor.</param>
        public override void Build(IAddChild panel, IUIBuilderDataContext<T> dataContext, IElementsSizeMonitor sizeMonitor)
        {
            // Nothing is added to the panel when the data context has no item for this parameter,
            // so a missing item leaves no empty control behind.
            var parameter = dataContext.GetItem(this.Parameter);
            if (parameter != null)
            {
                var contentControl = this.CreateContentControl(panel, dataContext);

                contentControl.Content = parameter;
                // The tag holds a snapshot list of the configured values, so the template works on
                // a copy rather than on the live enumeration.
                contentControl.Tag = this.Parameter.Values.ToList();
                panel.AddChild(contentControl);
            }
        }

        #endregion
    }
}

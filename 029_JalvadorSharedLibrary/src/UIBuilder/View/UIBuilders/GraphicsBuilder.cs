/*
 * Builds a graphical view of one setup parameter: a horizontal row holding a group of switch
 * graphics, a vertical divider line, and a column with the item's name and an editable text box.
 * Build looks up the strongly typed item once and passes it both to every graphic data object and
 * to the text box. Edits in the text box go back through the data context only when the item
 * manager reports the item valid. Dependency conditions are applied to the whole row at once.
 */
namespace Jalvador.SharedLibrary.UIBuilder.View.UIBuilders
{
    using System;
    using System.Collections.Generic;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Data;
    using System.Windows.Markup;
    using System.Windows.Media;
    using System.Windows.Shapes;

    using Jalvador.SharedLibrary.UIBuilder.Configuration;

    /// <summary>
    /// Graphics builder
    /// </summary>
    /// <typeparam name="T">strongly-typed parameter</typeparam>
    internal class GraphicsBuilder<T> : UIBuilderForParameter<T> where T : class
    {
        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="GraphicsBuilder{T}"/> class.
        /// </summary>
        /// <param name="context">The context.</param>
        /// <param name="parameter">The parameter.</param>
        /// <param name="conditionsContainer">The conditions container.</param>
        /// <param name="itemManager">The item manager.</param>
        public GraphicsBuilder(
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
        /// Builds the specified parameter.
        /// </summary>
        /// <param name="panel">The panel.</param>
        /// <param name="dataContext">The data context.</param>
        /// <param name="sizeMonitor">The size monitor.</param>
        public override void Build(IAddChild panel, IUIBuilderDataContext<T> dataContext, IElementsSizeMonitor sizeMonitor)
        {
            // No null check here, so a missing item reaches the graphic data objects and the text
            // box as null.
            var parameter = dataContext.GetItem(this.Parameter);
            var data = new List<SwitchGraphicDataBase<T>>();

            foreach (var graphic in this.Parameter.Graphics)
            {
                // Only StepSwitch and CurveSwitch graphics produce data; any other graphic type is
                // skipped silently. For example, three graphics of which one has another type
                // yield a list of two.
                switch (graphic.TypeOfGraphic)
                {
                    case UISetupGraphic.GraphicType.StepSwitch:
                        data.Add(new SwitchGraphicData<T>(graphic, parameter, this._itemManager));
                        break;
                    case UISetupGraphic.GraphicType.CurveSwitch:
                        data.Add(new CurveSwitchGraphicData<T>(graphic, parameter, this._itemManager));
                        break;
                }
            }

            // The whole list is registered with the builder context rather than each entry on its
            // own.
            this.Context.RegisterForDispose(data);

            var container = new StackPanel
            {
                VerticalAlignment = VerticalAlignment.Center,
                Orientation = Orientation.Horizontal,
                Visibility = Visibility.Visible
            };
            panel.AddChild(container);
            
            // Create switch graphic
            var graphics = new SwitchGraphicsGroup
            {
                DataContext = data,
                GraphicsHeader = this.Parameter.GraphicsHeader,
                Visibility = Visibility.Visible
            };

            container.Children.Add(graphics);
            // Added after the graphics group and before the text column, so the divider sits
            // between them in the horizontal row.
            AddLine(container, graphics);

            var textPanel = new StackPanel
            {
                VerticalAlignment = VerticalAlignment.Center,
                Orientation = Orientation.Vertical,
                Visibility = Visibility.Visible
            };

            container.Children.Add(textPanel);

            AddItemNameTextBlock(textPanel, dataContext, this._itemManager, this.Parameter);
            // If no "SeparatorGraphic" resource is found, the cast yields null and the separator
            // keeps its default style.
            textPanel.Children.Add(new Separator
            {
                Style = textPanel.TryFindResource("SeparatorGraphic") as Style
            });

            var textBox = AddTextBox(textPanel, this.Parameter, parameter, this._itemManager);
            // The tuple travels with the text box so the source-updated handler can find the item
            // and its data context from the sender alone.
            textBox.Tag = new Tuple<T, IUIBuilderDataContext<T>>(parameter, dataContext);

            // Subscribe to Source updated to write the value through dataContext
            Binding.AddSourceUpdatedHandler(textBox, (sender, rgs) =>
            {
                var frameworkElement = sender as FrameworkElement;
                if (frameworkElement != null)
                {
                    // Write only if item is valid
                    if (frameworkElement.Tag is Tuple<T, IUIBuilderDataContext<T>> element && this._itemManager.IsValid(element.Item1))
                    {
                        // Writes back only this single item, wrapped in a one-element array.
                        element.Item2.WriteItems(new[] { element.Item1 });
                    }
                }
            });

            // Apply dependencies
            ApplyDependencies(this.Context, this.Parameter, this.ConditionsContainer, new[] { container }, null, dataContext, this._itemManager);
        }

        /// <summary>
        /// Adds the line.
        /// </summary>
        /// <param name="panel">The panel.</param>
        /// <param name="heightProvider">The height provider.</param>
        private static void AddLine(IAddChild panel, FrameworkElement heightProvider)
        {
            // The points describe a vertical segment one unit long. UniformToFill stretches it to
            // the bound Height, so the line always spans the graphics group's full height.
            var line = new System.Windows.Shapes.Line
            {
                X1 = 0.0,
                X2 = 0.0,
                Y1 = 0.0,
                Y2 = 1.0,
                Visibility = Visibility.Visible,
                Width = 1,
                Stretch = System.Windows.Media.Stretch.UniformToFill
            };

            // Binding to ActualHeight keeps the line's height in step with the graphics group's
            // rendered height whenever that group is re-measured.
            var heightBinding = new Binding(nameof(heightProvider.ActualHeight))
            {
                Source = heightProvider
            };

            line.SetBinding(FrameworkElement.HeightProperty, heightBinding);

            // Takes its colour from the nearest GroupBox ancestor's border. Without such an
            // ancestor the binding finds no source and the line gets no stroke.
            var strokeBinding = new Binding("BorderBrush")
            {
                RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor) { AncestorType = typeof(System.Windows.Controls.GroupBox) }
            };

            line.SetBinding(Shape.StrokeProperty, strokeBinding);

            panel.AddChild(line);
        }

        #endregion

        #region IUIBuilder<T> Members

        /// <summary>
        /// Gets the list of parameters per single builder
        /// </summary>
        /// <returns>List of parameters</returns>
        public override IEnumerable<UISetupParameter> GetBuilderParameters()
        {
            // The builder always covers exactly one parameter, the one it was constructed with.
            return new[]
            {
                this.Parameter
            };
        }
        #endregion
    }
}

namespace Jalvador.SharedLibrary
{
    using System.ComponentModel;
    using System.Windows;

    /// <summary>
    ///     Serves as an interface for all components available for display within
    ///     the toolbox and, that are also capable of being dragged and dropped
    ///     onto a workspace.
    /// </summary>
    public interface IToolBoxComponent : IDragDropSource, INotifyPropertyChanged, IHelp
    {
        /// <summary>
        /// Text shown for the component in the toolbox.
        /// </summary>
        string Name { get; }

        /// <summary>
        ///     This property is used to describe the type of component.
        ///     When the toolbox is filtered, this will include any component
        ///     whose keyword matches to a filter criterium.
        /// </summary>
        string Keyword { get; }

        ResourceKey IconKey { get; }

        /// <summary>
        ///     Provides a means for the toolbox to indicate that this component
        ///     should be shown in a selected state - after the user has clicked it.
        ///     This also allows the user to use the keyboard to navigate to the previous
        ///     and next components.
        /// </summary>
        bool IsSelected { set; get; }

        /// <summary>
        /// Allows the toolbox to hide the item from view. This is required during
        /// a filtering operation.
        /// </summary>
        bool IsVisible { set; get; }

        /// <summary>
        /// Certain tools will only show up when available. These tools can indicate
        /// their state doing this definition.
        /// </summary>
        bool IsEnabled { get; }

        string Comment { get; }

        string Description { get; }

        /// <summary>
        /// Set by the category to the same object for every component; null means no filter is
        /// active.
        /// </summary>
        IFindReplaceTextParams Filter { set; get; }

        /// <summary>
        /// Read by the category only when a filter is set.
        /// </summary>
        bool MatchesFilter { get; }
    }
}

namespace Jalvador.SharedLibrary.ToolBox
{
    using System;
    using System.Diagnostics.CodeAnalysis;
    using System.Windows;
    using Jalvador.BaseLib;

    /// <summary>
    /// Tool box component class to implement.
    /// </summary>
    public interface IToolBoxComponent : IToolBoxItem, INamed, IDragDropSource, System.ComponentModel.INotifyPropertyChanged, IHelp
    {
        /// <summary>
        /// Gets the keyword of this instance.
        /// </summary>
        /// <value>
        /// String value.
        /// </value>
        String Keyword { get; }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is selected.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is selected; otherwise, <c>false</c>.
        /// </value>
        Boolean IsSelected { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is visible.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is visible; otherwise, <c>false</c>.
        /// </value>
        /// <remarks>Attempts to set a non-visible item as selected will change setting to <c>true</c>.</remarks>
        Boolean IsVisible { get; set; }

        /// <summary>
        /// Gets a value indicating whether this instance is enabled.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is enabled; otherwise, <c>false</c>.
        /// </value>
        Boolean IsEnabled { get; }

        /// <summary>
        /// Gets comment to the tool box item.
        /// </summary>
        /// <value>
        /// String value.
        /// </value>
        String Comment { get; }

        /// <summary>
        /// Gets item description.
        /// </summary>
        /// <value>
        /// String value.
        /// </value>
        String Description { get; }

        /// <summary>
        /// Gets or sets keywords filter.
        /// </summary>
        /// <value>
        /// Keywords filter value.
        /// </value>
        IFindReplaceTextParams Filter { get; set; }

        /// <summary>
        /// Gets a value indicating whether the tool box matches current filter.
        /// </summary>
        /// <value>
        ///   <c>true</c> if matches filter; otherwise, <c>false</c>.
        /// </value>
        Boolean MatchesFilter { get; }
    }
}

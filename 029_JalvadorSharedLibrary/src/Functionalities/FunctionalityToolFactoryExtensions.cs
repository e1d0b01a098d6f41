#region using

using System;
using System.Windows;

#endregion

namespace Jalvador.SharedLibrary.Functionalities
{
    public static class FunctionalityToolFactoryExtensions
    {
        /// <summary>
        ///     Adds a UI creator to the tool factory.
        /// </summary>
        /// <param name="factory">Tool factory base to add a UI creator for function components.</param>
        /// <param name="path">The path to the function component.</param>
        /// <param name="key">Key to the function component.</param>
        /// <param name="creator">Creator function of the function component.</param>
        /// <param name="fConfiguration">A functionality config for the function component.</param>
        /// <param name="settings">Function component accessibility settings. </param>
        public static void AddUICreator(this ToolFactoryBase factory, string path, string key, Func<object> creator,
                                        IFunctionalityConfiguration fConfiguration, IFunctionalityAccessibilityCheck settings)
        {
            // A null check allows every element; an element that is disabled or denied has any
            // earlier creator removed, so applying a configuration again updates the
            // registrations.
            if (fConfiguration.Enabled && (settings == null || settings.IsUIElementAccessible(key)))
            {
                var fi = settings as FunctionalityItem;

                // For a FunctionalityItem the creator is wrapped so each new UIElement takes its
                // stored order and visual group.
                if (fi != null)
                    factory.AddUICreator(path, key, () =>
                    {
                        object obj = creator();

                        var uiElement = obj as UIElement;
                        // A creator result that is not a UIElement is returned without the
                        // settings being applied.
                        if (uiElement != null)
                            fi.ApplyUIElementSettings(key, uiElement);

                        return obj;
                    });
                else
                    factory.AddUICreator(path, key, creator);
            }
            else
            {
                factory.RemoveUICreator(path, key);
            }
        }
    }
}

/*
 * Declares two attached properties for panel children. Blocks holds the tuning block names a child
 * depends on, and ElementVisibility holds the visibility to give that child once all those blocks
 * are supported. RefreshUIElement walks a panel's children and, for each child whose Blocks are
 * all in the supported list, copies its ElementVisibility into Visibility. Other children keep
 * whatever Visibility they already have.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace Jalvador.DrivesLib.Views.OnlineTuning
{
    public static class ManualTuningBlocks
    {
        public static readonly DependencyProperty BlocksProperty =
            DependencyProperty.RegisterAttached(
            "Blocks",
            typeof(IEnumerable<string>),
            typeof(ManualTuningBlocks),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsRender)
        );

        public static void SetBlocks(UIElement element, IEnumerable<string> value)
        {
            element.SetValue(BlocksProperty, value);
        }

        public static IEnumerable<string> GetBlocks(UIElement element)
        {
            return element.GetValue(BlocksProperty) as IEnumerable<string>;
        }

        /// <summary>
        /// Defaults to Visible, so a child that has Blocks but no ElementVisibility is shown when
        /// its blocks are supported.
        /// </summary>
        public static readonly DependencyProperty ElementVisibilityProperty =
            DependencyProperty.RegisterAttached(
            "ElementVisibility",
            typeof(Visibility),
            typeof(ManualTuningBlocks),
            new FrameworkPropertyMetadata(Visibility.Visible, FrameworkPropertyMetadataOptions.AffectsRender)
        );

        public static void SetElementVisibility(UIElement element, Visibility value)
        {
            element.SetValue(ElementVisibilityProperty, value);
        }

        public static Visibility GetElementVisibility(UIElement element)
        {
            return (Visibility)element.GetValue(ElementVisibilityProperty);
        }

        public static void RefreshUIElement(Panel parent, IEnumerable<string> supportedTuningBloks)
        {
            // Does nothing for a missing or empty panel or for an empty supported list.
            if (parent == null || parent.Children == null || parent.Children.Count == 0 || !supportedTuningBloks.Any()) return;

            foreach (var item in parent.Children)
            {
                UIElement element = item as UIElement;

                var tuningBlocks = GetBlocks(element);
                if (tuningBlocks != null)
                {
                    var blocksCount = tuningBlocks.Count();
                    if (blocksCount > 0)
                    {
                        // Tests that every listed block is supported. With supported {A, B, C},
                        // Blocks {A, B} gives 2 == 2 and is applied, while Blocks {A, D} gives 1
                        // and is skipped. Intersect removes duplicates, so Blocks {A, A} gives 1
                        // against 2 and is also skipped.
                        if (supportedTuningBloks.Intersect(tuningBlocks).Count() == blocksCount)
                        {
                            var visibility = GetElementVisibility(element);
                            element.Visibility = visibility;
                        }
                    }
                }
            }
        }
    }
}

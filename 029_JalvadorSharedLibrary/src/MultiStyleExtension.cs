/*
 * Builds one Style for XAML from two or three styles given by resource key. The constructors store
 * the keys in order. ProvideValue resolves each key as a static resource and merges each style
 * found into a fresh Style through the Merge extension, so setters from later keys are added after
 * those of earlier ones. The key "." stands for the type of the element the extension is set on. A
 * key that resolves to no Style stops the whole build with an exception.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using Jalvador.SharedLibrary.Properties;

namespace Jalvador.SharedLibrary
{
    [MarkupExtensionReturnType(typeof(Style))]
    public class MultiStyleExtension : MarkupExtension
    {
        /// <summary>
        /// Keys in the order given, which is also the order the styles are merged in.
        /// </summary>
        private List<object> resourceKeys;

        /// <summary>
        /// Initializes a new instance of the <see cref="MultiStyleExtension"/> class.
        /// </summary>
        /// <param name="key1"></param>
        /// <param name="key2"></param>
        public MultiStyleExtension(object key1, object key2)
        {
            if (key1 == null) throw new ArgumentNullException("key1");
            if (key2 == null) throw new ArgumentNullException("key2");
            resourceKeys = new List<object>();
            resourceKeys.Add(key1);
            resourceKeys.Add(key2);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="MultiStyleExtension"/> class.
        /// </summary>
        /// <param name="key1"></param>
        /// <param name="key2"></param>
        /// <param name="key3"></param>
        public MultiStyleExtension(object key1, object key2, object key3)
        {
            if (key1 == null) throw new ArgumentNullException("key1");
            if (key2 == null) throw new ArgumentNullException("key2");
            if (key2 == null) throw new ArgumentNullException("key2");
            resourceKeys = new List<object>();
            resourceKeys.Add(key1);
            resourceKeys.Add(key2);
            resourceKeys.Add(key3);
        }

        /// <summary>
        /// Returns an instance of Style
        /// </summary>
        /// <param name="serviceProvider"></param>
        /// <returns></returns>
        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            // Starts empty, so merging adds to this new style and leaves the source styles
            // unchanged.
            Style result = new Style();
            foreach (object resourceKey in resourceKeys)
            {
                Style style = null;
                // Retrieve target.
                object key = resourceKey;
                // The string "." is replaced by the target element's own type, so a style keyed by
                // that type can be combined with styles found by named keys.
                if (resourceKey is string && (string)resourceKey == ".")
                {
                    IProvideValueTarget service = (IProvideValueTarget)serviceProvider.GetService(typeof(IProvideValueTarget));
                    key = service.TargetObject.GetType();
                }
                if (key != null)
                {
                    // Resolved as a StaticResource reference at this point in the XAML would be; a
                    // resource that is not a Style gives null here.
                    style = new StaticResourceExtension(key).ProvideValue(serviceProvider) as Style;
                }
                if (style == null)
                {
                    // The message quotes the key as written, so "." appears as "." rather than as
                    // the type name.
                    throw new InvalidOperationException(Localizable.StrCouldNotFindStyleWithResourceKey
                                                        + (resourceKey?.ToString())
                                                        + ".");
                }

                result.Merge(style);
            }
            return result;
        }
    }
}

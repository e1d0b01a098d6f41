/*
 * Merges one WPF Style into another in place. The target type is narrowed first, then the source's
 * BasedOn chain is folded in, and then the source's own setters, triggers and resources are
 * appended.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using Jalvador.SharedLibrary.Properties;

namespace Jalvador.SharedLibrary
{
    public static class MultiStyleMethods
    {
        /// <summary>
        /// Concatenates <paramref name="style2"/> into <paramref name="style1"/>
        /// </summary>
        /// <param name="style1"></param>
        /// <param name="style2"></param>
        public static void Merge(this Style style1, Style style2)
        {
            if (style1 == null) throw new ArgumentNullException("style1");
            if (style2 == null) throw new ArgumentNullException("style2");
            // Adopts the source's target type only when it is the same or more derived: Control
            // then Button gives Button, and otherwise the type stays.
            if (style1.TargetType.IsAssignableFrom(style2.TargetType))
                style1.TargetType = style2.TargetType;
            if (style2.BasedOn != null)
                MultiStyleMethods.Merge(style1, style2.BasedOn);
            foreach (SetterBase setter in style2.Setters)
                style1.Setters.Add(setter);
            foreach (TriggerBase trigger in style2.Triggers)
                style1.Triggers.Add(trigger);
            foreach (object key in style2.Resources.Keys)
                style1.Resources[key] = style2.Resources[key];
        }
    }
}

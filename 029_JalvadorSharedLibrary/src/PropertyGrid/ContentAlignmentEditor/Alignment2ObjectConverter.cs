/*
 * Maps a bound value to one of eleven configured content objects and back, for a two-way WPF
 * binding. Each of the nine grid positions, plus zoom and stretch, has two properties: a Value
 * property, which is the bound value that selects it, and a Content property, which is the object
 * shown for it. Convert tests the Value properties in a fixed order and returns the Content paired
 * with the first match. ConvertBack does the reverse by testing the Content properties in the same
 * order and returning the paired Value.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace Jalvador.SharedLibrary.PropertyGrid.ContentAlignmentEditor
{
    public class Alignment2ObjectConverter : IValueConverter
    {
        public object TopLeftValue
        { get; set; }

        public object TopCenterValue
        { get; set; }

        public object TopRightValue
        { get; set; }

        public object MiddleLeftValue
        { get; set; }

        public object MiddleCenterValue
        { get; set; }

        public object MiddleRightValue
        { get; set; }

        public object BottomLeftValue
        { get; set; }

        public object BottomCenterValue
        { get; set; }

        public object BottomRightValue
        { get; set; }

        public object ZoomValue
        { get; set; }

        public object StretchValue
        { get; set; }

        public object TopLeftContent
        { get; set; }

        public object TopCenterContent
        { get; set; }

        public object TopRightContent
        { get; set; }

        public object MiddleLeftContent
        { get; set; }

        public object MiddleCenterContent
        { get; set; }

        public object MiddleRightContent
        { get; set; }

        public object BottomLeftContent
        { get; set; }

        public object BottomCenterContent
        { get; set; }

        public object BottomRightContent
        { get; set; }

        public object ZoomContent
        { get; set; }

        public object StretchContent
        { get; set; }

        /// <summary>
        /// When true, Convert compares value.ToString() against the Value properties, so a Value
        /// property holding the string form can match a bound non-string value. ConvertBack is not
        /// affected and still returns the stored Value object.
        /// </summary>
        public bool ConvertValueToString
        { get; set; }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A null source yields UnsetValue, so the binding falls back to its fallback or
            // default value instead of showing any content.
            if (value == null)
            {
                return DependencyProperty.UnsetValue;
            }

            object result = null;

            object compareValue = ConvertValueToString ? value.ToString() : value;

            // The first match wins: if two Value properties hold equal values, the later pair can
            // never be returned. Equals is called on the compared value, so Value properties left
            // null never match.
            if (compareValue.Equals(TopLeftValue))
            {
                return TopLeftContent;
            }

            if (compareValue.Equals(TopCenterValue))
            {
                return TopCenterContent;
            }

            if (compareValue.Equals(TopRightValue))
            {
                return TopRightContent;
            }

            if (compareValue.Equals(MiddleLeftValue))
            {
                return MiddleLeftContent;
            }

            if (compareValue.Equals(MiddleCenterValue))
            {
                return MiddleCenterContent;
            }

            if (compareValue.Equals(MiddleRightValue))
            {
                return MiddleRightContent;
            }

            if (compareValue.Equals(BottomLeftValue))
            {
                return BottomLeftContent;
            }

            if (compareValue.Equals(BottomCenterValue))
            {
                return BottomCenterContent;
            }

            if (compareValue.Equals(BottomRightValue))
            {
                return BottomRightContent;
            }

            if (compareValue.Equals(ZoomValue))
            {
                return ZoomContent;
            }

            if (compareValue.Equals(StretchValue))
            {
                return StretchContent;
            }

            // When no pair matched, null is returned, unlike the null-input case above.
            return result;
        }
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Contents are compared with Equals on the incoming object, which is reference
            // identity for objects that don't override it. A null value, or one matching no
            // Content, yields UnsetValue, which tells the binding not to update the source.
            if (value != null)
            {
                if (value.Equals(TopLeftContent))
                {
                    return TopLeftValue;
                }
                if (value.Equals(TopCenterContent))
                {
                    return TopCenterValue;
                }
                if (value.Equals(TopRightContent))
                {
                    return TopRightValue;
                }
                if (value.Equals(MiddleLeftContent))
                {
                    return MiddleLeftValue;
                }
                if (value.Equals(MiddleCenterContent))
                {
                    return MiddleCenterValue;
                }
                if (value.Equals(MiddleRightContent))
                {
                    return MiddleRightValue;
                }
                if (value.Equals(BottomLeftContent))
                {
                    return BottomLeftValue;
                }
                if (value.Equals(BottomCenterContent))
                {
                    return BottomCenterValue;
                }
                if (value.Equals(BottomRightContent))
                {
                    return BottomRightValue;
                }

                if (value.Equals(ZoomContent))
                {
                    return ZoomValue;
                }
                if (value.Equals(StretchContent))
                {
                    return StretchValue;
                }
            }
            return DependencyProperty.UnsetValue;
        }
    }
}

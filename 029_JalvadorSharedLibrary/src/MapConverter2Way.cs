/*
 * A two-way binding converter backed by a dictionary. Convert looks values up in Map, and
 * ConvertBack looks them up in a reverse dictionary that is rebuilt each time Map is assigned. A
 * missing map, a value of the wrong type or a key that is not found all give
 * DependencyProperty.UnsetValue, so the binding falls back to its FallbackValue or default.
 * Entries added to the dictionary after it was assigned are not seen by ConvertBack until Map is
 * assigned again.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Collections.Generic;
using System.Windows.Controls;
using Jalvador.BaseLib;

namespace Jalvador.SharedLibrary
{
    ///<summary>
    ///Maps between two generic types
    ///</summary>
    public class MapConverter2Way<TIn,TOut>
        : IValueConverter
    {
        private IDictionary<TIn, TOut> _dictionary;
        /// <summary>
        /// Reverse lookup from TOut to TIn; it is null exactly when Map is null.
        /// </summary>
        private Dictionary<TOut, TIn> _reversed;

        public IDictionary<TIn, TOut> Map
        {
            get
            {
                return _dictionary;
            }
            
            set
            {
                _dictionary = value;

                // Clearing before refilling keeps keys from a previously assigned map from
                // lingering in the reused reverse dictionary.
                if (_reversed != null)
                    _reversed.Clear();

                if (_dictionary != null)
                {
                    if (_reversed == null)
                        _reversed = new Dictionary<TOut, TIn>(_dictionary.Count);

                    foreach (var kvp in _dictionary)
                    {
                        // if two or more TIn map to the same TOut, the last one wins
                        _reversed[kvp.Value] = kvp.Key;
                    }
                }
                else
                    _reversed = null;
            }
        }

        // mimic the non-generic stuff (targetType is ignored)
        object IValueConverter.Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (Map == null)
                return DependencyProperty.UnsetValue;
            else 
            {
                TOut outcome;
                // A null value fails this type test even when TIn is a reference type, so null
                // input always gives UnsetValue.
                if (value is TIn)
                {
                    var tin = (TIn)value;
                    if ( Map.TryGetValue( tin, out outcome))
                        return outcome;
                    else
                        return DependencyProperty.UnsetValue;
                }
                else
                    return DependencyProperty.UnsetValue;
            }
        }

        object IValueConverter.ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The reverse dictionary is tested rather than Map because ConvertBack reads only from
            // it.
            if (_reversed == null)
                return DependencyProperty.UnsetValue;
            else
            {
                TIn intin;
                if (value is TOut)
                {
                    var tin = (TOut)value;
                    if (_reversed.TryGetValue(tin, out intin))
                        return intin;
                    else
                        return DependencyProperty.UnsetValue;
                }
                else
                    return DependencyProperty.UnsetValue;
            }
        }
    }
}

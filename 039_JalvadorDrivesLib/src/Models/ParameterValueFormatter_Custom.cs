/*
 * Turns an integer drive value into localized text. The format string builds a resource key from
 * the number, and each resource manager is asked in turn; the first non-empty string wins.
 * Anything else returns the input unchanged.
 */
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.Resources;
using System.Text;
using Jalvador.SharedLibrary;
using Jalvador.CommunicationsLibrary;
using System;

namespace Jalvador.DrivesLib.Models
{
    public class ParameterValueFormatter_Custom: IParameterValueFormatter
    {
        private string _format;
        private IEnumerable<ResourceManager> _resourceManagers;

        /// <summary>
        /// Length of the text of Int32.MinValue, 11 characters, the longest an int can print.
        /// </summary>
        public int MaximumSymbols { get; } = Int32.MinValue.ToString().Length;
        public ParameterValueFormatter_Custom(string format, IEnumerable<ResourceManager> resourceManagers)
        {
            _format = format;
            _resourceManagers = resourceManagers;
        }
        public string FormatValue(string driveValue)
        {
            if (string.IsNullOrEmpty(driveValue)) return string.Empty;
            
            int x = 0;
            // Non-integer text such as "1.5" falls through and is returned as given.
            if (int.TryParse(driveValue, out x))
            {
                if (!string.IsNullOrEmpty(_format))
                {
                    if (_resourceManagers != null)
                    {
                        foreach(var manager in _resourceManagers)
                        {
                            // A bad format or a failing lookup moves on to the next manager
                            // instead of failing the call.
                            try
                            {
                                // Example: format "Code_{0}" and value 7 give the key "Code_7".
                                string productCode = string.Format(_format, x);
                                string target = manager.GetString(productCode);

                                if (!string.IsNullOrEmpty(target))
                                {
                                    return target;
                                }
                            }
                            catch (Exception)
                            {

                            }
                        }
                    }
                }
            }

            return driveValue;
        }

        public string ParseValue(string displayValue)
        {
            throw new InvalidOperationException();
        }
    }
}

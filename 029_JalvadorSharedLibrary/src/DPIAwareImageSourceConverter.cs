/*
 * Turns a string written in XAML into an image source. The string comes from the constructor or
 * from Source, and is handed to a stock ImageSourceConverter each time the markup is evaluated.
 */
using System;
using System.Windows;
using System.Windows.Media;
using System.Xaml;
using System.Xaml.Schema;
using System.Windows.Markup;
using System.Threading;
using System.ComponentModel;

namespace Jalvador.SharedLibrary
{
    public class DPIAwareImageSourceConverter : MarkupExtension
    {

        #region Source property ("constructor property")

        string _source;

        /// <summary>
        /// Maps Source to the one-argument constructor, so XAML writers can emit the short
        /// positional form.
        /// </summary>
        [ConstructorArgument("source")]
        public string Source
        {
            get { return _source; }
            set { _source = value; }
        }

        #endregion

        public DPIAwareImageSourceConverter()
        {
        } // default constructor

        public DPIAwareImageSourceConverter(string source)
        {
            _source = source;
        } // constructor

        ImageSourceConverter _converter = new ImageSourceConverter();

        #region ProvideValue

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            // A provider that is not a type descriptor context gives null here, and the conversion
            // then runs without a context.
            ITypeDescriptorContext context = serviceProvider as ITypeDescriptorContext;
            string source = Source;
            return _converter.ConvertFrom(context, Thread.CurrentThread.CurrentUICulture, source);
        } // ProvideValue

        #endregion

    } // class

} // namespace

/*
 * Chooses a DataTemplate by comparing the item with up to three configured values, checked in
 * order 0, 1, 2 with object.Equals, and falls back to DefaultTemplate when none match.
 */
using System.Windows;
using System.Windows.Controls;

namespace Jalvador.SharedLibrary
{
    public class ComparerDataTemplateSelector : DataTemplateSelector
    {
        public object Value0
        {
            get { return _v0; }
            // Setting a value marks its slot as used, so null can be a match target. A slot that
            // was never set is skipped, even for a null item.
            set { _v0 = value; _has0 = true; }
        }
        public DataTemplate Template0 { get; set; }
        public object Value1
        {
            get { return _v1; }
            set { _v1 = value; _has1 = true; }
        }
        public DataTemplate Template1 { get; set; }

        public object Value2
        {
            get { return _v2; }
            set { _v2 = value; _has2 = true; }
        }
        public DataTemplate Template2 { get; set; }
        public DataTemplate DefaultTemplate { get; set; }

        private object _v0;
        private object _v1;
        private object _v2;
        private bool _has0 = false;
        private bool _has1 = false;
        private bool _has2 = false;

        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            // The first match wins, so if two values are equal the earlier template is used. Types
            // must agree: a Value0 of the string "1" does not match an int item 1.
            if (_has0 && object.Equals(_v0, item))
                return Template0;
            if (_has1 && object.Equals(_v1, item))
                return Template1;
            if (_has2 && object.Equals(_v2, item))
                return Template2;

            return DefaultTemplate;
        }
    }
}

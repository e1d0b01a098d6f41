/*
 * Picks a style for an item by matching it against up to three configured values, and falls back
 * to DefaultStyle when none match. Each ValueN setter stores the value and also records a type:
 * the value itself when it is a Type, otherwise its runtime type. SelectStyle tests the slots in
 * the order 0, 1, 2 and returns the style of the first match.
 */
using System.Windows;
using System.Windows.Controls;

namespace Jalvador.SharedLibrary
{    
    public class ComparerStyleSelector : StyleSelector
    {
        private object _v0, _v1, _v2;
        /// <summary>
        /// Assigning null to a ValueN property leaves the type recorded earlier in place.
        /// </summary>
        private System.Type _t0, _t1, _t2;

        public object Value0
        {
            get => _v0;
            set
            {
                _v0 = value;
                if (_v0 != null)
                {
                    // Value0 = typeof(Button) records Button, so a Button or any subclass matches,
                    // while Value0 = 5 records Int32, so any boxed int matches.
                    _t0 = _v0 is System.Type ? _v0 as System.Type : _v0.GetType();
                }

            }
        }
        public Style Style0 { get; set; }
        public object Value1
        {
            get => _v1;
            set
            {
                _v1 = value;
                if (_v1 != null)
                {
                    _t1 = _v1 is System.Type ? _v1 as System.Type : _v1.GetType();
                }
            }
        }
        public Style Style1 { get; set; }
        public object Value2
        {
            get => _v2;
            set
            {
                _v2 = value;
                if (_v2 != null)
                {
                    _t2 = _v2 is System.Type ? _v2 as System.Type : _v2.GetType();
                }
            }
        }
        public Style Style2 { get; set; }
        public Style DefaultStyle { get; set; }

       
        
        

        public override Style SelectStyle(object item, DependencyObject container)
        {
            System.Type type = null;
            if (item != null)
            {
                type = item.GetType();
            }

            // A slot matches on reference equality or on type assignability. A null item equals an
            // unset slot, so with Value0 unset a null item gets Style0.
            if (item == _v0 || (type != null && _t0 != null && _t0.IsAssignableFrom(type)))
            {
                return Style0;
            }
            
            
            if (item == _v1 || (type != null && _t1 != null && _t1.IsAssignableFrom(type)))
            {
                return Style1;
            }
                
            
            
            if (item == _v2 || (type != null && _t2 != null && _t2.IsAssignableFrom(type)))
            {
                return Style2;
            }
            


            // Reached only when none of the three slots match.
            return DefaultStyle;
        }
    }
}

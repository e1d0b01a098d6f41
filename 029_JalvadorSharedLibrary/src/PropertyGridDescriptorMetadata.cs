using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Data;
using System.Windows.Markup;

namespace Jalvador.SharedLibrary
{
    /// <summary>
    /// Converts DescriptorData into the object which must be used as a property value being placed into property table
    /// </summary>
    public class PropertyGridDescriptorValueConverter : Jalvador.BaseLib.Singleton<PropertyGridDescriptorValueConverter>, IValueConverter
    {
        /// <summary>
        /// Converts DescriptorData into the object which must be used as a property value being placed into property table.
        /// </summary>
        /// <param name="value">Value to be transformed; in our case it is DescriptorData</param>
        /// <param name="targetType">The desired return type; in our case it is typeof(Object)</param>
        /// <param name="parameter">A parameter for this function; in our case it is not used and valued as null</param>
        /// <param name="culture">A culture info object</param>
        /// <returns>Converted value</returns>
        Object IValueConverter.Convert(Object value, Type targetType, Object parameter, System.Globalization.CultureInfo culture)
        {
            // Both directions share one conversion, since the grid passes the value through
            // unchanged when the target is Object.
            return TypeConverter(value, targetType);
        }

        /// <summary>
        /// Converts a DescriptorData into the object required by the Descriptor member
        /// </summary>
        /// <param name="value">Value to be transformed; in our case it is DescriptorData</param>
        /// <param name="targetType">The desired return type; in our case it is typeof(Object)</param>
        /// <param name="parameter">A parameter for this function; in our case it is not used and valued as null</param>
        /// <param name="culture">A culture info object</param>
        /// <returns>Converted value</returns>
        Object IValueConverter.ConvertBack(Object value, Type targetType, Object parameter, System.Globalization.CultureInfo culture)
        {
            return TypeConverter(value, targetType);
        }

        /// <summary>
        /// Converts value to targetType using TypeConverter
        /// </summary>
        /// <param name="value">Value to be transformed</param>
        /// <param name="targetType">The desired return type</param>
        /// <returns>Converted value or DependencyProperty.UnsetValue if converter is not found</returns>
        static Object TypeConverter(Object value, Type targetType)
        {
            // Null and Object targets pass through untouched, so no converter lookup happens for
            // the common property-grid binding.
            if ((value == null) ||
                (targetType == typeof(Object)))
                return value;
            // The converter of the runtime value is tried first; when it cannot produce targetType,
            // the converter of targetType is asked to convert from the value instead.
            System.ComponentModel.TypeConverter converter = TypeDescriptor.GetConverter(value);
            if (converter != null && converter.CanConvertTo(targetType))
                return converter.ConvertTo(value, targetType);
            converter = TypeDescriptor.GetConverter(targetType);
            if (converter != null && converter.CanConvertFrom(value.GetType()))
                return converter.ConvertFrom(value);
            // UnsetValue tells the binding to fall back to its default instead of applying null.
            return DependencyProperty.UnsetValue;
        }
    }

    /// <summary>
    /// Это свойства место котоых зжанимает template. Шаблон нельзя назначить на основную ветку дерева, 
    /// которая создается шаблоном, поэтому он сидит здесь.
    /// </summary>        
    [ContentProperty("EditorTemplate")]
    [DefaultProperty("EditorTemplate")]
    public class PropertyGridDescriptorMetadata
    {
        #region Public Interface
        /// <summary>
        /// Property Name an appropriate PropertyGridString with 
        /// empty resultname and any args defined in the tableEntries 
        /// collection are created thereby a property will be added 
        /// at the first column of the PropertyGrid 
        /// </summary>        
        public String Name { get; set; }

        /// <summary>
        /// Свойство для установки отображаемого имени свойства. Если оно пустое, 
        /// то выводится имя свойства, отображаемого в PropertyGrid.
        /// </summary>            
        public String DisplayName { get; set; }

        /// <summary>
        /// Элемент, используемый для отображения PropertyName. В качестве него может выступать ContentPresenter 
        /// </summary>
        public DataTemplate DisplayNameTemplate { get; set; }

        /// <summary>
        /// Описание свойства, которое выводится под PropertyGrid в случае, 
        /// когда MPSettigs.PropertyGridDescriptionHeight == 0
        /// </summary>
        public String Description { get; set; }

        /// <summary>
        /// Свойство для группировки свойств по категориям
        /// </summary>            
        public String Category { get; set; }

        /// <summary>
        /// Свойство позволяет сортировать свойства вывод в PropertyGridth
        /// </summary>
        public Int32 SortOrder { get; set; }

        /// <summary>
        /// Template which is used for editing the property.<para></para>
        /// Тип редактора определяется внешним содержимым шаблона. Можно использовать
        /// любой, даже какой-нибудь свой элемент, внутри должен быть только один дочерний
        /// элемент.
        /// В контрol PropertyGridString стоят
        /// контроллеры, которые можно использовать даже не назначая им шаблон. О них
        /// написано в классе PropertyGridString.
        /// <para></para>
        /// см. также PropertyGridString
        /// </summary>
        public DataTemplate EditorTemplate { get; set; }

        /// <summary>
        /// Тип используемый для получения TypeConverter
        /// </summary>
        public Type Type
        {
            get;
            set;
        }

        /// <summary>
        /// All helper members below forward to this descriptor and do nothing, or return null or
        /// false, while it is unset.
        /// </summary>
        virtual public PropertyItemDescriptorWithMetadata Descriptor { get; set; }

        /// <summary>
        /// Получает значение свойства, если доступен PropertyDescriptor
        /// </summary>
        virtual public object GetHelper()
        {
            if (Descriptor != null) return Descriptor.BaseValue;
            else return null;
        }

        /// <summary>
        /// Устанавливает значение свойства, если доступен PropertyDescriptor
        /// </summary>
        virtual public void SetHelper(object value)
        {
            if (Descriptor != null) Descriptor.BaseValue = value;
        }

        /// <summary>
        /// Возвращает True если из возможно сбросить значение, false если нельзя
        /// </summary>
        public virtual bool CanResetValue
        {
            get
            {
                // Reset is offered only when a descriptor is attached and it reports that reset is
                // allowed.
                return (Descriptor != null && Descriptor.BaseCanResetValue);
            }
        }

        /// <summary>
        /// Сбрасывает значение свойства, если это позволено dependency property.
        /// </summary>
        virtual public void ResetValue()
        {
            if (Descriptor != null) Descriptor.BaseResetValue();
        }
        #endregion    
    }        
}

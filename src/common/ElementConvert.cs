/*
 * Links a radio button's IsChecked to a source value by comparing the value with the binding's
 * ConverterParameter, and writes the parameter back as an int when the button is checked.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace dormevik.common
{
    /// <summary>
    /// 和单选框绑定，随便定义些字符串让他们关联起来
    /// </summary>
    class ElementConvert : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Both sides are compared as strings, so value 2 with parameter "2" gives true; a null
            // parameter throws.
            return value != null && value.ToString() == parameter.ToString();
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            bool isCheck = (bool)value;
            if (!isCheck)
            {
                // Returning DoNothing for an unchecked button leaves the source unchanged, so only
                // the newly checked button writes its value.
                return Binding.DoNothing;
            }
            // The parameter must be an integer string, or int.Parse throws.
            return int.Parse(parameter.ToString());
        }
    }
}

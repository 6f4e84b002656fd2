using System;
using System.Globalization;
using Common.Properties;

namespace Common.Converters
{
    /// <summary>
    /// Gives a session type's text from the resources.
    /// </summary>
    public class TypeConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return Resources.ResourceManager.GetString("type_" + value.ToString().ToLower(), Resources.Culture);
        }
    }
}

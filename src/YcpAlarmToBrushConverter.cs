/*
 * Two multi-value converters turn a point's alarm flag and value text into a row brush. Red means
 * alarming, gray means the value text marks the reading as unavailable, and lime green covers
 * everything else.
 */
using System;
using System.Linq;
using System.Windows.Media;
using System.Windows.Data;
using System.Globalization;

namespace AlarmCenter.GWUserControlLibrary
{
    /// <summary>
    /// Ycp rows turn gray when the value text contains an asterisk.
    /// </summary>
    public class YcpAlarmToBrushConverter : IMultiValueConverter
    {
        public object Convert(object[] value, Type targetType, object parameter, CultureInfo culture)
        {
            // value[0] must be a bool and value[1] non-null, or the cast or ToString throws. The
            // alarm flag outranks the gray test.
            bool bIsAlarming = (bool)value[0];
            string valueText = value[1].ToString();
            // A new brush is built on each call, so every bound element gets its own instance.
            SolidColorBrush brush = new SolidColorBrush();
            if (bIsAlarming)
                brush.Color = Colors.Red;
            else if (valueText.Contains('*'))
                brush.Color = Colors.Gray;
            else 
                brush.Color = Colors.LimeGreen;
            return brush;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            // The converter only goes one way, so bindings using it must not write back.
            throw new NotSupportedException();
        }
    }
    /// <summary>
    /// Yxp rows turn gray when the value text starts with "unknow"; otherwise the same precedence
    /// as the Ycp converter applies.
    /// </summary>
    public class YxpAlarmToBrushConverter : IMultiValueConverter
    {
        public object Convert(object[] value, Type targetType, object parameter, CultureInfo culture)
        {
            bool bIsAlarming = (bool)value[0];
            string valueText = value[1].ToString();
            SolidColorBrush brush = new SolidColorBrush();
            if (bIsAlarming)
                brush.Color = Colors.Red;
            else if (valueText.StartsWith("unknow"))
                brush.Color = Colors.Gray;
            else
                brush.Color = Colors.LimeGreen;
            return brush;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}

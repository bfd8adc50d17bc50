/*
 * Turns a nullable bool into a localized display string for a WPF binding, with a separate
 * resource string for false, true and null; it converts one way only.
 */
using ICSharpCode.Core;
using System;
using System.Text;
using System.Windows.Data;

namespace AlarmCenter.GWUserControlLibrary.EquipValue
{
    public class IsBuFang2DescStringConverter : IValueConverter
    {

        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            string ret = "";

            switch ((bool?)value)
            {
                case false:
                    ret = ResourceService.GetString("AlarmCenter.BuFangState.CheFang");
                    break;
                case true:
                    ret = ResourceService.GetString("AlarmCenter.BuFangState.BuFang");
                    break;
                // Only null reaches this branch, because a boxed bool is always true or false, and
                // a value of any other type makes the cast above throw.
                default:
                    ret = ResourceService.GetString("AlarmCenter.BuFangState.PatialBuFang");
                    break;
            }

            return ret;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Bindings that use this converter must be one-way, since any write-back throws.
            throw new NotSupportedException();
        }

        #endregion
    }

}

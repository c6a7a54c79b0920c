/*
 * WPF converter that shows a target flag as "target" or "decoy" and maps that text back to the
 * flag.
 */
using System;
using System.Windows.Data;

namespace pBuild
{
    public class DataGrid_Converter_TargetDecoy : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // value is cast directly, so it must be a boxed bool.
            if ((bool)value)
            {
                return "target";
            }
            else
            {
                return "decoy";
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            string s = value as string;
            // Any text other than exactly "target", null included, converts back to false.
            if (s == "target")
            {
                return true;
            }
            else
            {
                return false;
            }
        }
    }
}

/*
 * Two-way WPF binding converter between a label index held as a numeric string and its display
 * name in Config_Help.label_name.
 */
using System;
using System.Windows.Data;

namespace pBuild
{
    public class DataGrid_Converter_LabelName : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            string s1 = value as string;
            if (s1 == null)
            {
                return null;
            }
            try
            {
                return Config_Help.label_name[int.Parse(s1)];
            }
            catch (Exception)
            {
                // Text that is not a number, or an index outside label_name, is shown unchanged.
                return s1;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            string s1 = value as string;
            for (int i = 0; i < Config_Help.label_name.Length; i++)
            {
                if (Config_Help.label_name[i] == s1)
                {
                    // When names repeat, the first match wins.
                    return i.ToString();
                }
            }
            // A name not found in label_name falls back to index "1".
            return "1";
        }
    }
}

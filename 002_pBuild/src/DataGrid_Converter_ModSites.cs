/*
 * WPF converter that rewrites modification-site strings made of position,name#labelIndex; triples
 * into position,name(labelName); for display, and turns edited text back into the index form,
 * using Config_Help.label_name.
 */
using System;
using System.Linq;
using System.Windows.Data;

namespace pBuild
{
    public class DataGrid_Converter_ModSites : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            string s1 = value as string;
            if (s1 == null)
            {
                return null;
            }
            if (!s1.Contains("#"))
            {
                // A string without '#' carries no label and passes through as-is.
                return s1;
            }
            string ret = "";
            string[] substring = s1.Split(new char[] { ',', '#', ';' }, StringSplitOptions.RemoveEmptyEntries);
            // Each triple ends at i. Example: "3,Oxidation[M]#1;" splits into 3, Oxidation[M] and
            // 1, and becomes "3,Oxidation[M](" + label_name[1] + ");".
            for (int i = 2; i < substring.Length; i += 3)
            {
                ret += (substring[i - 2] + "," + substring[i - 1] + "(" + Config_Help.label_name[int.Parse(substring[i])] + ");");
            }
            return ret;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            string s1 = value as string;
            string ret = "";
            // Parentheses are split points here, so every third token is the label name.
            string[] substring = s1.Split(new char[] { ',','(',')',';' }, StringSplitOptions.RemoveEmptyEntries);
            for (int i = 2; i < substring.Length; i += 3)
            {
                // A label name that is not in label_name keeps index 0.
                int index = 0;
                for (int j = 0; j < Config_Help.label_name.Length; j++)
                {
                    if (Config_Help.label_name[j] == substring[i])
                    {
                        index = j;
                        break;
                    }
                }
                ret += (substring[i - 2] + "," + substring[i - 1] + "#" + index + ";");
            }
            return ret;
        }
    }
}

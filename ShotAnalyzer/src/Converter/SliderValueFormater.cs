/*
 * Provides WPF value converters: one maps a number to a 0 or 1 row flag in blocks of ten, and the
 * others format a number as text with one decimal place, no decimals, or two invariant-culture
 * decimals. All of them return null from ConvertBack.
 */
using System;
using System.Windows.Data;
using ShotAnalyzer.BLL;

namespace ShotAnalyzer.Converter
{
    public class NrRowBackgroundConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            try
            {
                int val = int.Parse(value.ToString());

                // Groups 1 to 10 and 21 to 30 return 1, while 11 to 20 and 31 to 40 return 0.
                // Multiples of ten are tested with val-1 so that each one joins the block below
                // it: 10 gives (9/10)%2 = 0 and returns 1, and 20 gives 1 and returns 0. Zero also
                // returns 1.
                if ((val % 10 != 0 && (val / 10) % 2 == 0) || (val % 10 == 0 && ((val - 1) / 10) % 2 == 0))
                {
                    return 1;
                }
            }
            catch (Exception)
            {
                // A null value or non-integer text throws during parsing, and this maps it to 0.
                return 0;
            }

            return 0;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return null;
        }
    }

    public class SliderValueFormater : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            try
            {
                double val = ProviderFactory.Instance.CalcProvider.ConvertToDouble(value.ToString());

                // String.Format without a provider uses the thread's current culture rather than
                // the culture argument, so the decimal separator follows it.
                return string.Format("{0:F1}", val);
            }
            catch (Exception)
            {
                return "";
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return null;
        }
    }
    
    public class SliderIntValueFormater : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            try
            {
                double val = ProviderFactory.Instance.CalcProvider.ConvertToDouble(value.ToString());

                return string.Format("{0:F0}", val);
            }
            catch (Exception)
            {
                return "";
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return null;
        }
    }

    public class SliderAnimationValueFormater : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            try
            {
                double val = ProviderFactory.Instance.CalcProvider.ConvertToDouble(value.ToString());

                // The invariant culture always gives a dot separator and two decimals, so 3.456
                // becomes "3.46".
                return val.ToString("0.00", System.Globalization.CultureInfo.InvariantCulture);
            }
            catch (Exception)
            {
                return "";
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return null;
        }
    }
}

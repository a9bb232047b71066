/*
 * WPF binding converter that multiplies the bound value by the converter parameter, each turned
 * into a double by the shared calc provider.
 */
using System;
using System.Windows.Data;
using System.Windows;
using System.Globalization;
using ShotAnalyzer.BLL;

namespace ShotAnalyzer.Converter
{
    public class PercentConverter : IValueConverter
    {
        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter,
            System.Globalization.CultureInfo culture)
        {
            // Any failure, including a null value or parameter, yields a boxed int 0; if the two
            // convert to 0.25 and 200, the result is 50.
            try
            {
                return ProviderFactory.Instance.CalcProvider.ConvertToDouble(value.ToString()) * ProviderFactory.Instance.CalcProvider.ConvertToDouble(parameter.ToString());
            }
            catch
            {
                return 0;
            }

        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // No reverse conversion; every input gives null.
            return null;
        }

        #endregion

    }
}

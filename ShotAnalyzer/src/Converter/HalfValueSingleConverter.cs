/*
 * Halves a bound value for WPF data binding. The single-value Convert returns value / 2. The array
 * overload returns (values[0] - values[1]) / 2. In both overloads every exception, including a
 * cast from a non-double box, is swallowed and 0 is used instead.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace ShotAnalyzer.Converter
{
    /// <summary>
    /// Konvertiert einen übergebenen Wert (bzw. die Differenz der beiden übergebnen Werte) auf die Hälfte.
    /// </summary>
    public class HalfValueSingleConverter : IValueConverter
    {
        /// <summary>
        /// Konvertiert den übergebenen Wert.
        /// </summary>
        /// <remarks>Ignoriert den 3. Parameter.</remarks>
        public object Convert(object[] values, Type targetType,
            object parameter, CultureInfo culture)
        {
            double totalWidth = 0;
            double width = 0;

            try
            {
                if (values == null || values.Length < 2)
                {
                    throw new ArgumentException("HalfValueConverter expects 2 double values to be passed in this order -> totalWidth, width", "values");
                }
                // If this cast succeeds but the next one fails, width stays 0, so {300.0, "x"}
                // yields 150, while {300.0, 100.0} yields 100.
                totalWidth = (double)values[0];
                width = (double)values[1];
            }
            catch (Exception)
            {
            }

            return (totalWidth - width) / 2;
        }

        /// <summary>
        /// Konvertiert den übergebenen Wert.
        /// </summary>
        /// <remarks>Ignoriert den 2. Parameter.</remarks>
        public object Convert(object value, Type targetType,
            object parameter, CultureInfo culture)
        {

            double totalWidth = 0;
            
            try
            {
                if (value == null)
                {
                    throw new ArgumentException("HalfValueSingleConverter ");
                }
                totalWidth = (double)value;
                // A boxed 250.0 yields 125.0; null or a boxed int falls through to the boxed int
                // 0, not a double.
                return totalWidth / 2;
            }
            catch (Exception)
            {
            }

            return 0;
        }

        public object ConvertBack(object value, Type targetType,
            object parameter, CultureInfo culture)
        {
            // Any attempt to convert back throws, so only the source-to-target direction works.
            throw new NotImplementedException();
        }
    }
}

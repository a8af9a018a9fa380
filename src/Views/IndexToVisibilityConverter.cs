/*
 * Shows or hides an element by comparing a bound int with a number given as the converter
 * parameter.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace Cyretra.Backup.Uil.MiBackup.Views
{
    /// <summary>
    /// Visible when the bound number equals the converter parameter (e.g. CurrentIndex and "1"),
    /// otherwise collapsed.
    /// </summary>
    public class IndexToVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            int vWanted;
            // Only a boxed int qualifies: a long, a null, or a parameter that is not integer text
            // all give Collapsed. The parameter is parsed with the invariant culture, so "2"
            // against a value of 2 gives Visible.
            if (value is int && parameter != null && int.TryParse(parameter.ToString(), NumberStyles.Integer, CultureInfo.InvariantCulture, out vWanted) && (int)value == vWanted)
            {
                return Visibility.Visible;
            }
            return Visibility.Collapsed;
        }

        /// <summary>
        /// One-way only.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}

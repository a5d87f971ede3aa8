/*
 * WPF value converter that shows an element when the bound bool is false and hides it when the
 * bool is true. UseCollapsedValue chooses Collapsed rather than Hidden as the hidden state.
 */
using System;
using System.Windows;
using System.Windows.Data;

namespace MPSimulator.Converters
{
    public class InverseBooleanToVisibilityConverter : IValueConverter
    {
        public InverseBooleanToVisibilityConverter()
        {
            UseCollapsedValue = false;
        }

        public bool UseCollapsedValue { get; set; }

        #region Implementation of IValueConverter

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            Visibility collapse = UseCollapsedValue ? Visibility.Collapsed : Visibility.Hidden;

            // A value that is not a bool, null included, gives Visible.
            if (!(value is bool)) return Visibility.Visible;

            var v = (bool)value;

            return v ? collapse : Visibility.Visible;
        }

        /// <summary>
        /// Hidden and Collapsed both map back to true and Visible to false; a value that is not a
        /// Visibility returns true.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value is Visibility)
            {
                switch ((Visibility)value)
                {
                    case Visibility.Hidden:
                    case Visibility.Collapsed:
                        return true;
                    case Visibility.Visible:
                        return false;
                    default:
                        throw new ArgumentException("Unexpected value of Visibility.");
                }
            }

            return true;
        } 

        #endregion
    }
}

/*
 * Maps a LogMessageSeverity to a solid brush: red for Error and Fatal, orange for Warning and
 * transparent for Info. Any other severity, and any value that is not a severity, gives white.
 * Conversion is one-way, and ConvertBack throws NotImplementedException.
 */
using System;
using System.Windows.Data;
using System.Windows.Media;
using MPReplay.Enums;

namespace MPSimulator.Converters
{
    public class SeverityToBrushConverter : IValueConverter
    {
        #region Implementation of IValueConverter

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            var color = Colors.White;
            if (value is LogMessageSeverity)
            {
                switch ((LogMessageSeverity) value)
                {
                    case LogMessageSeverity.Error:
                    case LogMessageSeverity.Fatal:
                        color = Colors.Red;
                        break;
                    case LogMessageSeverity.Warning:
                        color = Colors.Orange;
                        break;
                    case LogMessageSeverity.Info:
                        color = Colors.Transparent;
                        break;
                }
            }
            return new SolidColorBrush(color);
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
           throw new NotImplementedException();
        } 

        #endregion
    }
}

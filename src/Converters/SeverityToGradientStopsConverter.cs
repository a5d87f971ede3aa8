/*
 * Builds a three-stop linear gradient brush from a LogMessageSeverity. Error uses red tones and
 * Warning uses orange tones. Every other severity, Fatal included, keeps the blue defaults. A
 * value that is not a severity returns null. ConvertBack throws NotImplementedException.
 */
using System;
using System.Windows.Data;
using System.Windows.Media;
using MPReplay.Enums;

namespace MPSimulator.Converters
{
    public class SeverityToGradientStopsConverter : IValueConverter
    {
        #region Implementation of IValueConverter

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value is LogMessageSeverity)
            {
                var severity = (LogMessageSeverity) value;

                var stop1 = Colors.Blue;
                var stop2 = Colors.LightBlue;
                var stop3 = Colors.DarkBlue;

                switch (severity)
                {
                    case LogMessageSeverity.Error:
                        stop1 = Colors.Red;
                        stop2 = Colors.OrangeRed;
                        stop3 = Colors.DarkRed;
                        break;

                    case LogMessageSeverity.Warning:
                        stop1 = Colors.Orange;
                        stop2 = Colors.OrangeRed;
                        stop3 = Colors.DarkOrange;
                        break;
                }

                // The stops sit at 0, 0.5 and 1 of the element's bounding box. The gradient is
                // reflected past its ends and drawn at 70% opacity.
                return new LinearGradientBrush
                           {
                               ColorInterpolationMode = ColorInterpolationMode.SRgbLinearInterpolation,
                               GradientStops =
                                   {
                                       new GradientStop(stop1, 0),
                                       new GradientStop(stop2, 0.5),
                                       new GradientStop(stop3, 1)
                                   },
                               MappingMode = BrushMappingMode.RelativeToBoundingBox,
                               Opacity = 0.7,
                               SpreadMethod = GradientSpreadMethod.Reflect
                           };
            }
            return null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        } 

        #endregion
    }
}

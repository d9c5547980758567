/*
 * Converts between Color and SolidColorBrush, dropping alpha both ways, so results are fully
 * opaque.
 */
using System.Windows.Data;
using System.Windows.Media;

namespace AverageMeterTester
{
  public class ColorToSolidColorBrushConverter : IValueConverter
  {
    public object Convert(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
      Color color = (value as Color?) ?? new Color();
      return new SolidColorBrush(Color.FromRgb(color.R, color.G, color.B));
    }

    public object ConvertBack(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
      // A null input becomes a new brush; a non-brush value throws on the cast.
      SolidColorBrush brush = (SolidColorBrush)value ?? new SolidColorBrush();
      return Color.FromRgb(brush.Color.R, brush.Color.G, brush.Color.B);
    }
  }
}

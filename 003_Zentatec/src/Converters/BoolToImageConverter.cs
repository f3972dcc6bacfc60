using System.Globalization;

namespace Zentatec.Converters
{
    /// <summary>
    /// Maps the NavBar's running flag to its button image, as NavBar.xaml.cs does.
    /// </summary>
    public class BoolToImageConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is bool running && running ? "pause.png" : "play.png";
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return Equals(value, "pause.png");
        }
    }
}

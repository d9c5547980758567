// Stand-in for the toolkit's ColorPicker, which the NuGet registry here does not serve: a drop-down
// of the named colours of System.Windows.Media.Colors.
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Xceed.Wpf.Toolkit
{
  public class ColorPicker : ComboBox
  {
    public static readonly DependencyProperty SelectedColorProperty
      = DependencyProperty.Register(
          "SelectedColor",
          typeof(Color?),
          typeof(ColorPicker),
          new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

    public Color? SelectedColor
    {
      get { return (Color?)GetValue(SelectedColorProperty); }
      set { SetValue(SelectedColorProperty, value); }
    }

    public ColorPicker()
    {
      ItemsSource = typeof(Colors).GetProperties(BindingFlags.Public | BindingFlags.Static).Select(p => p.Name).ToList();
      SelectionChanged += (s, e) => { SelectedColor = (Color)ColorConverter.ConvertFromString((string)SelectedItem); };
    }
  }
}

// Stand-in for the toolkit's IntegerUpDown, which the NuGet registry here does not serve: a text
// box for a whole number, stepped by one with the Up and Down keys.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Xceed.Wpf.Toolkit
{
  public class IntegerUpDown : TextBox
  {
    public static readonly DependencyProperty ValueProperty
      = DependencyProperty.Register(
          "Value",
          typeof(int?),
          typeof(IntegerUpDown),
          new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnValueChanged));

    public int? Value
    {
      get { return (int?)GetValue(ValueProperty); }
      set { SetValue(ValueProperty, value); }
    }

    public IntegerUpDown()
    {
      TextChanged += (s, e) =>
      {
        int value;

        if (int.TryParse(Text, out value))
          Value = value;
      };
    }

    protected override void OnPreviewKeyDown(KeyEventArgs e)
    {
      if ((e.Key == Key.Up || e.Key == Key.Down) && Value.HasValue)
      {
        Value += e.Key == Key.Up ? 1 : -1;
        e.Handled = true;
      }

      base.OnPreviewKeyDown(e);
    }

    private static void OnValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
      var upDown = (IntegerUpDown)d;
      int typed;

      // Text that already reads as the value stays as typed.
      if (!(int.TryParse(upDown.Text, out typed) && typed == upDown.Value))
        upDown.Text = upDown.Value.ToString();
    }
  }
}

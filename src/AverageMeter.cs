/*
 * Keeps a rolling history of readings and draws them as translucent strips on a horizontal scale
 * that runs from the history's minimum to its maximum. Setting Value appends the reading, drops
 * the oldest ones past HistoryQueueSize, redraws and raises ValueChanged. Draw clears and rebuilds
 * every child of the template's canvas, after recomputing the scale, and does nothing until
 * InitializeComponent has found that canvas once the control is Loaded. A marker bar and a label
 * show the newest reading, and they slide to its position over 200 ms.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Shapes;

namespace AverageMeterTester
{
  /// <summary>
  /// Needs a template with a Canvas named "DrawingArea", and draws nothing without one.
  /// </summary>
  public class AverageMeter : Control
  {
    #region Constants

    /// <summary>
    /// Minimum flexible width of the control.
    /// </summary>
    private const double _minWidth = 60;

    /// <summary>
    /// Minimum fixed height of the control.
    /// </summary>
    private const double _minHeight = 35;

    #endregion

    #region Visual Elements

    private Canvas _drawingArea;

    #endregion

    #region Private Data

    /// <summary>
    /// Set only once the template canvas and labels exist; Draw returns early while it is false.
    /// </summary>
    private bool _initialized;
    /// <summary>
    /// Oldest reading first, newest last.
    /// </summary>
    private List<double> _queue = new List<double>();
    /// <summary>
    /// Scale bounds used by GetLeft; with GlobalMinimumAndMaximum they only widen until the queue
    /// is cleared.
    /// </summary>
    private double _valueMinimum;
    private double _valueMaximum;

    private TextBlock _valueLabel;
    private TextBlock _minimumLabel;
    private TextBlock _maximumLabel;

    private Rectangle _valueBar;

    #endregion

    #region Dependency Properties

    /// <summary>
    /// Only its bottom corners are used, on the meter background.
    /// </summary>
    public static readonly DependencyProperty CornerRadiusProperty
      = DependencyProperty.Register(
          "CornerRadius",
          typeof(CornerRadius),
          typeof(AverageMeter),
          new PropertyMetadata(default(CornerRadius)));

    public static readonly DependencyProperty ValueProperty
      = DependencyProperty.Register(
          "Value",
          typeof(double),
          typeof(AverageMeter),
          new PropertyMetadata(0.0));

    public static readonly DependencyProperty GlobalMinimumAndMaximumProperty
      = DependencyProperty.Register(
          "GlobalMinimumAndMaximum",
          typeof(bool),
          typeof(AverageMeter),
          new PropertyMetadata(true));

    public static readonly DependencyProperty HistoryQueueSizeProperty
      = DependencyProperty.Register(
          "HistoryQueueSize",
          typeof(int),
          typeof(AverageMeter),
          new PropertyMetadata(10));

    /// <summary>
    /// The callback redraws, so a new colour shows at once.
    /// </summary>
    public static readonly DependencyProperty ColorProperty
      = DependencyProperty.Register(
          "Color",
          typeof(SolidColorBrush),
          typeof(AverageMeter),
          new PropertyMetadata(Brushes.LimeGreen, (d, e) => ((AverageMeter)d).Draw()));

    #endregion

    #region Events

    public event EventHandler ValueChanged;

    #endregion

    #region Properties

    public CornerRadius CornerRadius
    {
      get { return (CornerRadius)GetValue(CornerRadiusProperty); }
      set
      {
        SetValue(CornerRadiusProperty, value);
        Draw();
      }
    }

    /// <summary>
    /// SetValue must come first because UpdateValueList reads Value back; an equal value is still
    /// appended as a new entry.
    /// </summary>
    public double Value
    {
      get { return (double)GetValue(ValueProperty); }
      set
      {
        SetValue(ValueProperty, value);
        UpdateValueList();
        OnValueChanged();
      }
    }

    public bool GlobalMinimumAndMaximum
    {
      get { return (bool)GetValue(GlobalMinimumAndMaximumProperty); }
      set { SetValue(GlobalMinimumAndMaximumProperty, value); }
    }

    /// <summary>
    /// A size of 0 or below keeps only the newest reading, as does 1, so the meter then never
    /// reaches two readings and shows no strips.
    /// </summary>
    public int HistoryQueueSize
    {
      get { return (int)GetValue(HistoryQueueSizeProperty); }
      set { SetValue(HistoryQueueSizeProperty, value); }
    }

    public SolidColorBrush Color
    {
      get { return (SolidColorBrush)GetValue(ColorProperty); }
      set { SetValue(ColorProperty, value); }
    }

    public int CurrentQueueLength
    {
      get { return _queue.Count; }
    }

    #endregion

    #region Construction

    /// <summary>
    /// Points the default style lookup at this type, so the theme template that supplies
    /// DrawingArea is applied.
    /// </summary>
    static AverageMeter()
    {
      DefaultStyleKeyProperty.OverrideMetadata(typeof(AverageMeter), new FrameworkPropertyMetadata(typeof(AverageMeter)));
    }

    /// <summary>
    /// Setup waits for Loaded, when the template can be applied; repeated Loaded events return
    /// early once initialized.
    /// </summary>
    public AverageMeter()
    {
      Loaded += (s, e) => { InitializeComponent(); };
    }

    #endregion

    #region UI Helpers

    /// <summary>
    /// ValueChanged is raised so listeners see CurrentQueueLength drop to 0.
    /// </summary>
    public void Clear()
    {
      // The queue is emptied before Draw, so the cleared history leaves the screen at once.
      _queue = new List<double>();
      Draw();
      OnValueChanged();
    }

    /// <summary>
    /// Applies the template and finds the canvas, throwing if it is absent. It enforces the minimum
    /// size, clips the canvas and redraws on every resize, and builds the labels with the control's
    /// font. Any exception is logged to the debugger and leaves _initialized false, so Draw stays
    /// inert and the next Loaded retries.
    /// </summary>
    private void InitializeComponent()
    {
      try
      {
        if (_initialized)
          return;

        ApplyTemplate();

        _drawingArea = Template.FindName("DrawingArea", this) as Canvas;

        if (_drawingArea == null)
          throw new Exception("Could not initialize component.");

        MinHeight = _minHeight;
        MinWidth = _minWidth;

        SizeChanged += (s, e) =>
        {
          if (e.NewSize.Height < _minHeight)
            Height = _minHeight;

          if (e.NewSize.Width < _minWidth)
            Width = _minWidth;

          _drawingArea.Clip = new RectangleGeometry(GetBoundsInParentCoordinateSpace(_drawingArea));

          Draw();
        };

        if (BorderBrush == null)
          BorderBrush = Brushes.LightSlateGray;

        _valueLabel = new TextBlock
        {
          FontFamily = FontFamily,
          FontSize = FontSize,
          FontStretch = FontStretch,
          FontWeight = FontWeight,
          FontStyle = FontStyle,
          Foreground = Brushes.Maroon
        };
        _maximumLabel = new TextBlock
        {
          FontFamily = FontFamily,
          FontSize = FontSize,
          FontStretch = FontStretch,
          FontWeight = FontWeight,
          FontStyle = FontStyle,
        };
        _minimumLabel = new TextBlock
        {
          FontFamily = FontFamily,
          FontSize = FontSize,
          FontStretch = FontStretch,
          FontWeight = FontWeight,
          FontStyle = FontStyle,
        };

        _valueBar = new Rectangle { Fill = Brushes.Black, Stroke = Brushes.Black, Width = 1 };

        _initialized = true;

        Draw();
      }
      catch (Exception ex)
      {
        _initialized = false;
        Debugger.Log(5, "AverageMeter", string.Format("Error in '{0}' : {1}", MethodInfo.GetCurrentMethod().Name, ex.Message));
      }
    }

    private void UpdateValueList()
    {
      // Evicts from the front until there is room. With size 3, [a, b, c] plus d becomes [b, c,
      // d].
      while (_queue.Count >= HistoryQueueSize && _queue.Count > 0)
        _queue.RemoveAt(0);

      _queue.Add(Value);

      Draw();
    }

    private void UpdateValueMinAndMax()
    {
      try
      {
        // An empty queue keeps the previous bounds.
        if (!_queue.Any())
          return;

        // First value
        if (_queue.Count == 1)
        {
          // With a single reading the range is zero, so Draw stops before drawing strips.
          _valueMaximum = _valueMinimum = _queue[0];
          return;
        }

        // The maximum is recomputed from the queue when global mode is off, or when a reading
        // exceeds it. In global mode an evicted peak therefore still sets the scale.
        if (!(GlobalMinimumAndMaximum && !_queue.Any(f => f > _valueMaximum)))
          _valueMaximum = _queue.Max();

        if (!(GlobalMinimumAndMaximum && !_queue.Any(f => f < _valueMinimum)))
          _valueMinimum = _queue.Min();
      }
      catch (Exception ex)
      {
        Debugger.Log(5, "AverageMeter", string.Format("Error in '{0}' : {1}", MethodInfo.GetCurrentMethod().Name, ex.Message));
      }
    }

    private void Draw()
    {
      if (!_initialized)
        return;

      UpdateValueMinAndMax();

      // The reused labels and bar are removed too, then re-added below as needed.
      _drawingArea.Children.Clear();

      Border meterBackground = new Border
      {
        BorderBrush = BorderBrush,
        BorderThickness = new Thickness(1),
        Width = ActualWidth,
        CornerRadius = new CornerRadius
        {
          BottomLeft = CornerRadius.BottomLeft,
          BottomRight = CornerRadius.BottomRight,
          TopLeft = 0,
          TopRight = 0
        }
      };

      // The label height falls back to 25 when it is NaN or under 10, as before its first layout,
      // giving 3 + 25 + 5 = 33.
      double marginTop = 3 + (double.IsNaN(_valueLabel.ActualHeight) || Math.Abs(_valueLabel.ActualHeight) < 10 ? 25 : _valueLabel.ActualHeight) + 5;
      double controlHeight = double.IsNaN(ActualHeight) || ActualHeight <= 0 ? _minHeight : ActualHeight;
      // At the minimum height of 35 with that fallback, the background is 35 − 33 = 2 high.
      meterBackground.Height = controlHeight - marginTop;

      _drawingArea.Children.Add(meterBackground);
      Canvas.SetLeft(meterBackground, -1);
      Canvas.SetTop(meterBackground, marginTop - 1);

      // The highest z-index keeps the centre reference line above the strips.
      var line = new Rectangle { Stroke = Brushes.LightSlateGray, Width = 1, Height = meterBackground.Height };
      Panel.SetZIndex(line, int.MaxValue);
      _drawingArea.Children.Add(line);
      Canvas.SetLeft(line, ActualWidth / 2);
      Canvas.SetTop(line, marginTop - 1);

      // Needs two readings and a non-zero range, because GetLeft divides by maximum minus minimum.
      if (!(_queue.Count >= 2 && _valueMinimum != _valueMaximum))
        return;

      var valueLabelWidth = MeasureString(Value.ToString("N1")).Width;

      _maximumLabel.Text = _valueMaximum.ToString("N1");
      _minimumLabel.Text = _valueMinimum.ToString("N1");

      double maxLabelWidth = MeasureString(_maximumLabel.Text).Width;
      // Right-aligns the maximum label 3 px from the right edge.
      double maxMargin = ActualWidth - maxLabelWidth - 3;
      // Target x of the newest reading's bar, 2 px left of its scaled position.
      double valueLabelLeft = GetLeft(Value) - 2;

      // The maximum label shows only if the value label, centred on the bar, ends left of it.
      if (valueLabelLeft + valueLabelWidth / 2 < maxMargin)
      {
        _drawingArea.Children.Add(_maximumLabel);
        Canvas.SetLeft(_maximumLabel, maxMargin);
        Canvas.SetTop(_maximumLabel, 0);
      }

      // The same test for the minimum label, pinned 3 px from the left edge.
      if (valueLabelLeft - valueLabelWidth / 2 > MeasureString(_minimumLabel.Text).Width + 3)
      {
        _drawingArea.Children.Add(_minimumLabel);
        Canvas.SetLeft(_minimumLabel, 3);
        Canvas.SetTop(_minimumLabel, 0);
      }

      // Alpha is 256 / HistoryQueueSize, from 1 to 255 and with a size under 1 taken as 1, so
      // overlapping strips darken where readings cluster; a size of 10 gives alpha 25.
      var color = new SolidColorBrush(System.Windows.Media.Color.FromArgb(Math.Max(Convert.ToByte(Math.Min(256 / Math.Max(HistoryQueueSize, 1), 255)), (byte)1), Color.Color.R, Color.Color.G, Color.Color.B));

      // The first strip starts at the centre line.
      double previousPoint = ActualWidth / 2;

      // Each strip spans from one reading's position to the next older-to-newer one, with the
      // newest handled after the loop. Readings at x 10 and 50 give strips centre→10 and 10→50.
      for (int i = 0; i < _queue.Count - 1; i++)
      {
        double point = GetLeft(_queue[i]);

        Rectangle widget = new Rectangle
        {
          Fill = color,
          Width = Math.Abs(previousPoint - point),
          Height = meterBackground.Height - 2
        };

        _drawingArea.Children.Add(widget);
        Canvas.SetTop(widget, marginTop);
        Canvas.SetLeft(widget, Math.Min(previousPoint, point));

        previousPoint = point;
      }

      _valueLabel.Text = Value.ToString("N1");
      _drawingArea.Children.Add(_valueLabel);
      Canvas.SetTop(_valueLabel, 0);
      // Starts at the previous reading's position so the animations below visibly move from there.
      Canvas.SetLeft(_valueLabel, previousPoint - valueLabelWidth / 2);

      _valueBar.Height = meterBackground.Height + 5;
      _drawingArea.Children.Add(_valueBar);
      Canvas.SetTop(_valueBar, marginTop - 6);
      Canvas.SetLeft(_valueBar, previousPoint);

      double targetLabelMargin = valueLabelLeft - valueLabelWidth / 2;

      // When the value label would overlap the minimum label's area (which 347 then hid), it is
      // only kept at least 4 px in. If it runs past the right edge, it is pulled in. For width
      // 200, label width 30 and bar at 195, the left becomes min(167, 180) = 167.
      if (MeasureString(_minimumLabel.Text).Width + 3 > targetLabelMargin)
        targetLabelMargin = Math.Max(targetLabelMargin, 4);
      else if (valueLabelLeft + valueLabelWidth / 2 > ActualWidth)
        targetLabelMargin = Math.Min(ActualWidth - valueLabelWidth - 3, targetLabelMargin);

      DoubleAnimation labelAnimation = new DoubleAnimation(targetLabelMargin, TimeSpan.FromMilliseconds(200));
      DoubleAnimation barAnimation = new DoubleAnimation(valueLabelLeft, TimeSpan.FromMilliseconds(200));

      _valueLabel.BeginAnimation(Canvas.LeftProperty, labelAnimation);
      _valueBar.BeginAnimation(Canvas.LeftProperty, barAnimation);

      Canvas.SetLeft(_valueLabel, targetLabelMargin);
      Canvas.SetLeft(_valueBar, valueLabelLeft);

      // Closes the strip chain from the second-newest reading to the newest reading's bar.
      Rectangle lastWidget = new Rectangle
      {
        Fill = color,
        Width = Math.Abs(previousPoint - valueLabelLeft),
        Height = meterBackground.Height - 2
      };

      _drawingArea.Children.Add(lastWidget);
      Canvas.SetTop(lastWidget, marginTop);
      Canvas.SetLeft(lastWidget, Math.Min(previousPoint, valueLabelLeft));
    }

    private double GetLeft(double value)
    {
      // Linear map from minimum→0 to maximum→ActualWidth; for range 0–100 and width 200, a value
      // of 25 gives 50.
      return (value - _valueMinimum) * (ActualWidth / (_valueMaximum - _valueMinimum));
    }

    private Size MeasureString(string candidate)
    {
      // Uses the control's own font, so measured widths match the labels, which copy it.
      var formattedText = new FormattedText(candidate, CultureInfo.CurrentUICulture, FlowDirection.LeftToRight, new Typeface(FontFamily, FontStyle, FontWeight, FontStretch), FontSize, Brushes.Black);

      return new Size(formattedText.Width, formattedText.Height);
    }

    private void OnValueChanged()
    {
      // Raised synchronously on the caller's thread.
      if (ValueChanged != null)
        ValueChanged(this, new EventArgs());
    }

    private Rect GetBoundsInParentCoordinateSpace(Canvas control)
    {
      // The offset is relative to the canvas's visual parent.
      Vector offset = VisualTreeHelper.GetOffset(control);
      return new Rect(offset.X, offset.Y, control.ActualWidth, control.ActualHeight);
    }

    #endregion
  }
}

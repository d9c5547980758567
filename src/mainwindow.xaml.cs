/*
 * Shows three meters. A start/stop button samples CPU load and available memory every 300 ms into
 * two of them. Another button feeds parsed text into the third, whose ValueChanged handler reports
 * how many readings remain before it can draw.
 */
using System;
using System.Timers;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;

namespace AverageMeterTester
{
  public partial class MainWindow : Window
  {
    /// <summary>
    /// Created on the first click and reused for every later start and stop.
    /// </summary>
    private Timer timer;
    private readonly PerformanceCounter cpuCounter;
    private readonly PerformanceCounter ramCounter;

    public MainWindow()
    {
      InitializeComponent();
      // The "_Total" instance covers all processors.
      cpuCounter = new PerformanceCounter { CategoryName = "Processor", CounterName = "% Processor Time", InstanceName = "_Total" };
      ramCounter = new PerformanceCounter("Memory", "Available MBytes");
    }

    private void Window_Loaded(object sender, RoutedEventArgs e)
    {
    }

    public float getCurrentCpuUsage()
    {
      // The first NextValue of this rate counter returns 0.
      return cpuCounter.NextValue();
    }

    public float getAvailableRAM()
    {
      return ramCounter.NextValue();
    }

    private void Button_Click(object sender, RoutedEventArgs e)
    {
      if (timer == null)
      {
        timer = new Timer(300);

        timer.Elapsed += (s1, e1) =>
        {
          // Elapsed runs on a pool thread, so the update is marshalled onto the UI thread.
          this.Dispatcher.Invoke(new Action(() =>
          {
            AverageMeter1.Value = getCurrentCpuUsage();
            AverageMeter2.Value = getAvailableRAM();
          }));
        };
      }

      if (timer.Enabled)
      {
        timer.Stop();
        (sender as Button).Content = "Start";
        return;
      }

      timer.Start();

      (sender as Button).Content = "Stop";
    }

    private void Button_Click_1(object sender, RoutedEventArgs e)
    {
      double value;

      // Text that does not parse as a double is ignored.
      if (double.TryParse(txtValue.Text, out value))
      {
        AverageMeter3.Value = value;
      }
    }

    private void AverageMeter3_ValueChanged(object sender, EventArgs e)
    {
      // Two readings are needed because the meter draws nothing below two.
      switch (AverageMeter3.CurrentQueueLength)
      {
        case 0:
          lblNeededCount.Text = "2 More values needed.";
          break;
        case 1:
          lblNeededCount.Text = "1 More value needed.";
          break;
        default:
          lblNeededCount.Text = "";
          break;
      }
    }
  }
}

/*
 * Shows the trigger value of incoming serial sensor data. UpdateData formats it with invariant
 * culture into PulseText, whose setter raises PropertyChanged. The control is its own DataContext,
 * so XAML bindings to PulseText refresh on each update.
 */
using System.ComponentModel;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media.Animation;
using ShotAnalyzer.Annotations;
using GALVATRA.ShotAnalyzer.BE;

namespace ShotAnalyzer.Controls.Sensor
{
  /// <summary>
  /// Interaktionslogik für SensorControl.xaml
  /// </summary>
  public partial class SensorControl : UserControl, INotifyPropertyChanged
  {
    private string _pulse = string.Empty;

    public SensorControl()
    {
      InitializeComponent();
      this.DataContext = this;
    }

    public string PulseText
    {
      get
      {
        return _pulse;
      }

      set
      {
        _pulse = value;
        OnPropertyChanged("PulseText");
      }
    }

    public void UpdateData(SerialSensorData e)
    {
      PulseText = e.Trigger.ToString(CultureInfo.InvariantCulture);      
    }

    /// <summary>
    /// Event das eintritt wenn eine PropertyChanged eintritt
    /// </summary>
    public event PropertyChangedEventHandler PropertyChanged;

    [NotifyPropertyChangedInvocator]
    protected virtual void OnPropertyChanged(string propertyName)
    {
      // Copying the handler first keeps a subscriber that detaches between the null check and the
      // call from causing a null invocation.
      var handler = PropertyChanged;
      if (handler != null)
        handler(this, new PropertyChangedEventArgs(propertyName));
    }
  }
}

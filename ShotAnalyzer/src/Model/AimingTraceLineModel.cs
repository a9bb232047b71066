/*
 * Keeps the points of an aiming trace in a WPF PointCollection and raises PropertyChanged for
 * "Points" whenever that collection is replaced, refilled or emptied, so bound views can redraw.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Media;

namespace ShotAnalyzer.Model
{
    public class AimingTraceLineModel : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        private PointCollection points = new PointCollection();

        public PointCollection Points
        {
            get
            {
                return this.points;
            }
            set
            {
                this.points = value;
                NotifyPropertyChanged("Points");
            }
        }

        public void AddPoints(PointCollection collection)
        {
            // Replaces rather than appends: the old points are cleared, and the new ones are
            // copied into the same PointCollection instance.
            points.Clear();
            foreach (Point p in collection)
            {
                points.Add(p);
            }
            // Raises one notification after all points are copied, not one per point.
            NotifyPropertyChanged("Points");
        }

        public void Clear()
        {
            points.Clear();
            NotifyPropertyChanged("Points");
        }

        private void NotifyPropertyChanged(string PropertyName)
        {
            // Does nothing when no handler is subscribed.
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(PropertyName));
            }
        }
    }
}

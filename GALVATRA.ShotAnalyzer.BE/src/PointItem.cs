/*
 * Holds an editable list of WPF points and reports changes to bound listeners: every change to the
 * list raises PropertyChanged for Points, and IsFinished raises its own notice. The constructor
 * subscribes the list handler before calling Init, so the clear in Init is already reported.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Windows;

namespace GALVATRA.ShotAnalyzer.BE
{
    internal class PointItem : INotifyPropertyChanged
    {
        #region Fields

        ObservableCollection<Point> _points = new ObservableCollection<Point>();
        bool _isFinished = true;

        #endregion

        #region Events

        public event PropertyChangedEventHandler PropertyChanged;
        private void _points_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if(this.PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(nameof(Points)));
            }
        }

        #endregion

        #region Methods

        #region Constructors

        public PointItem()
        {
            _points.CollectionChanged += _points_CollectionChanged;
            Init();
        }

        #endregion
        public void Init()
        {
            _points.Clear();
            // Unlike the IsFinished setter, this raises no notification; since the constructor
            // calls Init, the initial true is always replaced by false.
            _isFinished = false;
        }
        public void AddPoint(Point point)
        {
            _points.Add(point);
        }
        public void SetPoints(List<Point> points)
        {
            _points.CollectionChanged -= _points_CollectionChanged;

            _points.Clear();
            // All but the last point are added with the handler detached, so a list of five raises
            // one Points notification instead of five.
            for(int a =0; a < points.Count - 1; a++)
            {
                _points.Add(points[a]);
            }
            _points.CollectionChanged += _points_CollectionChanged;
            if(points.Count == 0)
            {
                // An empty list adds nothing, so the Reset notice is raised by hand to still
                // report the cleared list.
                _points_CollectionChanged(_points, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
            }
            else
            {
                _points.Add(points[points.Count - 1]);
            }
        }

        #endregion

        #region Properties

        public ReadOnlyObservableCollection<Point> Points
        {
            // Each read builds a new read-only wrapper over the same list.
            get { return new ReadOnlyObservableCollection<Point>(_points); }
        }

        public bool IsFinished
        {
            get => _isFinished;
            set
            {
                _isFinished = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsFinished)));
            }
        }

        #endregion

    }
}

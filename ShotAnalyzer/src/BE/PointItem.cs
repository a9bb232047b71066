/*
 * Keeps an ordered list of points and raises PropertyChanged with "Points" when that list changes,
 * and with "IsFinished" when the setter is used. Points are added one at a time with AddPoint or
 * replaced together with SetPoints, which raises "Points" once per call.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Windows;

namespace ShotAnalyzer.BE
{
  class PointItem : INotifyPropertyChanged
  {
    ObservableCollection<Point> _points = new ObservableCollection<Point>();
    public ReadOnlyObservableCollection<Point> Points
    {
      get
      {
        // Each read gives a new read-only wrapper over the same list, so callers see later changes
        // but cannot edit the list.
        return new ReadOnlyObservableCollection<Point>(_points);
      }
    }
    bool _isFinished = true;
    public PointItem()
    {
      _points.CollectionChanged += _points_CollectionChanged;
      Init();
    }
    public void Init()
    {
      _points.Clear();
      // The field is set directly, so no IsFinished notification is raised; an item starts
      // unfinished although the field initializer says true.
      _isFinished = false;
    }
    public bool IsFinished { get { return _isFinished; } set { _isFinished = value; if (PropertyChanged != null) PropertyChanged(this, new PropertyChangedEventArgs("IsFinished")); } }
    public void AddPoint(Point point)
    {
      _points.Add(point);
    }
    public void SetPoints(List<Point> points)
    {
      // The handler stays detached while the list is rebuilt; for points A, B, C only adding C
      // raises the notification.
      _points.CollectionChanged -= _points_CollectionChanged;
      _points.Clear();
      // An empty list raises "Points" once for the clear, since there is no last point.
      for (int i = 0; i < points.Count - 1; i++)
        _points.Add(points[i]);
      _points.CollectionChanged += _points_CollectionChanged;
      if (points.Count == 0)
        _points_CollectionChanged(_points, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
      else
        _points.Add(points[points.Count - 1]);
    }
    public event PropertyChangedEventHandler PropertyChanged;

    private void _points_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
    {
      if (PropertyChanged != null)
        PropertyChanged(this, new PropertyChangedEventArgs("Points"));
    }
  }
}

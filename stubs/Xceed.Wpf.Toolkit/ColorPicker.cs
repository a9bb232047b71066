// Replaces the ColorPicker and ColorItem of the Extended WPF Toolkit for 012: a drop-down of the
// standard colours followed by the available ones; picking one sets SelectedColor and raises
// SelectedColorChanged.
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Xceed.Wpf.Toolkit
{
    public class ColorItem
    {
        public ColorItem(Color? color, string name)
        {
            Color = color;
            Name = name;
        }

        public Color? Color { get; set; }
        public string Name { get; set; }

        public override string ToString() => Name;
    }

    public class ColorPicker : ComboBox
    {
        public static readonly DependencyProperty SelectedColorProperty = DependencyProperty.Register(
            "SelectedColor", typeof(Color?), typeof(ColorPicker), new PropertyMetadata(null, OnSelectedColorChanged));

        public static readonly RoutedEvent SelectedColorChangedEvent = EventManager.RegisterRoutedEvent(
            "SelectedColorChanged", RoutingStrategy.Bubble, typeof(RoutedPropertyChangedEventHandler<Color?>), typeof(ColorPicker));

        private ObservableCollection<ColorItem> mStandardColors = new ObservableCollection<ColorItem>();
        private ObservableCollection<ColorItem> mAvailableColors = new ObservableCollection<ColorItem>();

        public ColorPicker()
        {
            DisplayMemberPath = "Name";
        }

        public Color? SelectedColor
        {
            get { return (Color?)GetValue(SelectedColorProperty); }
            set { SetValue(SelectedColorProperty, value); }
        }

        public ObservableCollection<ColorItem> StandardColors
        {
            get { return mStandardColors; }
            set { mStandardColors = value; FillItems(); }
        }

        public ObservableCollection<ColorItem> AvailableColors
        {
            get { return mAvailableColors; }
            set { mAvailableColors = value; FillItems(); }
        }

        public string StandardColorsHeader { get; set; }
        public string AvailableColorsHeader { get; set; }

        public event RoutedPropertyChangedEventHandler<Color?> SelectedColorChanged
        {
            add { AddHandler(SelectedColorChangedEvent, value); }
            remove { RemoveHandler(SelectedColorChangedEvent, value); }
        }

        private IEnumerable<ColorItem> AllColors => (mStandardColors ?? Enumerable.Empty<ColorItem>()).Concat(mAvailableColors ?? Enumerable.Empty<ColorItem>());

        private void FillItems()
        {
            ItemsSource = AllColors.ToList();
            SelectItemOf(SelectedColor);
        }

        private void SelectItemOf(Color? color)
        {
            ColorItem item = AllColors.FirstOrDefault(c => c.Color == color);
            if (!Equals(SelectedItem, item))
                SelectedItem = item;
        }

        protected override void OnSelectionChanged(SelectionChangedEventArgs e)
        {
            base.OnSelectionChanged(e);
            ColorItem item = SelectedItem as ColorItem;
            if (item != null)
                SelectedColor = item.Color;
        }

        private static void OnSelectedColorChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ColorPicker picker = (ColorPicker)d;
            picker.SelectItemOf((Color?)e.NewValue);
            picker.RaiseEvent(new RoutedPropertyChangedEventArgs<Color?>((Color?)e.OldValue, (Color?)e.NewValue, SelectedColorChangedEvent));
        }
    }
}

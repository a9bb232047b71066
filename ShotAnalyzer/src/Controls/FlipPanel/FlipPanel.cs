using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace ShotAnalyzer.Controls.FlipPanel
{
    /// <summary>
    /// Panel mit Vorder- und Rückseite: zeigt FrontContent, nach einem Klick (oder IsFlipped) BackContent.
    /// </summary>
    public class FlipPanel : ContentControl
    {
        public static readonly DependencyProperty FrontContentProperty = DependencyProperty.Register(
            "FrontContent", typeof(object), typeof(FlipPanel), new PropertyMetadata(null, OnSideChanged));

        public static readonly DependencyProperty BackContentProperty = DependencyProperty.Register(
            "BackContent", typeof(object), typeof(FlipPanel), new PropertyMetadata(null, OnSideChanged));

        public static readonly DependencyProperty IsFlippedProperty = DependencyProperty.Register(
            "IsFlipped", typeof(bool), typeof(FlipPanel), new PropertyMetadata(false, OnSideChanged));

        public object FrontContent
        {
            get { return GetValue(FrontContentProperty); }
            set { SetValue(FrontContentProperty, value); }
        }

        public object BackContent
        {
            get { return GetValue(BackContentProperty); }
            set { SetValue(BackContentProperty, value); }
        }

        public bool IsFlipped
        {
            get { return (bool)GetValue(IsFlippedProperty); }
            set { SetValue(IsFlippedProperty, value); }
        }

        private static void OnSideChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var panel = (FlipPanel)d;
            panel.Content = panel.IsFlipped ? panel.BackContent : panel.FrontContent;
        }

        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonUp(e);
            // Nur umdrehen, wenn es eine Rückseite gibt
            if (BackContent != null)
                IsFlipped = !IsFlipped;
        }
    }
}

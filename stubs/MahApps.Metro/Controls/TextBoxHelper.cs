// Stand-in for MahApps.Metro's TextBoxHelper: the Watermark attached property, shown as grey text
// behind a TextBox while it is empty.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace MahApps.Metro.Controls
{
    public static class TextBoxHelper
    {
        public static readonly DependencyProperty WatermarkProperty = DependencyProperty.RegisterAttached(
            "Watermark", typeof(string), typeof(TextBoxHelper), new PropertyMetadata(null, OnWatermarkChanged));

        public static string GetWatermark(DependencyObject obj) => (string)obj.GetValue(WatermarkProperty);

        public static void SetWatermark(DependencyObject obj, string value) => obj.SetValue(WatermarkProperty, value);

        private static void OnWatermarkChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is TextBox box)
            {
                box.TextChanged -= ShowWatermark;
                box.TextChanged += ShowWatermark;
                ShowWatermark(box, null);
            }
        }

        private static void ShowWatermark(object sender, TextChangedEventArgs e)
        {
            var box = (TextBox)sender;
            box.Background = box.Text.Length > 0 ? SystemColors.WindowBrush : new VisualBrush(
                new TextBlock { Text = GetWatermark(box), Foreground = Brushes.Gray }) { Stretch = Stretch.None, AlignmentX = AlignmentX.Left };
        }
    }
}

// Stand-in for the MahApps.Metro package (not served by the package registry here): only the
// members this program uses, as plain WPF controls without the Metro look.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://metro.mahapps.com/winfx/xaml/controls", "MahApps.Metro.Controls")]

namespace MahApps.Metro.Controls
{
    /// <summary>A plain Window.</summary>
    public class MetroWindow : Window
    {
    }

    /// <summary>A busy indicator: an indeterminate progress bar, shown only while IsActive.</summary>
    public class ProgressRing : ProgressBar
    {
        public static readonly DependencyProperty IsActiveProperty = DependencyProperty.Register(
            nameof(IsActive), typeof(bool), typeof(ProgressRing),
            new PropertyMetadata(true, (d, e) => ((ProgressRing)d).Apply((bool)e.NewValue)));

        public ProgressRing()
        {
            Apply(IsActive);
        }

        public bool IsActive
        {
            get => (bool)GetValue(IsActiveProperty);
            set => SetValue(IsActiveProperty, value);
        }

        private void Apply(bool active)
        {
            IsIndeterminate = active;
            Visibility = active ? Visibility.Visible : Visibility.Hidden;
        }
    }

    /// <summary>The attached watermark text, shown as the text box's tool tip.</summary>
    public static class TextBoxHelper
    {
        public static readonly DependencyProperty WatermarkProperty = DependencyProperty.RegisterAttached(
            "Watermark", typeof(string), typeof(TextBoxHelper),
            new PropertyMetadata(null, (d, e) => ((FrameworkElement)d).ToolTip = e.NewValue));

        public static string GetWatermark(DependencyObject element) => (string)element.GetValue(WatermarkProperty);

        public static void SetWatermark(DependencyObject element, string value) => element.SetValue(WatermarkProperty, value);
    }
}

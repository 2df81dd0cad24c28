// Stand-in for the LiveCharts WPF views: what the two chart controls share. The chart is drawn
// by ChartRendering into PNG bytes, turned into a BitmapImage and shown in an Image that fills the
// control. It is drawn again (once, after the current batch of changes) whenever a chart
// property or the control's size changes. No tooltips, zooming or animation.
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;

namespace LiveChartsCore.SkiaSharpView.WPF
{
    public abstract class ChartView : UserControl
    {
        private readonly Image _image = new Image { Stretch = Stretch.Fill };
        private bool _redrawQueued;

        protected ChartView()
        {
            Content = _image;
            SizeChanged += (sender, e) => QueueRedraw();
        }

        /// <summary>Change callback for the subclasses' dependency properties.</summary>
        protected static void OnChartPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((ChartView)d).QueueRedraw();
        }

        /// <summary>Draws the chart at width × height device pixels and returns it as PNG bytes.</summary>
        protected abstract byte[] Render(int width, int height);

        private void QueueRedraw()
        {
            // Callers set Series, XAxes and YAxes one after another; draw once after the last.
            if (_redrawQueued)
                return;
            _redrawQueued = true;
            Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(Redraw));
        }

        private void Redraw()
        {
            _redrawQueued = false;
            var dpi = VisualTreeHelper.GetDpi(this);
            var width = (int)Math.Round(ActualWidth * dpi.DpiScaleX);
            var height = (int)Math.Round(ActualHeight * dpi.DpiScaleY);
            if (width < 1 || height < 1)
            {
                _image.Source = null;
                return;
            }

            _image.Source = ToBitmap(Render(width, height));
        }

        private static BitmapImage ToBitmap(byte[] png)
        {
            using var stream = new MemoryStream(png);
            var bitmap = new BitmapImage();
            bitmap.BeginInit();
            bitmap.CacheOption = BitmapCacheOption.OnLoad;
            bitmap.StreamSource = stream;
            bitmap.EndInit();
            bitmap.Freeze();
            return bitmap;
        }
    }
}

// Stand-in for the LiveCharts WPF views: the cartesian (x/y) chart control. Series, XAxes and
// YAxes are dependency properties; the served SKCartesianChart draws them (see ChartView).
using System.Collections.Generic;
using System.Windows;
using LiveChartsCore.Kernel.Sketches;

namespace LiveChartsCore.SkiaSharpView.WPF
{
    public class CartesianChart : ChartView
    {
        public static readonly DependencyProperty SeriesProperty = DependencyProperty.Register(
            nameof(Series), typeof(IEnumerable<ISeries>), typeof(CartesianChart),
            new PropertyMetadata(null, OnChartPropertyChanged));

        public static readonly DependencyProperty XAxesProperty = DependencyProperty.Register(
            nameof(XAxes), typeof(IEnumerable<ICartesianAxis>), typeof(CartesianChart),
            new PropertyMetadata(null, OnChartPropertyChanged));

        public static readonly DependencyProperty YAxesProperty = DependencyProperty.Register(
            nameof(YAxes), typeof(IEnumerable<ICartesianAxis>), typeof(CartesianChart),
            new PropertyMetadata(null, OnChartPropertyChanged));

        public IEnumerable<ISeries>? Series
        {
            get => (IEnumerable<ISeries>?)GetValue(SeriesProperty);
            set => SetValue(SeriesProperty, value);
        }

        /// <summary>The x axes; null means one default axis.</summary>
        public IEnumerable<ICartesianAxis>? XAxes
        {
            get => (IEnumerable<ICartesianAxis>?)GetValue(XAxesProperty);
            set => SetValue(XAxesProperty, value);
        }

        /// <summary>The y axes; null means one default axis.</summary>
        public IEnumerable<ICartesianAxis>? YAxes
        {
            get => (IEnumerable<ICartesianAxis>?)GetValue(YAxesProperty);
            set => SetValue(YAxesProperty, value);
        }

        protected override byte[] Render(int width, int height)
        {
            return ChartRendering.RenderCartesianPng(width, height, Series, XAxes, YAxes);
        }
    }
}

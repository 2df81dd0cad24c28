// Stand-in for the LiveCharts WPF views: the pie chart control. Series is a dependency
// property; the served SKPieChart draws it (see ChartView).
using System.Collections.Generic;
using System.Windows;

namespace LiveChartsCore.SkiaSharpView.WPF
{
    public class PieChart : ChartView
    {
        public static readonly DependencyProperty SeriesProperty = DependencyProperty.Register(
            nameof(Series), typeof(IEnumerable<ISeries>), typeof(PieChart),
            new PropertyMetadata(null, OnChartPropertyChanged));

        public IEnumerable<ISeries>? Series
        {
            get => (IEnumerable<ISeries>?)GetValue(SeriesProperty);
            set => SetValue(SeriesProperty, value);
        }

        protected override byte[] Render(int width, int height)
        {
            return ChartRendering.RenderPiePng(width, height, Series);
        }
    }
}
